// Plain stand-in for the game's GameState (Assembly-CSharp): only the members the mod calls, with simple working bodies.
public partial class GameState
{
    public static bool inCursorMenu;
}
