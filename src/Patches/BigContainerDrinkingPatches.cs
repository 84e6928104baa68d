/*
 * Hooks the barrel fix into the game. Each drinking step of a bottle gets a prefix that captures
 * state and a postfix that receives it through Harmony's __state. The bottle's ExtraLateUpdate
 * postfix passes on whether drinking is still going on, and a late postfix on GoPointer.LateUpdate
 * eases the returning item. Both patch classes are skipped when BigContainerDrinking.IsSupported
 * is false. Every hook hands any exception, together with the barrels setting, to FixGuard.Stop
 * instead of letting it reach the game's method.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using System;

namespace ZenraVo.Patches {
	// Patches the barrel fix around a drink.
	internal static class BigContainerDrinkingPatches {
		/// <summary>
		/// Only the bottle Prepare logs this, so the holder patches, which test the same flag, add
		/// no second warning.
		/// </summary>
		private const string UnsupportedWarning = "Could not find the GoPointer fields for held big items - the game may have updated. Barrels will stay small items after drinking until dropped.";

		// Patches the drinking logic on bottles.
		[HarmonyPatch(typeof(ShipItemBottle))]
		private static class BottlePatches {
			// Only patches the bottles if the fix can offer its move back.
			private static bool Prepare() {
				if (!BigContainerDrinking.IsSupported) {
					Plugin.Log.LogWarning(UnsupportedWarning);
				}

				return BigContainerDrinking.IsSupported;
			}

			// Captures the state before the drinking step.
			[HarmonyPrefix]
			[HarmonyPatch("OnAltHeld")]
			private static void BeforeDrinkingStep(ShipItemBottle __instance, out BigContainerDrinking __state) {
				// Assigned before the try so the out parameter is set even when capturing throws.
				// In that case the postfix receives null.
				__state = null;
				try {
					__state = BigContainerDrinking.CaptureBeforeDrinkingStep(__instance);
				} catch (Exception exception) {
					FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, exception);
				}
			}

			// Catches the container being turned into a small item mid-drink.
			[HarmonyPostfix]
			[HarmonyPatch("OnAltHeld")]
			private static void AfterDrinkingStep(ShipItemBottle __instance, BigContainerDrinking __state) {
				try {
					// __state is whatever the prefix of this same OnAltHeld call produced, or null
					// when capturing failed.
					BigContainerDrinking.TrackIfTurnedSmall(__instance, __state);
				} catch (Exception exception) {
					FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, exception);
				}
			}

			// Moves a container back once drinking has ended.
			[HarmonyPostfix]
			[HarmonyPatch("ExtraLateUpdate")]
			private static void AfterLateUpdate(ShipItemBottle __instance) {
				try {
					// Called on every extra late update with the bottle's current IsDrinking
					// result. When to move the container back is decided from that flag inside
					// BigContainerDrinking.
					BigContainerDrinking.RestoreWhenDrinkingEnds(__instance, __instance.IsDrinking());
				} catch (Exception exception) {
					FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, exception);
				}
			}
		}

		// Patches the item holders, so the box is back when they hold the item.
		[HarmonyPatch(typeof(GoPointer), "LateUpdate")]
		private static class HolderPatches {
			// Only patches the holders if the fix can offer its move back.
			private static bool Prepare() {
				// Returns the same flag as the bottle Prepare, so the holders are patched exactly
				// when the bottles are.
				return BigContainerDrinking.IsSupported;
			}

			// Runs after the holder has put the item in place, and after most other patches.
			[HarmonyPostfix]
			[HarmonyPriority(Priority.Low)]
			private static void AfterHolderLateUpdate(GoPointer __instance) {
				try {
					// As a postfix, this runs after the holder's own LateUpdate has placed the
					// item for the frame. The holder therefore can't overwrite what this changes
					// until the next frame.
					BigContainerDrinking.EaseReturningItem(__instance);
				} catch (Exception exception) {
					FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, exception);
				}
			}
		}
	}
}
