// Stands in for the game's CookableFoodKettle (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CookableFoodKettle : CookableFood
{
    public ParticleSystem boilParticles;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (boilParticles != null) boilParticles.Play();
    }
}
