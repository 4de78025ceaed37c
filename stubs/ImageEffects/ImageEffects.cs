// Stand-in for the legacy Standard Assets image effects FastBloom and Vignetting: camera
// components that keep the intensity the game sets; nothing is rendered.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
	public float intensity = 0.75f;
}

public class Vignetting : MonoBehaviour
{
	public float intensity = 0.375f;
}
