// Stands in for the game's CookableFood (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFood : ShipItem
{
    public ParticleSystem particles;
    public float currentHeat;

    // The particle system plays as it wakes, with the emission it was made with.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (particles != null) particles.Play();
    }

    // Food smokes once it is hot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateParticles()
    {
        var emission = particles.emission;
        emission.enabled = currentHeat >= 1f;
    }
}
