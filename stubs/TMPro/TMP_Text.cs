// Stand-in for TextMesh Pro's TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro and VertexGradient: text, colour, alpha and the four-corner colour gradient.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public struct VertexGradient
	{
		public Color topLeft;
		public Color topRight;
		public Color bottomLeft;
		public Color bottomRight;

		public VertexGradient(Color color)
		{
			topLeft = topRight = bottomLeft = bottomRight = color;
		}

		public VertexGradient(Color color0, Color color1, Color color2, Color color3)
		{
			topLeft = color0;
			topRight = color1;
			bottomLeft = color2;
			bottomRight = color3;
		}
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		public virtual string text { get; set; } = string.Empty;

		public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);

		/// <summary>The alpha of color.</summary>
		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
