// Plain stand-in for the game's SaveableBoatCustomization (Assembly-CSharp): marks a boat.
using UnityEngine;

public partial class SaveableBoatCustomization : MonoBehaviour
{
}
