// Plain stand-in for the game's ShipItemBottle (Assembly-CSharp): a bottle or barrel to drink from.
// A right click (OnAltHeld) is the drink: the bottle becomes a small item, and a held bottle is
// drunk from for DrinkTime seconds, counted down in ExtraLateUpdate.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItemBottle : ShipItem
{
    public const float DrinkTime = 0.5f;
    private float drinkTimeLeft;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAltHeld()
    {
        big = false;
        heldRotationOffset = 0f;
        if (held != null)
        {
            drinkTimeLeft = DrinkTime;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExtraLateUpdate()
    {
        if (drinkTimeLeft > 0f)
        {
            drinkTimeLeft -= Time.deltaTime;
        }
    }

    public bool IsDrinking()
    {
        return drinkTimeLeft > 0f;
    }
}
