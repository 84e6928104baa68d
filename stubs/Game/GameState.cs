// Plain stand-in for the game's GameState (Assembly-CSharp): global state flags.
using System.Collections.Generic;

public static partial class GameState
{
    public static bool currentlyLoading;
    public static bool playing;
    public static bool justStarted;
    public static bool inCursorMenu;
    public static bool wasInSettingsMenu;
    public static Dictionary<string, string> modData;
}
