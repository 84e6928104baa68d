// Stands in for the game's GoPointer (Assembly-CSharp): a plain stand-in, written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
    // The hand pointer goes by four names; Other is a pointer that is not the hand.
    public enum PointerType
    {
        HAND,
        Mouse = HAND,
        Move = HAND,
        Interact = HAND,
        Other
    }

    public PointerType type;

    // The button the last main-button press went to.
    private GoPointerButton clickedButton;

    public PickupableItem GetHeldItem()
    {
        return heldItem;
    }

    public bool MainButtonDown()
    {
        return GameInput.GetKeyDown(InputName.A);
    }

    // A press of the main button clicks the button pointed at.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (pointedAtButton != null && MainButtonDown())
        {
            clickedButton = pointedAtButton;
            clickedButton.clicked = true;
        }
    }
}
