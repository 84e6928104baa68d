// Stand-in for the game's InputName (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
public enum InputName
{
    A,
    ToolMouseButton,
    Cancel,
    ModifierForThrow,
    Throw
}
