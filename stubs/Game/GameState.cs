// Stand-in for the game's GameState (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
public partial class GameState
{
    public static bool inCursorMenu;
}
