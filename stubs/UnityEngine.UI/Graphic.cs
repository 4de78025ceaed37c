// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, raycast target and the CanvasRenderer alpha that CrossFadeAlpha tweens.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				var cr = GetComponent<CanvasRenderer>();
				return cr != null ? cr : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		/// <summary>Fades the CanvasRenderer's alpha to alpha over duration seconds (at once when inactive).</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (fade != null)
				StopCoroutine(fade);
			fade = null;
			if (duration <= 0f || !gameObject.activeInHierarchy)
				canvasRenderer.SetAlpha(alpha);
			else
				fade = StartCoroutine(Fade(canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
		}

		Coroutine fade;

		IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0f; t < duration; )
			{
				canvasRenderer.SetAlpha(from + (to - from) * (t / duration));
				yield return null;
				t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
			}
			canvasRenderer.SetAlpha(to);
			fade = null;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
