// Plain stand-in for the Unity engine's CharacterInfo: only the members the mod calls.
namespace UnityEngine
{
	public partial struct CharacterInfo
	{
		public int index;
		public int size;
		public FontStyle style;
		public int advance { get; set; }
	}
}
