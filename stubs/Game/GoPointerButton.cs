// Stand-in for the game's GoPointerButton (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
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
