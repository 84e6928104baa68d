// Stands in for the game's BoatCamera (Assembly-CSharp): a plain stand-in, written from the mod's calls.
public partial class BoatCamera
{
    // Whether the player looks through the boat camera.
    public static bool on;
}
