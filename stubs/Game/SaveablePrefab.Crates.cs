// Plain stand-in for the game's SaveablePrefab (Assembly-CSharp), the crates' part: the saved parent
// (scene index of the boat or house the item belongs to) and the crate the item sits in.
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
    // The crate the item is stored in (its instanceId), 0 for none.
    public int currentCrateId;

    // The saved parent's scene index; -1 for none.
    private int parentObject = -1;

    public int GetParentObject()
    {
        return parentObject;
    }

    public void SetParentObject(int parent)
    {
        parentObject = parent;
    }
}
