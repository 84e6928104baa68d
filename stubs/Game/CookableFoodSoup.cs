// Stands in for the game's CookableFoodSoup (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFoodSoup : CookableFood
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (particles != null) particles.Play();
    }

    // Soup steams once it is hot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSoupParticles()
    {
        var emission = particles.emission;
        emission.enabled = currentHeat >= 1f;
    }
}
