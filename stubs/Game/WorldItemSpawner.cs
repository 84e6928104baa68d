// Stands in for the game's WorldItemSpawner (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class WorldItemSpawner : MonoBehaviour
{
    private ShipItem item;

    // The spawner keeps its item under its island until the item is taken into the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (item != null && item.transform.parent != transform.parent) item = null;
    }
}
