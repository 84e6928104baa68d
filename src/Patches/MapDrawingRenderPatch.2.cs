/*
 * Adds a Harmony postfix to MapChartTextureRenderer.UpdateTexture that renders the renderer's
 * renderCam one more time after each texture update, controlled by the FixMapDrawingsDisappearing
 * setting through FixGuard.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes map drawings disappearing after loading a save. After the renderer updates its texture,
    /// the map's camera is rendered once more so the drawings are shown again.
    /// </summary>
    [HarmonyPatch(typeof(MapChartTextureRenderer), "UpdateTexture")]
    internal static class MapDrawingRenderPatch
    {
        /// <summary>
        /// Harmony calls Prepare before patching and skips the patch when it returns false, so both
        /// UpdateTexture and the renderCam field must exist or only a warning is logged.
        /// </summary>
        static bool Prepare()
        {
            var find = AccessTools.Method(typeof(MapChartTextureRenderer), "UpdateTexture") != null &&
                       AccessTools.Field(typeof(MapChartTextureRenderer), "renderCam") != null;
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the map drawing renderer - the game may have updated. Map drawings may stay hidden after loading.");
            }
            return find;
        }

        static void Postfix(MapChartTextureRenderer __instance)
        {
            try
            {
                if (!FixGuard.IsOn(ModConfig.FixMapDrawingsDisappearing)) return;
                __instance.renderCam.Render();
            }
            catch (Exception error)
            {
                // Any exception turns this setting off for the session; the patch stays in place
                // but returns early on every later call.
                FixGuard.Stop(ModConfig.FixMapDrawingsDisappearing, error);
            }
        }
    }
}
