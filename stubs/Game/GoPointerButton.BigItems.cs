// Plain stand-in for the game's GoPointerButton (Assembly-CSharp): the base of every pointable thing.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
}
