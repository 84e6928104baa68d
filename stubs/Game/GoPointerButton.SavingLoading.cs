// Plain stand-in for the game's GoPointerButton (Assembly-CSharp): the base of every pointable
// thing. The pointer calls OnActivate when it is pressed on it.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
    public virtual void OnActivate()
    {
    }
}
