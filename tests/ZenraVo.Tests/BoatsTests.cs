/*
 * Exercises the mooring-line and bilge-pump fixes. The constructor builds a boat at the origin
 * carrying one line at local (1, 0.5, 0), a free cleat with a SpringJoint at CleatAt, and a fresh
 * SaveLoadManager holding the line's SaveableObject. TieSaveAndLoad moors the line, lets it out by
 * 2 and saves. It then rebuilds the whole scene with Build and loads the save into it, so the
 * loaded line has to find its cleat again. Tests run the line's Update or a frame with one fix on
 * or off and check the parent, the spring and the log.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;
using static ZenraVo.Tests.PluginFixture;

namespace ZenraVo.Tests
{
    [Collection("Plugin")]
    public class BoatsTests : IDisposable
    {
        private static readonly Vector3 CleatAt = new Vector3(3f, 0.5f, 0f);
        /// <summary>
        /// Length of a line just tied: the distance from the boat at the origin to the cleat, √(3²
        /// + 0.5²) = √9.25 ≈ 3.041. Letting it out by 2 gives the 5.041 that the length tests
        /// expect.
        /// </summary>
        private static readonly float Tied = Mathf.Sqrt(9.25f);

        private readonly PluginFixture plugin;
        private readonly List<GameObject> made = new List<GameObject>();
        private Rigidbody boat;
        private PickupableBoatMooringRope line;
        private GPButtonDockMooring cleat;
        private SpringJoint spring;

        public BoatsTests(PluginFixture plugin)
        {
            this.plugin = plugin;
            Build(CleatAt);
        }

        public void Dispose()
        {
            made.ForEach(UnityEngine.Object.Destroy);
            // The pump test changes the time step, so it is put back to 1/60 for the next test.
            Time.deltaTime = 1f / 60f;
        }

        // A boat at the origin with one line aboard, a free cleat, and the manager holding the line.
        private void Build(Vector3 cleatAt)
        {
            // Clears any earlier scene first, so the second Build inside TieSaveAndLoad leaves
            // only the fresh objects.
            made.ForEach(UnityEngine.Object.Destroy);
            var boatObject = Make("Boat");
            boat = boatObject.AddComponent<Rigidbody>();
            var lineObject = Make("Line");
            lineObject.transform.parent = boatObject.transform;
            lineObject.transform.localPosition = new Vector3(1f, 0.5f, 0f);
            line = lineObject.AddComponent<PickupableBoatMooringRope>();
            lineObject.AddComponent<RopeEffect>();
            boatObject.AddComponent<BoatMooringRopes>().ropes = new[] { line, null };
            var cleatObject = Make("Cleat");
            cleatObject.transform.position = cleatAt;
            spring = cleatObject.AddComponent<SpringJoint>();
            cleat = cleatObject.AddComponent<GPButtonDockMooring>();
            // Each build replaces the static SaveLoadManager.instance, so saving and loading go
            // through this scene's manager.
            SaveLoadManager.instance = Make("Manager").AddComponent<SaveLoadManager>();
            SaveLoadManager.instance.AddObject(lineObject.AddComponent<SaveableObject>());
        }

        private GameObject Make(string name)
        {
            var made = new GameObject(name);
            this.made.Add(made);
            return made;
        }

        // Ties the line, lets it out by 2, saves, and loads the save into a fresh scene whose cleat
        // lies cleatShift further out.
        private void TieSaveAndLoad(float cleatShift = 0f, Func<string, string> editModData = null)
        {
            line.MoorTo(cleat);
            line.ChangeRopeLength(2f);
            SaveLoadManager.instance.SaveGame();
            Host.Frame();
            SaveContainer save = SaveLoadManager.instance.savedGame;
            if (editModData != null)
            {
                // The entry under which the mod keeps line lengths in the save's modData;
                // editModData may rewrite it, and a null result drops all mod data.
                string key = "com.melterio.fixes.mooringLineLengths";
                string text = editModData(save.modData[key]);
                if (text == null) save.modData = null; else save.modData[key] = text;
            }
            // The rebuilt cleat lies cleatShift further along x; the old save is handed to the new
            // manager before LoadGame.
            Build(CleatAt + new Vector3(cleatShift, 0f, 0f));
            SaveLoadManager.instance.savedGame = save;
            SaveLoadManager.instance.LoadGame();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PausingWhileHoldingThePumpLeavesTheHandleWhole(bool on)
        {
            var pump = Make("Pump").AddComponent<BilgePump>();
            pump.stickyClicked = true;
            With(ModConfig.FixBilgePumpHandle, on, () =>
            {
                // A zero time step: with the fix the handle angle comes out 0, without it
                // infinite. With a step of 0.5 it comes out 2 either way, so normal frames are
                // unaffected.
                Time.deltaTime = 0f;
                Run(pump, "Update");
                Assert.Equal(on ? 0f : float.PositiveInfinity, pump.handleAngle);
                pump.handleAngle = 0f;
                Time.deltaTime = 0.5f;
                Run(pump, "Update");
                Assert.Equal(2f, pump.handleAngle);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALoadedMooredBoatIsTiedAgain(bool on)
        {
            // Only the save and load run under the setting. With the fix the loaded line is moored
            // again and reparented to the cleat, its spring holds the boat, and the count is
            // logged.
            With(ModConfig.FixMooredBoatsComingLoose, on, () => TieSaveAndLoad());
            Assert.Equal(on, line.IsMoored());
            if (on)
            {
                Assert.Equal(cleat.transform, line.transform.parent);
                Assert.Equal(boat, spring.connectedBody);
                Assert.Contains("Tied 1 of 1 loaded mooring lines", plugin.Log);
            }
        }

        [Fact]
        public void ALoadedLineWithNoFreeCleatUnderItGoesBackAboard()
        {
            // The cleat is rebuilt 0.6 further out, and the loaded line finds no cleat. Under the
            // default config the line goes back to its place aboard at local (1, 0.5, 0), and the
            // miss is logged.
            TieSaveAndLoad(0.6f);
            Assert.False(line.IsMoored());
            Assert.Equal(boat.transform, line.transform.parent);
            Assert.Equal(new Vector3(1f, 0.5f, 0f), line.transform.localPosition);
            Assert.Contains("Found no free cleat under the loaded mooring line Line of Boat", plugin.Log);
            Assert.Contains("Tied 0 of 1", plugin.Log);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheRopeEndIsPutBackOnTheCleatWhenTheBoatIsAwake(bool on)
        {
            TieSaveAndLoad();
            var timer = AccessTools.FieldRefAccess<RopeEffect, float>("distanceCheckTimer");
            // The rope effect's timer is set to 1 and the line end drawn 0.3 off the cleat. With
            // the fix one Update puts the end back on the cleat at (3, 0.5, 0) and resets the
            // timer to 0; without it both stay.
            timer(line.GetComponent<RopeEffect>()) = 1f;
            line.transform.position = new Vector3(3.3f, 0.5f, 0f);
            With(ModConfig.FixMooredBoatsComingLoose, on, () => Run(line, "Update"));
            Assert.Equal(on ? CleatAt : new Vector3(3.3f, 0.5f, 0f), line.transform.position);
            Assert.Equal(on ? 0f : 1f, timer(line.GetComponent<RopeEffect>()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ABoatSwitchedOffAndOnHoldsItsSpringsAgainAFrameLater(bool on)
        {
            line.MoorTo(cleat);
            Host.Frame();
            Vector3 anchor = spring.connectedAnchor;
            With(ModConfig.FixMooredBoatsComingLoose, on, () =>
            {
                // Switching the boat off and on and moving it 0.5 leaves the spring not holding
                // its body at once. With the fix it holds again after one frame; either way the
                // connected anchor is the one from before.
                boat.gameObject.SetActive(false);
                boat.transform.position += new Vector3(0.5f, 0f, 0f);
                boat.gameObject.SetActive(true);
                Assert.False(spring.holdsConnectedBody);
                Host.Frame();
            });
            Assert.Equal(on, spring.holdsConnectedBody);
            Assert.Equal(anchor, spring.connectedAnchor);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALoadedLineKeepsItsLength(bool on)
        {
            TieSaveAndLoad();
            With(ModConfig.FixMooringLineLength, on, () => Run(line, "Update"));
            // With the fix the loaded spring keeps the let-out length 3.041 + 2 = 5.041; without
            // it, it falls back to the measured 3.041.
            Assert.Equal(on ? Tied + 2f : Tied, spring.maxDistance, 3);
        }

        // A saved length above 50 counts as none, so the measured distance is taken; a malformed
        // line is skipped; with no mod data the game's own saved length is the length.
        [Theory]
        [InlineData("0=60", 3.041)]
        [InlineData("x=1\n0\n0=4.5", 4.5)]
        [InlineData(null, 5.041)]
        public void SavedLengthsAreReadByTheRules(string modData, double expected)
        {
            // 60 is over 50, so the measured 3.041 is taken. In the second row the first two lines
            // are malformed and 4.5 is read. Null mod data leaves the game's 5.041.
            TieSaveAndLoad(editModData: _ => modData);
            Run(line, "Update");
            Assert.Equal(expected, spring.maxDistance, 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALineKeepsItsLengthWhenTheBoatWakesCloser(bool on)
        {
            line.MoorTo(cleat);
            line.ChangeRopeLength(2f);
            // The first Update runs with the boat kinematic at the origin; the boat is then moved
            // 1 closer to (1, 0, 0) and woken. Without the fix the length shrinks to the new
            // distance √(2² + 0.5²) = √4.25 ≈ 2.062; with it, it stays 5.041.
            boat.isKinematic = true;
            Run(line, "Update");
            boat.transform.position = new Vector3(1f, 0f, 0f);
            boat.isKinematic = false;
            With(ModConfig.FixMooringLineLength, on, () => Run(line, "Update"));
            Assert.Equal(on ? Tied + 2f : Mathf.Sqrt(4.25f), spring.maxDistance, 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SlackIsTakenInToTheKeptLength(bool on)
        {
            line.MoorTo(cleat);
            line.ChangeRopeLength(2f);
            // A slack spring of 8 is taken back to the kept 5.041 by the fix; without it the 8
            // stands.
            spring.maxDistance = 8f;
            With(ModConfig.FixMooringLineLength, on, () => Run(line, "Update"));
            Assert.Equal(on ? Tied + 2f : 8f, spring.maxDistance, 3);
        }
    }
}
