// Plain stand-in for the game's Refs (Assembly-CSharp): references to scene objects.
using UnityEngine;

public static partial class Refs
{
    public static Transform observerMirror;
}
