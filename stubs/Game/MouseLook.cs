// Plain stand-in for the game's MouseLook (Assembly-CSharp): whether the mouse turns the view and
// whether the cursor is free.
public static partial class MouseLook
{
    private static bool lookEnabled = true;
    public static bool cursorFree;

    public static bool MouseLookIsEnabled()
    {
        return lookEnabled;
    }

    public static void ToggleMouseLook(bool enabled)
    {
        lookEnabled = enabled;
    }

    public static void ToggleMouseLookAndCursor(bool enabled)
    {
        lookEnabled = enabled;
        cursorFree = !enabled;
    }
}
