// Plain stand-in for the game's FishingRodFish (Assembly-CSharp): the fish side of a rod. Its rotator
// turns the rod model; the game only eases it back to its starting rotation, so an unheld rod with a
// fish on keeps its bend where it was (the fault FixFishingRodsTurning mends).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class FishingRodFish : MonoBehaviour
{
    public Transform rodRotator;
    public ShipItemFishingRod rod;
    public Rigidbody bobber;
    public bool fishDead;
    // The fish on the line; null while none bites.
    public GameObject currentFish;

    private Quaternion initialRotatorRot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        initialRotatorRot = rodRotator.localRotation;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        rodRotator.localRotation = Quaternion.Lerp(rodRotator.localRotation, initialRotatorRot, Time.deltaTime * 2f);
    }
}
