// Stands in for the game's ItemRigidbody (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemRigidbody : MonoBehaviour
{
    public bool inStove;

    // The game's physics step for the item body; nothing of it is needed by the mod here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
    }
}
