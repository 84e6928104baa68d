/*
 * After each MapChartTextureRenderer.UpdateTexture, renders the renderer's renderCam once more by
 * hand when the map drawing setting is on. Prepare skips the patch unless both the method and
 * renderCam exist.
 */
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(MapChartTextureRenderer), "UpdateTexture")]
    static class MapDrawingRenderPatch
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(MapChartTextureRenderer), "UpdateTexture") != null
                     && AccessTools.Field(typeof(MapChartTextureRenderer), "renderCam") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the map drawing renderer - the game may have updated. " +
                    "Map drawings may stay hidden after loading.");
            }
            return found;
        }

        static void Postfix(MapChartTextureRenderer __instance)
        {
            // Read on every call, so turning the setting off stops the extra render at once.
            if (!ModConfig.FixMapDrawingsDisappearing.Value) return;
            __instance.renderCam.Render();
        }
    }
}
