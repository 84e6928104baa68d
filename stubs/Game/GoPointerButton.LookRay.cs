// Stands in for the game's GoPointerButton (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
    public bool allowPlacingItems;

    // Whether a pointer looks at this button (drawn as its outline in the game).
    public bool looked;

    public void Look(GoPointer pointer)
    {
        looked = true;
    }

    public void ForceUnlook()
    {
        looked = false;
    }

    // The game's own spelling.
    public bool IsCliked()
    {
        return clicked;
    }
}
