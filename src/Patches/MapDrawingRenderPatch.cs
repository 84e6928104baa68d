/*
 * After each MapChartTextureRenderer.UpdateTexture, renders the renderer's renderCam once more
 * when ModConfig.FixMapDrawingsDisappearing is on, so map drawings show after loading. Any error
 * goes to FixGuard.Stop.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(MapChartTextureRenderer), nameof(MapChartTextureRenderer.UpdateTexture))]
    internal static class MapDrawingRenderPatch
    {
        private static bool Prepare()
        {
            bool supported = AccessTools.Method(typeof(MapChartTextureRenderer),
                nameof(MapChartTextureRenderer.UpdateTexture)) != null
                && AccessTools.Field(typeof(MapChartTextureRenderer), "renderCam") != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the map drawing renderer - the game may have updated. "
                    + "Map drawings may stay hidden after loading.");
            }
            return supported;
        }

        private static void Postfix(MapChartTextureRenderer __instance)
        {
            try
            {
                if (FixGuard.IsOn(ModConfig.FixMapDrawingsDisappearing))
                {
                    // Camera.Render draws the camera's view at once, within this call, rather than
                    // waiting for the camera's usual turn.
                    __instance.renderCam.Render();
                }
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixMapDrawingsDisappearing, e);
            }
        }
    }
}
