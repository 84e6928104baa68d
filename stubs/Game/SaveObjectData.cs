// Plain stand-in for the game's SaveObjectData (Assembly-CSharp): the saved state of a scene object.
// customization is set only for a boat.
using UnityEngine;

public partial class SaveObjectData
{
    public int sceneIndex;
    public Vector3 position;
    public bool owned;
    public object customization;
    // For a mooring line: whether it was tied, and its length.
    public bool extraSetting;
    public float extraValue;
}
