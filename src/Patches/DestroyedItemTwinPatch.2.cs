/*
 * Turns off a ShipItem's itemRigidbodyC object at the very start of DestroyItem, before any of the
 * game's own removal steps run, when the boat-shaking setting is on. Prepare skips the whole patch
 * unless both the method and the field exist. The transpiler puts a call to DeactivateTwin in
 * front of the original IL.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Patches ShipItem.DestroyItem() so the item's rigidbody twin is deactivated
    // before the rest of the removal runs, which keeps cutting items on a boat from
    // shaking it.
    [HarmonyPatch(typeof(ShipItem), "DestroyItem")]
    static class DestroyedItemTwinPatch
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(ShipItem), "DestroyItem") != null
                     && AccessTools.Field(typeof(ShipItem), "itemRigidbodyC") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the item removal - the game may have updated. " +
                    "Cutting items on a boat may still shake it.");
            }
            return found;
        }

        /// <summary>
        /// Inserts ldarg.0 (the ShipItem) and a call to DeactivateTwin at index 0. The first
        /// original instruction's labels move onto the new ldarg.0, so a branch to the method's
        /// start also runs the inserted call.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
            var list = new List<CodeInstruction>(instructions);
            var start = new CodeInstruction(OpCodes.Ldarg_0);
            if (list.Count > 0) start.MoveLabelsFrom(list[0]);
            list.InsertRange(0, new[] {
                start,
                new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(DestroyedItemTwinPatch), nameof(DeactivateTwin)))
            });
            return list;
        }

        static void DeactivateTwin(ShipItem item)
        {
            // The setting is read on every destroy, so changing it takes effect without patching
            // again.
            if (!ModConfig.FixBoatShakingWhenCutting.Value) return;
            var otherSideRigidbody = item.itemRigidbodyC;
            if (otherSideRigidbody != null) otherSideRigidbody.gameObject.SetActive(false);
        }
    }
}
