// Stands in for the game's BoatCamera (Assembly-CSharp): a plain stand-in, written from the mod's calls.
using UnityEngine;

public partial class BoatCamera : MonoBehaviour
{
    // Whether the player looks through the boat camera.
    public static bool on;
}
