/*
 * Tests that starting the plugin from a given settings text loads each value into ModConfig, logs
 * the settings and patch results, carries over or drops old settings, and keeps linked fixes
 * consistent. Each test also checks FixGuard, which switches off a failing fix or one part of it.
 * Every test passes its settings text to the shared fixture's Start and calls Start again with
 * null in a finally block, so that second call happens even when an assertion fails.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using ZenraVo.Configuration;

namespace ZenraVo.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, which matters because ModConfig
    /// values are static and every test changes them.
    /// </summary>
    [Collection("Plugin")]
    public class StartTests
    {
        private readonly PluginFixture plugin;

        public StartTests(PluginFixture plugin)
        {
            this.plugin = plugin;
        }

        [Fact]
        public void StartReadsTheSettingsFileLogsEverySettingAndTheLoadedLine()
        {
            try
            {
                plugin.Start("[All Items]\nFix aiming on moving boats = BodyCorrection\n[Saving and Loading]\nSkip repair dialog = true\n");
                Assert.Equal(AimingFixMode.BodyCorrection, ModConfig.FixAimingOnMovingBoats.Value);
                Assert.True(ModConfig.SkipRepairDialog.Value);
                var log = plugin.Log;
                Assert.Contains("Configuration:", log);
                Assert.Contains("  Fix aiming on moving boats: BodyCorrection", log);
                Assert.Contains("  Skip repair dialog: True", log);
                // The pattern needs a closing bracket, one space, the two-space indent and a name
                // ending in ": ", as in the lines asserted above, so the count fixes how many
                // setting lines Start logs.
                Assert.Equal(39, Regex.Matches(log, @"\]   \S.*: ").Count);
                Assert.DoesNotContain("Could not apply", log);
                Assert.Contains("Patched GoPointer.DoRaycast", log);
                Assert.Contains("Patched SaveLoadManager.LoadGame", log);
                // The loaded line has to be the last log output, after every setting and patch
                // line.
                Assert.EndsWith("ZenraVo v1.2.0 loaded." + Environment.NewLine, log);
                // The saved file must still hold the user's own setting line after Start.
                Assert.Contains("Skip repair dialog = true", File.ReadAllText(plugin.SettingsFile));
            }
            finally
            {
                plugin.Start(null);
            }
        }

        [Theory]
        [InlineData("false", false)]
        [InlineData("maybe", true)]
        public void OldSettingsAreCarriedOverAndDropped(string oldValue, bool expected)
        {
            try
            {
                // Each old section and name is expected to feed a current setting, except the
                // crates and sound lines, which are only checked to disappear from the saved file.
                plugin.Start("[Wall Attachment]\nFix throwing = " + oldValue + "\n[Knives]\nFix boat shaking when cutting = " + oldValue
                    + "\nFix cut piece placement = " + oldValue + "\n[Saving and Loading]\nFix failed saves and loads = " + oldValue
                    + "\n[Crates]\nFix reaching into crates = true\n[Sound]\nFix sound direction = true\n");
                // With "maybe", which is not a boolean, the expected value is true; only an
                // explicit "false" carries over as false.
                Assert.Equal(expected, ModConfig.FixThrowing.Value);
                Assert.Equal(expected, ModConfig.FixBoatShaking.Value);
                Assert.Equal(expected, ModConfig.FixPiecePlacement.Value);
                Assert.Equal(expected, ModConfig.FixFailedLoads.Value);
                // Stays true in both cases: the combined saves-and-loads value goes only to the
                // loads setting.
                Assert.True(ModConfig.FixFailedSaves.Value);
                var saved = File.ReadAllText(plugin.SettingsFile);
                // The carried-over value must not leave a second "Fix throwing" line next to the
                // current one.
                Assert.Single(Regex.Matches(saved, "Fix throwing ="));
                foreach (var old in new[] { "[Knives]", "when cutting", "Fix cut piece placement", "saves and loads", "into crates", "[Sound]", "sound direction" })
                {
                    Assert.DoesNotContain(old, saved);
                }
            }
            finally
            {
                plugin.Start(null);
            }
        }

        [Fact]
        public void ReachingBehindFurnitureNeedsTheCratesFix()
        {
            try
            {
                // The furniture fix depends on the crates fix, so a file that turns on furniture
                // but turns off crates reads furniture as off.
                plugin.Start("[Furniture]\nFix reaching behind furniture = true\n[Crates]\nFix items falling out of crates = false\n");
                Assert.False(ModConfig.FixReachingBehindFurniture.Value);

                // Turning the dependent fix on turns its requirement on as well.
                ModConfig.FixReachingBehindFurniture.Value = true;
                Assert.True(ModConfig.FixItemsFallingOutOfCrates.Value);

                // Turning the requirement off takes the dependent fix down with it.
                ModConfig.FixItemsFallingOutOfCrates.Value = false;
                Assert.False(ModConfig.FixReachingBehindFurniture.Value);

                ModConfig.FixReachingBehindFurniture.Value = false;
                // Turning the requirement back on leaves the dependent fix off.
                ModConfig.FixItemsFallingOutOfCrates.Value = true;
                Assert.False(ModConfig.FixReachingBehindFurniture.Value);
            }
            finally
            {
                plugin.Start(null);
            }
        }

        [Fact]
        public void AFailingFixStopsItselfOnce()
        {
            try
            {
                var fix = ModConfig.FixWarehouseYard;
                var mode = ModConfig.FixAimingOnMovingBoats;
                Assert.True(FixGuard.IsOn(fix) && FixGuard.IsOn(fix, "part") && FixGuard.IsOn(mode, AimingFixMode.RayCorrection));
                Assert.False(FixGuard.IsOn(mode, AimingFixMode.BodyCorrection));

                // Stopping one named part leaves the rest of the fix running.
                FixGuard.Stop(fix, "part", new InvalidOperationException("part broke"));
                Assert.True(FixGuard.IsOn(fix));
                Assert.True(FixGuard.IsOn(fix, "other part"));
                Assert.False(FixGuard.IsOn(fix, "part"));

                // Stopping without a part turns off the whole fix, every part included, while the
                // configured value stays true. Only the first error is logged, and a different fix
                // is not affected.
                FixGuard.Stop(fix, new InvalidOperationException("first"));
                FixGuard.Stop(fix, new InvalidOperationException("second"));
                Assert.True(fix.Value);
                Assert.False(FixGuard.IsOn(fix));
                Assert.False(FixGuard.IsOn(fix, "other part"));
                Assert.True(FixGuard.IsOn(mode, AimingFixMode.RayCorrection));
                var log = plugin.Log;
                Assert.Contains("\"Fix warehouse yard\" ran into an error and is off for part until the game restarts", log);
                Assert.Contains("\"Fix warehouse yard\" ran into an error and is off until the game restarts: System.InvalidOperationException: first", log);
                Assert.DoesNotContain("second", log);
            }
            finally
            {
                plugin.Start(null);
            }
        }
    }
}
