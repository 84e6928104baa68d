// Plain stand-in for the game's GoPointerButton (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
    public bool enableRedOutline;
    public bool isLookedAt;
    public bool isClicked;

    public bool IsCliked() { return isClicked; }

    public void Look() { isLookedAt = true; }

    public void ForceUnlook() { isLookedAt = false; }
}
