// Plain stand-in for the game's PickupableItemCollisionChecker (Assembly-CSharp): the trigger around
// a held item. It keeps the colliders it touches; GetDecollision answers how far to push the item
// out of them, UpdateDecolDistance how deep it sits in them, both from Physics.ComputePenetration.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PickupableItemCollisionChecker : MonoBehaviour
{
    public float decolDistance;
    private readonly List<Collider> touching = new List<Collider>();

    public void OnTriggerEnter(Collider other)
    {
        touching.Add(other);
    }

    public void OnTriggerExit(Collider other)
    {
        touching.Remove(other);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetDecollision()
    {
        Collider own = GetComponent<Collider>();
        Vector3 push = Vector3.zero;
        foreach (Collider other in touching)
        {
            if (Physics.ComputePenetration(own, own.transform.position, own.transform.rotation,
                other, other.transform.position, other.transform.rotation, out Vector3 direction, out float distance))
            {
                push += direction * distance;
            }
        }
        return push;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDecolDistance()
    {
        Collider own = GetComponent<Collider>();
        decolDistance = 0f;
        foreach (Collider other in touching)
        {
            if (Physics.ComputePenetration(own, own.transform.position, own.transform.rotation,
                other, other.transform.position, other.transform.rotation, out Vector3 direction, out float distance))
            {
                decolDistance = Mathf.Max(decolDistance, distance);
            }
        }
    }
}
