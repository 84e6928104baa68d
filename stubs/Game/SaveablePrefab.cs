// Stands in for the game's SaveablePrefab (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
    // The saved parent's index; -1 for none.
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
