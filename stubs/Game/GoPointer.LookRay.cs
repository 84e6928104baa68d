// Stands in for the game's GoPointer (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
    // Everything but layer 2, the engine's "Ignore Raycast".
    private const int LookMask = ~(1 << 2);

    private Ray raycastRay;
    private RaycastHit hit;
    private float currentLookDistance;


    // Casts the look ray from the pointer and points at the button the hit collider's own object holds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoRaycast()
    {
        raycastRay = new Ray(transform.position, transform.forward);
        GoPointerButton button = null;
        if (Physics.Raycast(raycastRay, out hit, 1.8f, LookMask))
        {
            button = hit.collider.GetComponent<GoPointerButton>();
        }
        if (button != pointedAtButton)
        {
            if (pointedAtButton != null)
            {
                pointedAtButton.ForceUnlook();
            }
            if (button != null)
            {
                button.Look(this);
            }
        }
        pointedAtButton = button;
        currentLookDistance = button != null ? hit.distance : 0f;
    }

    public bool MainButtonDown()
    {
        return GameInput.GetKeyDown(InputName.A);
    }
}
