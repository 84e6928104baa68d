// Stands in for the game's GameState (Assembly-CSharp). A plain stand-in written from the mod's calls.
public partial class GameState
{
    public static bool inCursorMenu;
}
