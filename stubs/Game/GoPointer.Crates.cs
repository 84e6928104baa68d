// Plain stand-in for the game's GoPointer (Assembly-CSharp): the player's pointer that holds items.
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
}
