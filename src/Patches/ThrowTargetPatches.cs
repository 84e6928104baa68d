/*
 * Makes the interact pointer let go of what it looks at while the throw modifier is in use with a
 * ShipItem in hand. The target is cleared twice a frame: after the pointer's FixedUpdate, as the
 * last postfix, and before its LateUpdate, as the first prefix, the latter also on the frame the
 * modifier is released. IsAimingThrow decides, and ClearTarget unlooks the target and blanks the
 * pointer's private fields through FieldRefs found when the class is first used. An error stops
 * only this part of the throwing fix.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps the throw button throwing while another object is being looked at.
    /// </summary>
    /// <remarks>
    /// While the throw modifier is held or released with an item in hand, whatever the pointer
    /// looks at is let go, so the throw is not taken by the looked at object.
    /// </remarks>
    [HarmonyPatch(typeof(GoPointer))]
    internal static class ThrowTargetPatches
    {
        /// <summary>
        /// Passed to FixGuard with every check and error, naming which part of the throwing fix is
        /// meant.
        /// </summary>
        private const string Part = "throws while you look at something";

        // The game's private fields, found once the first time they are used.
        private static readonly AccessTools.FieldRef<GoPointer, GoPointerButton> PointedAtButton = Find<GoPointerButton>("pointedAtButton");
        private static readonly AccessTools.FieldRef<GoPointer, GoPointerButton> StickyClickedButton = Find<GoPointerButton>("stickyClickedButton");
        private static readonly AccessTools.FieldRef<GoPointer, float> CurrentLookDistance = Find<float>("currentLookDistance");

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped what the look target check reads.</summary>
        private static bool Prepare()
        {
            // A null FieldRef means Find saw the field missing or of another type; any one
            // disables both patches.
            bool found = AccessTools.Method(typeof(GoPointer), "FixedUpdate") != null
                && AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                && PointedAtButton != null && StickyClickedButton != null && CurrentLookDistance != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer look target - the game may have updated. The throw button may still do nothing while you look at something you can use.");
            }
            return found;
        }

        /// <summary>
        /// Clears the look target after the pointer's physics step while the throw modifier is held.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("FixedUpdate")]
        [HarmonyPriority(Priority.Last)]
        private static void AfterLook(GoPointer __instance)
        {
            try
            {
                // In the physics step only the held modifier counts; the release is caught in
                // LateUpdate.
                if (GameInput.GetKey(InputName.ModifierForThrow) && IsAimingThrow(__instance))
                {
                    ClearTarget(__instance);
                }
            }
            catch (System.Exception error)
            {
                FixGuard.Stop(ModConfig.FixThrowing, Part, error);
            }
        }

        /// <summary>
        /// Clears the look target before the pointer's late update while the throw modifier is
        /// held or has just been released.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("LateUpdate")]
        [HarmonyPriority(Priority.First)]
        private static void BeforeThrow(GoPointer __instance)
        {
            try
            {
                // GetKeyUp also clears on the frame the modifier is let go, so the pointer's own
                // pass that frame finds no target.
                if ((GameInput.GetKey(InputName.ModifierForThrow) || GameInput.GetKeyUp(InputName.ModifierForThrow))
                    && IsAimingThrow(__instance))
                {
                    ClearTarget(__instance);
                }
            }
            catch (System.Exception error)
            {
                FixGuard.Stop(ModConfig.FixThrowing, Part, error);
            }
        }

        private static bool IsAimingThrow(GoPointer pointer)
        {
            GoPointerButton target = PointedAtButton(pointer);
            // Only an interact pointer with a target and a ShipItem in hand can qualify.
            if (pointer.type != GoPointer.PointerType.Interact || target == null)
            {
                return false;
            }
            ShipItem heldItem = pointer.GetHeldItem() as ShipItem;
            if (heldItem == null)
            {
                return false;
            }
            // A hammer over a nailed ShipItem keeps its target.
            if (heldItem is ShipItemHammer && target is ShipItem nailedTarget && nailedTarget.nailed)
            {
                return false;
            }
            // Nothing is cleared while a button stays clicked, a cursor menu is open or cancel is pressed.
            return StickyClickedButton(pointer) == null && !GameState.inCursorMenu &&
                !GameInput.GetKey(InputName.Cancel) && !GameInput.GetKeyUp(InputName.Cancel) &&
                FixGuard.IsOn(ModConfig.FixThrowing, Part);
        }

        private static void ClearTarget(GoPointer pointer)
        {
            GoPointerButton target = PointedAtButton(pointer);
            // A target that reports itself clicked is not unlooked, but the pointer still forgets
            // it below.
            if (!target.IsCliked())
            {
                target.ForceUnlook();
            }
            PointedAtButton(pointer) = null;
            CurrentLookDistance(pointer) = 0f;
        }

        // An absent or retyped field comes back as null.
        private static AccessTools.FieldRef<GoPointer, TField> Find<TField>(string name)
        {
            System.Reflection.FieldInfo field = AccessTools.Field(typeof(GoPointer), name);
            if (field == null || field.FieldType != typeof(TField))
            {
                return null;
            }
            return AccessTools.FieldRefAccess<GoPointer, TField>(field);
        }
    }
}
