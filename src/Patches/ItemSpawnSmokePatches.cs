/*
 * Right after food, soup, kettles and pipes wake, sets their smoke particles to match their state,
 * so they give off no puff when they appear. Delegates and field accessors for the private
 * particle members are built once in static fields, and Prepare requires all of them. Each Awake
 * postfix skips an item that has no particle system, or when ModConfig.FixSmokeOnItemSpawn is off.
 * Otherwise it calls the item's own particle update. The kettle is the exception: its boil
 * emission is set straight from its heat.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class ItemSpawnSmokePatches
    {
        /// <summary>
        /// Each of these is null when the method is missing or has a different signature, which
        /// Prepare checks before any postfix can call it.
        /// </summary>
        private static readonly Action<CookableFood> UpdateFoodSmoke =
            InstanceAction<CookableFood>("UpdateParticles");
        private static readonly Action<CookableFoodSoup> UpdateSoupSmoke =
            InstanceAction<CookableFoodSoup>("UpdateSoupParticles");
        private static readonly Action<ShipItemPipe> UpdatePipeSmoke =
            InstanceAction<ShipItemPipe>("UpdateParticles");
        /// <summary>
        /// A by-reference getter for the pipe's private smoke system. It is used only to test that
        /// system for null before the pipe's particles are updated.
        /// </summary>
        private static readonly AccessTools.FieldRef<ShipItemPipe, ParticleSystem> PipeSmoke =
            InstanceField<ShipItemPipe, ParticleSystem>("smokeParticles");

        private static bool Prepare()
        {
            bool supported = UpdateFoodSmoke != null
                && UpdateSoupSmoke != null
                && UpdatePipeSmoke != null
                && PipeSmoke != null
                && AccessTools.DeclaredMethod(typeof(CookableFood), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(CookableFoodSoup), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(CookableFoodKettle), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(ShipItem), "Awake") != null
                && HasField(typeof(CookableFood), "particles", typeof(ParticleSystem))
                && HasField(typeof(CookableFood), "currentHeat", typeof(float))
                && HasField(typeof(CookableFoodKettle), "boilParticles", typeof(ParticleSystem));
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the smoke members of food and pipes - the game may have updated. "
                    + "Food, pipes, pots and kettles may still give off a puff of smoke when they appear.");
            }
            return supported;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CookableFood), "Awake")]
        private static void AfterFoodAwake(CookableFood __instance, ParticleSystem ___particles)
        {
            try
            {
                if (___particles == null || !FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
                {
                    return;
                }
                // The postfix runs after Awake has finished, so the particle update sees the
                // item's state as Awake left it.
                UpdateFoodSmoke(__instance);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixSmokeOnItemSpawn, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CookableFoodSoup), "Awake")]
        private static void AfterSoupAwake(CookableFoodSoup __instance, ParticleSystem ___particles)
        {
            try
            {
                if (___particles == null || !FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
                {
                    return;
                }
                UpdateSoupSmoke(__instance);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixSmokeOnItemSpawn, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CookableFoodKettle), "Awake")]
        private static void AfterKettleAwake(ParticleSystem ___boilParticles, float ___currentHeat)
        {
            try
            {
                if (___boilParticles == null || !FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
                {
                    return;
                }
                var emission = ___boilParticles.emission;
                // Emission is on only at a heat of 1 or more. A kettle waking with currentHeat 0.4
                // starts with its boil particles off; one at 1.0 starts with them on.
                // ParticleSystem.emission returns a module struct whose setters act on the system
                // itself, so setting it through the local copy takes effect.
                emission.enabled = ___currentHeat >= 1f;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixSmokeOnItemSpawn, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), "Awake")]
        private static void AfterItemAwake(ShipItem __instance)
        {
            try
            {
                // ShipItem.Awake runs for every ship item, so the type test limits the work to
                // pipes. A pipe whose smokeParticles is null is left alone.
                if (!(__instance is ShipItemPipe pipe) || PipeSmoke(pipe) == null || !FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
                {
                    return;
                }
                UpdatePipeSmoke(pipe);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixSmokeOnItemSpawn, e);
            }
        }

        /// <summary>
        /// Returns null unless T itself declares a parameterless void method with this name. A
        /// changed signature then disables the class through Prepare instead of failing when the
        /// delegate is called.
        /// </summary>
        private static Action<T> InstanceAction<T>(string name)
        {
            var method = AccessTools.DeclaredMethod(typeof(T), name, Type.EmptyTypes);
            return method != null && method.ReturnType == typeof(void)
                ? AccessTools.MethodDelegate<Action<T>>(method)
                : null;
        }

        /// <summary>
        /// Asks FieldRefAccess for the accessor only after HasField has confirmed the field's name
        /// and exact type, and returns null otherwise.
        /// </summary>
        private static AccessTools.FieldRef<T, TField> InstanceField<T, TField>(string name)
        {
            return HasField(typeof(T), name, typeof(TField))
                ? AccessTools.FieldRefAccess<T, TField>(name)
                : null;
        }

        private static bool HasField(Type owner, string name, Type type)
        {
            var field = AccessTools.Field(owner, name);
            // The type must match exactly, so a field typed as a base class or subclass of type
            // counts as missing.
            return field != null && field.FieldType == type;
        }
    }
}
