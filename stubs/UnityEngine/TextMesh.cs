// Plain stand-in for the Unity engine's TextMesh: only the members the mod calls, with simple working bodies.
// The drawn block (what a Renderer on the same object reports as bounds) is laid out from the font's advances:
// one font pixel is characterSize / 10 units, a line is fontSize pixels high, lines after the first lineSpacing times that.
namespace UnityEngine
{
	public sealed partial class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }

		internal Bounds LocalBounds()
		{
			if (string.IsNullOrEmpty(text)) return default;
			string[] lines = text.Split('\n');
			int size = fontSize > 0 ? fontSize : font != null ? font.fontSize : Font.DefaultSize;
			float pixel = characterSize / 10f, width = 0f;
			foreach (string line in lines)
			{
				float w = 0f;
				if (font != null)
				{
					font.RequestCharactersInTexture(line, fontSize, fontStyle);
					foreach (char ch in line)
						if (font.GetCharacterInfo(ch, out CharacterInfo info, fontSize, fontStyle)) w += info.advance;
				}
				width = Mathf.Max(width, w * pixel);
			}
			float height = size * pixel * (1f + (lines.Length - 1) * lineSpacing);
			int column = (int)anchor % 3, row = (int)anchor / 3;
			var center = new Vector3((1 - column) * width / 2f, (row - 1) * height / 2f, 0f);
			return new Bounds(center, new Vector3(width, height, 0f));
		}
	}
}
