// Stands in for the game's FloatingOriginManager (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class FloatingOriginManager : MonoBehaviour
{
    public static FloatingOriginManager instance;

    private void Awake()
    {
        instance = this;
    }
}
