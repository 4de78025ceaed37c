using UnityEngine;

/// <summary>
/// Counts frames and gives the frame rate over the last full second.
/// </summary>
public class FpsCounter : MonoBehaviour
{
	public float Fps { get; private set; }

	int frames;
	float elapsed;

	void Update()
	{
		frames++;
		elapsed += Time.unscaledDeltaTime;
		if (elapsed >= 1f)
		{
			Fps = frames / elapsed;
			frames = 0;
			elapsed = 0f;
		}
	}
}
