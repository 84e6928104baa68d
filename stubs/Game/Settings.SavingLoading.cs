// Plain stand-in for the game's Settings (Assembly-CSharp): player settings.
public static partial class Settings
{
    public static bool VRLookEnabled;
}
