// Plain stand-in for the game's GoPointerTargeter (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using UnityEngine;

public partial class GoPointerTargeter : MonoBehaviour
{
    // The preview object drawn where a held item would go.
    public GameObject targeter;
}
