// Plain stand-in for the game's GoPointerButton (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using UnityEngine;

public partial class GoPointerButton : MonoBehaviour
{
    public bool enableRedOutline;

    // What a click turns on; the unactivate and unclick calls turn it off again.
    public bool activated;
    public GoPointer activePointer;
    public bool clicked;

    public void OnActivate(GoPointer pointer)
    {
        activated = true;
        activePointer = pointer;
        clicked = true;
        OnActivate();
    }

    public void OnUnactivate()
    {
        activated = false;
    }

    public void OnUnactivate(GoPointer pointer)
    {
        if (activePointer == pointer) activePointer = null;
    }

    public void Unclick()
    {
        clicked = false;
    }

    // A plain button takes no item.
    public virtual bool OnItemClick(PickupableItem heldItem)
    {
        return false;
    }
}
