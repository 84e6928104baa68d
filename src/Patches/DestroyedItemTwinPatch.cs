/*
 * Rewrites ShipItem.DestroyItem so that its first action is a call to DeactivateTwin with the item
 * itself. The item's ItemRigidbody object is therefore switched off before any of the game's
 * removal steps run. Prepare needs both the method and the itemRigidbodyC field, or nothing is
 * patched.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(ShipItem), nameof(ShipItem.DestroyItem))]
    internal static class DestroyedItemTwinPatch
    {
        private static bool Prepare()
        {
            bool exists = AccessTools.Method(typeof(ShipItem), nameof(ShipItem.DestroyItem)) != null
                && AccessTools.Field(typeof(ShipItem), nameof(ShipItem.itemRigidbodyC)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the item removal - the game may have updated. " +
                                      "Cutting items on a boat may still shake it.");
            }

            return exists;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions);
            // In an instance method, Ldarg_0 loads the item, which becomes DeactivateTwin's only
            // argument.
            var loadItem = new CodeInstruction(OpCodes.Ldarg_0);
            if (code.Count > 0)
            {
                // Branches that jumped to the method's first instruction now land on the inserted
                // load. This keeps the call on every path into the start of the method, not just
                // the fall-through entry.
                loadItem.MoveLabelsFrom(code[0]);
            }

            code.InsertRange(0, new[]
            {
                loadItem,
                new CodeInstruction(OpCodes.Call,
                    AccessTools.Method(typeof(DestroyedItemTwinPatch), nameof(DeactivateTwin))),
            });
            return code;
        }

        private static void DeactivateTwin(ShipItem item)
        {
            try
            {
                // Checked on each call rather than at patch time, so turning the fix off takes
                // effect without removing the patch.
                if (!FixGuard.IsOn(ModConfig.FixBoatShaking))
                {
                    return;
                }

                ItemRigidbody twin = item.itemRigidbodyC;
                if (twin != null)
                {
                    // Only the twin's GameObject is deactivated; an item with no twin passes
                    // through untouched.
                    twin.gameObject.SetActive(false);
                }
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixBoatShaking, e);
            }
        }
    }
}
