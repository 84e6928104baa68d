// Plain stand-in for the game's SaveableObject (Assembly-CSharp): a saved scene object such as a
// boat or a house, with the items it keeps.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveableObject : MonoBehaviour
{
    public int sceneIndex;
    public BoatLocalItems localItems;

    // Puts the object back into the shifting world where it was saved. A mooring line saved as
    // tied is not tied again: it stays loose there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(SaveObjectData data)
    {
        transform.parent = Refs.shiftingWorld;
        transform.position = data.position;
    }
}
