// Stands in for the game's CookableFoodKettle (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFoodKettle : CookableFood
{
    public ParticleSystem boilParticles;

    // Waking leaves the particles emitting as they were made, so they give off a puff.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }
}
