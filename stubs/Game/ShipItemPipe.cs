// Stands in for the game's ShipItemPipe (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItemPipe : ShipItem
{
    public bool lit;

    private ParticleSystem smokeParticles;

    // A pipe smokes while it is lit.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateParticles()
    {
        var emission = smokeParticles.emission;
        emission.enabled = lit;
    }
}
