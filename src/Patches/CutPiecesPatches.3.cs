using System;
using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches the knife's cut and the registration of saveable items, so cut pieces
    // don't appear at one end of the item.
    [HarmonyPatch]
    static class CutPiecesPatches
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(ShipItemKnife), "OnAltActivate") != null
                     && AccessTools.Method(typeof(SaveablePrefab), "RegisterToSave") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the knife cut - the game may have updated. " +
                    "Cut pieces may still appear at one end of the item.");
            }
            return found;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        [HarmonyPriority(Priority.First)]
        static void BeforeCut(ShipItemKnife __instance)
        {
            CutPieces.BeforeCut(__instance);
        }

        // A finalizer runs whether the cut finishes or throws, so AfterCut always
        // runs. The exception passes through unchanged.
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        static Exception AfterCut(Exception __exception)
        {
            CutPieces.AfterCut();
            return __exception;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "RegisterToSave")]
        static void AfterRegisterToSave(SaveablePrefab __instance)
        {
            CutPieces.OnRegistered(__instance);
        }
    }
}
