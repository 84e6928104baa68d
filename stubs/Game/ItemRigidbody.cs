// Stands in for the game's ItemRigidbody (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemRigidbody : MonoBehaviour
{
    private ShipItem item;

    public ShipItem GetShipItem()
    {
        return item;
    }

    // Stores the item in the slot; its place in the world and its saved parent stay as they were.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterInventorySlot(GPButtonInventorySlot slot)
    {
        slot.currentItem = item;
    }
}
