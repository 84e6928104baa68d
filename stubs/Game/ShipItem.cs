// Stands in for the game's ShipItem (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;

public partial class ShipItem : PickupableItem
{
    public bool big;

    private SaveablePrefab saveable;

    public SaveablePrefab Getsaveable()
    {
        return saveable;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        saveable = GetComponent<SaveablePrefab>();
    }
}
