/*
 * A postfix on the item body's DisableColliders gives every subcollider in the private
 * subcolliders list the layer of the item's own game object. Harmony injects that list through the
 * ___subcolliders parameter, so Prepare checks the field together with the method and leaves the
 * patch out, with a warning, when either is missing.
 */
using System.Collections.Generic;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// PROBLEM - Chopping shelves and drying racks on a boat may shake it.
    /// When an item's colliders are disabled, its subcolliders are moved to the item's own layer.
    /// </summary>
    [HarmonyPatch(typeof(ItemRigidbody), "DisableColliders")]
    internal static class DestroyedItemSubcollidersPatch
    {
        private const string SubcollidersField = "subcolliders";

        /// <summary>
        /// The method and the list field must be found - a game update that renames either leaves
        /// the fix off rather than breaking startup.
        /// </summary>
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(ItemRigidbody), "DisableColliders") != null
                && AccessTools.Field(typeof(ItemRigidbody), SubcollidersField) != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the item removal colliders - the game may have updated. Chopping shelves "
                    + "and drying racks on a boat may still shake it.");
            }
            return found;
        }

        /// <summary>
        /// AFTER the game has disabled the item's colliders, only while the fix is on.
        /// </summary>
        [HarmonyPostfix]
        private static void AfterDisableColliders(ItemRigidbody __instance, List<Collider> ___subcolliders)
        {
            try
            {
                // A null list returns before the setting is read; with the setting off, nothing
                // changes.
                if (___subcolliders == null || !FixGuard.IsOn(ModConfig.FixBoatShaking))
                {
                    return;
                }
                // The layer is read once from the item; for example, an item on layer 12 puts
                // every listed subcollider on layer 12.
                int ignoreLayer = __instance.gameObject.layer;
                foreach (Collider subcollider in ___subcolliders)
                {
                    // Unity's null check is also true for a destroyed collider, so such entries
                    // are skipped rather than throwing.
                    if (subcollider != null)
                    {
                        subcollider.gameObject.layer = ignoreLayer;
                    }
                }
            }
            catch (System.Exception failure)
            {
                // A failure partway leaves the subcolliders handled before it already moved.
                FixGuard.Stop(ModConfig.FixBoatShaking, failure);
            }
        }
    }
}
