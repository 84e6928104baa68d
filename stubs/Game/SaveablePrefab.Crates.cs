// Plain stand-in for the game's SaveablePrefab (Assembly-CSharp), the crates' part: the crate the item
// is stored in.
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
    // The crate the item is stored in (its instanceId), 0 for none.
    public int currentCrateId;
}
