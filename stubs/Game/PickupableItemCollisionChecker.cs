// Stand-in for the game's PickupableItemCollisionChecker (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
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
        if (own != null)
        {
            Bounds box = own.bounds;
            foreach (Collider other in Physics.OverlapBox(box.center, box.extents, Quaternion.identity))
            {
                obstructed |= !other.transform.IsChildOf(item.transform);
            }
        }
        item.enableRedOutline = obstructed;
    }
}
