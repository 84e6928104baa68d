// Plain stand-in for the game's StoveCookTrigger (Assembly-CSharp): the part of a stove that takes
// the food (or pot) that enters it, from wherever it comes.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class StoveCookTrigger : MonoBehaviour
{
    // The item on the stove; null while it is empty.
    public ShipItem currentFood;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider other)
    {
        ShipItem item = other.GetComponent<ShipItem>();
        if (currentFood == null && item != null)
        {
            currentFood = item;
        }
    }
}
