// Stand-in for Unity's UnityEngine.Canvas, CanvasRenderer and RenderMode: the root of a UI tree and the per-graphic colour it renders with (nothing is drawn).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
	}

	public sealed class CanvasRenderer : Component
	{
		Color color = Color.white;

		public void SetColor(Color color) { this.color = color; }
		public Color GetColor() { return color; }

		public void SetAlpha(float alpha) { color.a = alpha; }
		public float GetAlpha() { return color.a; }
	}
}
