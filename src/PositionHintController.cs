using System.Collections;
using UnityEngine;

/// <summary>
/// A sign the coach lays along the track to show how far off the aim was. FadeOut fades it to
/// transparent; the coach destroys it.
/// </summary>
public class PositionHintController : MonoBehaviour2D
{
	public float fadeTime = 0.5f;

	public void FadeOut()
	{
		StartCoroutine(FadeOutRoutine());
	}

	IEnumerator FadeOutRoutine()
	{
		float startAlpha = SRenderer.color.a;
		for (float t = 0f; t < fadeTime; t += Time.unscaledDeltaTime)
		{
			SRenderer.SetAlpha(Mathf.Lerp(startAlpha, 0f, t / fadeTime));
			yield return null;
		}
		SRenderer.SetAlpha(0f);
	}
}
