// Plain stand-in for the game's ItemRigidbody (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemRigidbody : MonoBehaviour
{
    public ShipItem item;
    public bool onBoat;
    public bool attached;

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

    // Copies the item's pose on its boat onto the walk collider; a held fitting in range of a wall
    // goes to its attach point instead.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveRigidbodyToWalkCol()
    {
        if (item == null || item.currentActualBoat == null || item.currentWalkCol == null)
        {
            return;
        }
        Transform boat = item.currentActualBoat;
        Transform walkCol = item.currentWalkCol;
        if (item.wallAttachment && item.held != null && item.inRangeOfWall)
        {
            transform.SetPositionAndRotation(item.GetAttachPos(), item.GetAttachRot());
            return;
        }
        transform.SetPositionAndRotation(walkCol.TransformPoint(boat.InverseTransformPoint(item.transform.position)),
            walkCol.rotation * (Quaternion.Inverse(boat.rotation) * item.transform.rotation));
    }
}
