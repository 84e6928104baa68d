// Stands in for the game's ItemRigidbody (Assembly-CSharp): a plain stand-in, written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemRigidbody : MonoBehaviour
{
    private ShipItem item;
    private bool onBoat;
    public bool inStove;

    // The game's physics step for the item body; nothing of it is needed by the mod here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
    }
}
