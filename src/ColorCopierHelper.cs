/*
 * Copies the source canvas renderer's colour onto each target renderer every frame, keeping them
 * tinted alike.
 */
using UnityEngine;

public class ColorCopierHelper : MonoBehaviour
{

  public CanvasRenderer sourceCanvasRenderer;

  public CanvasRenderer[] targetCanvasRenderers;
  
  void Update()
  {
    foreach (var cr in targetCanvasRenderers) {
      cr.SetColor(sourceCanvasRenderer.GetColor());
    }
  }
}
