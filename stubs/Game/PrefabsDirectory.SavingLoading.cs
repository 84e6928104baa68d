// Plain stand-in for the game's PrefabsDirectory (Assembly-CSharp): the item prefabs by index.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PrefabsDirectory : MonoBehaviour
{
    public static PrefabsDirectory instance;
    public GameObject[] directory = new GameObject[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        instance = this;
    }
}
