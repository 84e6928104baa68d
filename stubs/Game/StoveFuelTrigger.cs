// Plain stand-in for the game's StoveFuelTrigger (Assembly-CSharp): the part of a stove that burns
// the firewood put into it, from wherever it comes.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class StoveFuelTrigger : MonoBehaviour
{
    // Firewood burned so far.
    public int fuel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertFuel(ShipItem item)
    {
        if (item == null)
        {
            return;
        }
        fuel++;
        Object.Destroy(item.gameObject);
    }
}
