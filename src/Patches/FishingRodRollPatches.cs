/*
 * Gives FishingRodRoll the rod's parts at Awake, and the rotator's rotation from before and after
 * each fishing Update, so that it can correct how the rod turns. The prefix saves
 * rodRotator.localRotation into Harmony's __state before the game's Update runs. The postfix then
 * passes that saved rotation to FishingRodRoll.AfterUpdate, together with the rotator, the rod,
 * the bobber's transform and the rotator's starting rotation. Exceptions from FishingRodRoll go to
 * FixGuard.Stop.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(FishingRodFish))]
    internal static class FishingRodRollPatches
    {
        /// <summary>
        /// All of these members are injected by name into the patch parameters, so each must exist
        /// with exactly this type. FishingRodRoll.IsSupported must also be true, or no patch in
        /// this class is applied.
        /// </summary>
        private static bool Prepare()
        {
            var found = FishingRodRoll.IsSupported
                        && AccessTools.Method(typeof(FishingRodFish), "Awake") != null
                        && AccessTools.Method(typeof(FishingRodFish), "Update") != null
                        && HasField("rodRotator", typeof(Transform))
                        && HasField("rod", typeof(ShipItemFishingRod))
                        && HasField("bobber", typeof(Rigidbody))
                        && HasField("initialRotatorRot", typeof(Quaternion));

            if (!found)
                Plugin.Log.LogWarning("Could not find the fishing rod members - the game may have updated. " +
                                      "Fishing rods that aren't held may still turn out of place when a fish bites.");

            return found;
        }

        [HarmonyPostfix, HarmonyPatch("Awake")]
        private static void AfterAwake(FishingRodFish __instance, Transform ___rodRotator, ShipItemFishingRod ___rod)
        {
            try
            {
                FishingRodRoll.OnAwake(__instance, ___rodRotator, ___rod);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFishingRodsTurning, exception);
            }
        }

        [HarmonyPrefix, HarmonyPatch("Update")]
        private static void BeforeUpdate(Transform ___rodRotator, out Quaternion __state)
        {
            // Harmony hands the value set in __state here to the postfix of the same call, so
            // AfterUpdate can compare against the rotation as it was before the game changed it
            // this frame.
            __state = ___rodRotator.localRotation;
        }

        [HarmonyPostfix, HarmonyPatch("Update")]
        private static void AfterUpdate(FishingRodFish __instance, Transform ___rodRotator, ShipItemFishingRod ___rod,
            Rigidbody ___bobber, Quaternion ___initialRotatorRot, Quaternion __state)
        {
            try
            {
                FishingRodRoll.AfterUpdate(__instance, ___rodRotator, ___rod, ___bobber.transform,
                    ___initialRotatorRot, __state);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFishingRodsTurning, exception);
            }
        }

        /// <summary>
        /// Returns true only when the field exists on FishingRodFish and its type matches exactly;
        /// a base or derived type counts as a mismatch.
        /// </summary>
        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(FishingRodFish), name);
            return field != null && field.FieldType == type;
        }
    }
}
