/*
 * Lets FishingRodRoll correct an unheld rod's turning. Awake registers each FishingRodFish with
 * FishingRodRoll. Around every Update, the prefix records rodRotator's local rotation in Harmony's
 * __state, and the postfix hands that earlier rotation, together with the private fields, to
 * FishingRodRoll.AfterUpdate. Prepare checks each private field's exact type so the
 * triple-underscore injection matches.
 */
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(FishingRodFish))]
    internal static class FishingRodRollPatches
    {
        private static bool Prepare()
        {
            bool exists = FishingRodRoll.IsSupported
                && AccessTools.Method(typeof(FishingRodFish), "Awake") != null
                && AccessTools.Method(typeof(FishingRodFish), "Update") != null
                && HasField("rodRotator", typeof(Transform))
                && HasField("rod", typeof(ShipItemFishingRod))
                && HasField("bobber", typeof(Rigidbody))
                && HasField("initialRotatorRot", typeof(Quaternion));
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the fishing rod members - the game may have " +
                                      "updated. Fishing rods that aren't held may still turn out of " +
                                      "place when a fish bites.");
            }

            return exists;
        }

        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        private static void AfterAwake(FishingRodFish __instance, Transform ___rodRotator,
            ShipItemFishingRod ___rod)
        {
            try
            {
                FishingRodRoll.OnAwake(__instance, ___rodRotator, ___rod);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFishingRodsTurning, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static void BeforeUpdate(Transform ___rodRotator, out Quaternion __state)
        {
            // Captured before the game's Update runs, so the postfix receives the rotation from
            // before this frame's changes.
            __state = ___rodRotator.localRotation;
        }

        [HarmonyPostfix]
        [HarmonyPatch("Update")]
        private static void AfterUpdate(FishingRodFish __instance, Transform ___rodRotator,
            ShipItemFishingRod ___rod, Rigidbody ___bobber, Quaternion ___initialRotatorRot,
            Quaternion __state)
        {
            try
            {
                // The bobber's Rigidbody is passed on as its Transform. If that conversion throws,
                // the catch stops the fix.
                FishingRodRoll.AfterUpdate(__instance, ___rodRotator, ___rod, ___bobber.transform,
                    ___initialRotatorRot, __state);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFishingRodsTurning, e);
            }
        }

        /// <summary>
        /// Requires an exact type match; a field of a derived or base type counts as missing.
        /// </summary>
        private static bool HasField(string name, System.Type type)
        {
            FieldInfo field = AccessTools.Field(typeof(FishingRodFish), name);
            return field != null && field.FieldType == type;
        }
    }
}
