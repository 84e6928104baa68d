// Stands in for the game's CookableFood (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFood : ShipItem
{
    public ParticleSystem particles;
    public float currentHeat;

    // Waking leaves the particles emitting as they were made, so they give off a puff.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    // Food smokes once it is hot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateParticles()
    {
        var emission = particles.emission;
        emission.enabled = currentHeat >= 1f;
    }
}
