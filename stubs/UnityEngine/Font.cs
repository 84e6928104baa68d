// Plain stand-in for the Unity engine's Font: only the members the mod calls, with simple working bodies.
// A dynamic font gains each requested character with an advance of half the size; set characterInfo for other advances.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Font : Object
	{
		internal const int DefaultSize = 16;

		public Font() { }
		public Font(string name) => this.name = name;

		public int fontSize { get; set; } = DefaultSize;
		public bool dynamic { get; set; } = true;
		public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			if (!dynamic || characters == null) return;
			var infos = new List<CharacterInfo>(characterInfo);
			int px = size > 0 ? size : fontSize;
			foreach (char ch in characters)
				if (!GetCharacterInfo(ch, out _, size, style))
					infos.Add(new CharacterInfo { index = ch, size = size, style = style, advance = (px + 1) / 2 });
			characterInfo = infos.ToArray();
		}

		// A character info of size 0 serves every size.
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			foreach (CharacterInfo c in characterInfo)
				if (c.index == ch && (c.size == 0 || c.size == size) && c.style == style) { info = c; return true; }
			info = default;
			return false;
		}
	}
}
