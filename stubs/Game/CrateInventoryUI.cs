// Plain stand-in for the game's CrateInventoryUI (Assembly-CSharp): the open crate's screen.
using UnityEngine;

public partial class CrateInventoryUI : MonoBehaviour
{
    public static CrateInventoryUI instance;
    public bool shown;

    private void Awake()
    {
        instance = this;
    }

    public void HideInventory(bool playSound)
    {
        shown = false;
    }
}
