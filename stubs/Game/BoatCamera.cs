// Stands in for the game's BoatCamera (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class BoatCamera : MonoBehaviour
{
    public static bool on;
}
