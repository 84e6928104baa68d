// Stands in for the game's MapChartTextureRenderer (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MapChartTextureRenderer : MonoBehaviour
{
    public Camera renderCam;

    // Set when the chart texture must be drawn again.
    public bool textureDirty;

    // Only marks the texture; the camera is left to draw it on its own turn, which after
    // loading does not come, so the drawings stay hidden.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTexture()
    {
        textureDirty = true;
    }
}
