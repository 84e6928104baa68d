// Plain stand-in for the game's PickupableItemCollisionChecker (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PickupableItemCollisionChecker : MonoBehaviour
{
    public ShipItem item;
    public bool obstructed;
    public bool allowObstructedDropping;

    // The item is obstructed while its box overlaps a collider of something else; the red outline shows it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (item == null)
        {
            return;
        }
        obstructed = false;
        Collider own = item.GetComponent<Collider>();
        Collider[] near = new Collider[16];
        int count = own != null ? Physics.OverlapCapsuleNonAlloc(own.bounds.center, own.bounds.center, own.bounds.extents.magnitude, near, -1) : 0;
        for (int i = 0; i < count; i++)
        {
            Collider other = near[i];
            obstructed |= !other.transform.IsChildOf(item.transform) && Physics.ComputePenetration(own, own.transform.position,
                own.transform.rotation, other, other.transform.position, other.transform.rotation, out _, out _);
        }
        item.enableRedOutline = obstructed;
    }
}
