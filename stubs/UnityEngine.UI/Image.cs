// Stand-in for Unity's UnityEngine.UI.Image and Text: the sprite, fill amount and text they show.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		float _fillAmount = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return _fillAmount; }
			set { _fillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
		}
	}

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = string.Empty;
	}
}
