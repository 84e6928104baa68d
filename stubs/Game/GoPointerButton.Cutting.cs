// Plain stand-in for the game's GoPointerButton (Assembly-CSharp): anything a pointer can point at.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
}
