// Plain stand-in for the game's SaveableObject (Assembly-CSharp): a saved scene object such as a
// boat or a house, with the items it keeps.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveableObject : MonoBehaviour
{
    public int sceneIndex;
    public BoatLocalItems localItems;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(SaveObjectData data)
    {
        transform.position = data.position;
    }
}
