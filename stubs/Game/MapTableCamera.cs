// Stands in for the game's MapTableCamera (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MapTableCamera : MonoBehaviour
{
    // The map is dragged from a left press until its release.
    public bool dragging;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (Input.GetMouseButtonDown(0)) dragging = true;
        if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) dragging = false;
    }
}
