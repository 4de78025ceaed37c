using UnityEngine;

/// <summary>
/// Assigns the renderer sorting layer once at Start; changing the field later has no effect.
/// </summary>
public class SetParticleSortingLayer : MonoBehaviour
{
    public string sortingLayerName;

    void Start()
    {
        // Needs a ParticleSystem and a Renderer on this object, otherwise this throws.
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = sortingLayerName;
    }
}
