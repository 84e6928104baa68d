/*
 * Stops items puffing smoke when they appear by bringing each item's particles into line with its
 * state right after Awake. Food and soup run their own particle-update methods through delegates
 * bound once, when the class is first used. The kettle's boil emission is switched on only when
 * its heat is at least 1. Pipes are caught through ShipItem.Awake and run their own update. Each
 * hook first checks that the particle system exists and the setting is on, and sends exceptions to
 * FixGuard.Stop.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Food, pots, kettles and pipes set their smoke to their state as they appear, so they
    /// do not give off a puff of smoke when they spawn.
    /// </summary>
    [HarmonyPatch]
    internal static class ItemSpawnSmokePatches
    {
        /// <summary>
        /// Each delegate is null when its method is missing or no longer fits, and Prepare then
        /// skips every patch here.
        /// </summary>
        private static readonly Action<CookableFood> UpdateFoodSmoke
            = InstanceAction<CookableFood>("UpdateParticles");
        private static readonly Action<CookableFoodSoup> UpdateSoupSmoke
            = InstanceAction<CookableFoodSoup>("UpdateSoupParticles");
        private static readonly Action<ShipItemPipe> UpdatePipeSmoke
            = InstanceAction<ShipItemPipe>("UpdateParticles");
        private static readonly AccessTools.FieldRef<ShipItemPipe, ParticleSystem> PipeSmoke
            = InstanceField<ShipItemPipe, ParticleSystem>("smokeParticles");

        private static bool Prepare()
        {
            // DeclaredMethod finds only an Awake written on that type itself, not one it inherits.
            var supported = UpdateFoodSmoke != null && UpdateSoupSmoke != null
                && UpdatePipeSmoke != null && PipeSmoke != null
                && AccessTools.DeclaredMethod(typeof(CookableFood), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(CookableFoodSoup), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(CookableFoodKettle), "Awake") != null
                && AccessTools.DeclaredMethod(typeof(ShipItem), "Awake") != null
                && HasField(typeof(CookableFood), "particles", typeof(ParticleSystem))
                && HasField(typeof(CookableFood), "currentHeat", typeof(float))
                && HasField(typeof(CookableFoodKettle), "boilParticles", typeof(ParticleSystem));
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the smoke members of food and pipes - the game may have updated. Food, pipes, pots and kettles may still give off a puff of smoke when they appear.");
            return supported;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CookableFood), "Awake")]
        private static void AfterFoodAwake(CookableFood __instance, ParticleSystem ___particles)
        {
            try
            {
                if (___particles != null && FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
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
                if (___particles != null && FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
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
                    return;
                // In Unity, emission is a struct handle onto the live particle system, so setting
                // enabled on this copy changes the kettle itself.
                var emission = ___boilParticles.emission;
                // Example: a kettle that wakes at heat 0.5 gets its emission switched off; at heat
                // 1 or more it stays on.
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
                // Every ShipItem passes through this Awake. Anything that is not a pipe with a
                // smoke system leaves here.
                if (!(__instance is ShipItemPipe pipe) || PipeSmoke(pipe) == null
                    || !FixGuard.IsOn(ModConfig.FixSmokeOnItemSpawn))
                    return;
                UpdatePipeSmoke(pipe);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixSmokeOnItemSpawn, e);
            }
        }

        /// <summary>
        /// Binds a parameterless instance method declared on T; null if the declaration no
        /// longer fits.
        /// </summary>
        private static Action<T> InstanceAction<T>(string name)
        {
            // Type.EmptyTypes limits the lookup to the parameterless overload, which is the only
            // kind an Action<T> can call.
            var method = AccessTools.DeclaredMethod(typeof(T), name, Type.EmptyTypes);
            // The void check is needed because MethodDelegate must match Action<T>, which returns
            // nothing. The delegate is open, taking the instance as its argument.
            return method != null && method.ReturnType == typeof(void)
                ? AccessTools.MethodDelegate<Action<T>>(method)
                : null;
        }

        /// <summary>
        /// Reads a field once its declaration is verified; null if it is missing.
        /// </summary>
        private static AccessTools.FieldRef<T, TField> InstanceField<T, TField>(string name)
        {
            // The type is verified first, so FieldRefAccess is only asked for a field of the
            // expected type.
            return HasField(typeof(T), name, typeof(TField))
                ? AccessTools.FieldRefAccess<T, TField>(name)
                : null;
        }

        private static bool HasField(Type owner, string name, Type type)
        {
            var field = AccessTools.Field(owner, name);
            return field != null && field.FieldType == type;
        }
    }
}
