// Stands in for the game's CookableFoodSoup (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFoodSoup : CookableFood
{
    // Waking leaves the particles emitting as they were made, so they give off a puff.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    // Soup steams once it is hot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSoupParticles()
    {
        var emission = particles.emission;
        emission.enabled = currentHeat >= 1f;
    }
}
