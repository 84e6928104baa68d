// Plain stand-in for the game's ShipItem (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItem : PickupableItem
{
    public bool sold;
    public bool nailed;
    public bool wallAttachment;
    public bool forceDisableRedOutline;
    public bool inRangeOfWall;
    public int inventorySlot = -1;
    public ItemRigidbody itemRigidbodyC;
    public Transform currentActualBoat;
    public Transform currentWalkCol;
    // The wall spot found for a fitting, in the walk collider's world.
    public Vector3 attachPos;
    public Quaternion attachRot = Quaternion.identity;

    private SaveablePrefab saveable;

    public SaveablePrefab Getsaveable()
    {
        if (saveable == null) saveable = GetComponent<SaveablePrefab>();
        return saveable;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        saveable = GetComponent<SaveablePrefab>();
    }

    public int GetCurrentInventorySlot() { return inventorySlot; }

    public Vector3 GetAttachPos() { return attachPos; }

    public Quaternion GetAttachRot() { return attachRot; }

    // A fitting in range of a wall is hung there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDrop()
    {
        if (wallAttachment && inRangeOfWall && itemRigidbodyC != null)
        {
            itemRigidbodyC.attached = true;
        }
    }
}
