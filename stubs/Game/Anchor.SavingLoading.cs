// Plain stand-in for the game's Anchor (Assembly-CSharp): an anchor and the boat it belongs to.
using UnityEngine;

public partial class Anchor : MonoBehaviour
{
    private SaveableObject boatSaveable;
}
