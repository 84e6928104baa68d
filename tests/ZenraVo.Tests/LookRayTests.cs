// Look ray and reach: reaching through walls, placement jitter, aiming on moving boats, reaching behind
// furniture and charting kit placement, each run through the game's own methods with the plug-in started.
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;

namespace ZenraVo.Tests
{
    /// <summary>
    /// Joins the Plugin collection, so every test here shares the one PluginFixture and runs with
    /// the plug-in already started and its patches applied.
    /// </summary>
    [Collection("Plugin")]
    public class LookRayTests : IDisposable
    {
        /// <summary>
        /// Every object that Make creates goes into this list, and Dispose destroys them all after
        /// the test.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();
        /// <summary>
        /// These fields capture each option at construction. xUnit builds a new instance for every
        /// test, so Dispose can put back whatever a test changed.
        /// </summary>
        private readonly bool walls = ModConfig.FixReachingThroughWalls.Value;
        private readonly bool jitter = ModConfig.FixPlacementJitter.Value;
        private readonly AimingFixMode aiming = ModConfig.FixAimingOnMovingBoats.Value;
        private readonly bool crates = ModConfig.FixItemsFallingOutOfCrates.Value;
        private readonly bool reach = ModConfig.FixReachingBehindFurniture.Value;
        private readonly bool kit = ModConfig.FixChartingKitPlacement.Value;

        /// <summary>
        /// These reach the pointer's private pointedAtButton and clickedButton fields, which the
        /// asserts read after the game's own methods have run.
        /// </summary>
        private static readonly AccessTools.FieldRef<GoPointer, GoPointerButton> PointedAt =
            AccessTools.FieldRefAccess<GoPointer, GoPointerButton>("pointedAtButton");
        private static readonly AccessTools.FieldRef<GoPointer, GoPointerButton> Clicked =
            AccessTools.FieldRefAccess<GoPointer, GoPointerButton>("clickedButton");

        /// <summary>
        /// Undoes what any test may have changed: the six options, the boat and sleep, bed,
        /// cursor-menu and boat-camera flags, and the held main button. It then passes a host frame
        /// before destroying the made objects.
        /// </summary>
        public void Dispose()
        {
            ModConfig.FixReachingThroughWalls.Value = walls;
            ModConfig.FixPlacementJitter.Value = jitter;
            ModConfig.FixAimingOnMovingBoats.Value = aiming;
            ModConfig.FixItemsFallingOutOfCrates.Value = crates;
            ModConfig.FixReachingBehindFurniture.Value = reach;
            ModConfig.FixChartingKitPlacement.Value = kit;
            GameState.currentBoat = null;
            GameState.sleeping = GameState.inBed = GameState.inCursorMenu = BoatCamera.on = false;
            Input.Release(KeyCode.Mouse0);
            Host.Frame();
            foreach (var go in made)
            {
                UnityEngine.Object.Destroy(go);
            }
        }

        /// <summary>
        /// The parent is set before the position, and with worldPositionStays false, so the given
        /// position is always in world space. A radius of 0 adds no collider, which is how the
        /// pointer, boats and walk roots are made.
        /// </summary>
        private GameObject Make(string name, Vector3 position, float radius, Transform parent = null)
        {
            var go = new GameObject(name);
            made.Add(go);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.position = position;
            if (radius > 0f)
            {
                go.AddComponent<SphereCollider>().radius = radius;
            }
            return go;
        }

        private T Item<T>(string name, float z, float radius, Transform parent = null) where T : Component
        {
            // Every item sits on the z axis, straight along the pointer's look direction.
            return Make(name, new Vector3(0f, 0f, z), radius, parent).AddComponent<T>();
        }

        // A hand pointer at the origin, looking along +z.
        private GoPointer Pointer()
        {
            // The radius is 0, so the pointer has no collider of its own.
            return Make("pointer", Vector3.zero, 0f).AddComponent<GoPointer>();
        }

        // A boat hull at the origin and its walk collider copy at x 1000, with a wall at walk-local z.
        private Transform BoatWithWall(float wallZ, float wallRadius, out Transform walk)
        {
            // Make places the wall at world x 1000 under the walk root, which is also at x 1000,
            // so wallZ becomes its local z. With 0.8 and 0.2 the wall spans walk z 0.6 to 1.0,
            // which lies between the pointer at 0 and a cup at 1.5.
            var boat = Make("boat", Vector3.zero, 0f).transform;
            walk = Make("walk", new Vector3(1000f, 0f, 0f), 0f).transform;
            Make("wall", new Vector3(1000f, 0f, wallZ), wallRadius, walk).layer = LayerMask.NameToLayer("WalkCols");
            return boat;
        }

        // Another mod's postfix that points at a cup after the game's look.
        private static ShipItem otherModTarget;

        /// <summary>
        /// Harmony fills the triple-underscore parameters with the pointer's private fields. The
        /// postfix forces the cup as the target at 1.4 and marks it looked, standing in for another
        /// mod that acts after the look.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void OtherModPostfix(GoPointer __instance, ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            ___pointedAtButton = otherModTarget;
            ___currentLookDistance = 1.4f;
            otherModTarget.Look(__instance);
        }

        /// <summary>
        /// The cup is at z 1.5 on the hull, and only its walk copy at x 1000 has the wall in front
        /// of it. With the fix on, nothing may be pointed at and the cup must stay unlooked, even
        /// when the other mod's postfix sets it as the target.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(false, true)]
        public void ReachingThroughWalls(bool on, bool otherMod)
        {
            ModConfig.FixReachingThroughWalls.Value = on;
            var boat = BoatWithWall(0.8f, 0.2f, out var walk);
            var cup = Item<ShipItem>("cup", 1.5f, 0.1f, boat);
            cup.currentActualBoat = boat;
            cup.currentWalkCol = walk;
            var pointer = Pointer();
            // The patch uses its own Harmony id, so UnpatchAll removes only this postfix and not
            // the plug-in's patches. Because it runs in finally, a failed assert cannot leave the
            // postfix active for later tests.
            var harmony = new Harmony("zenravo.tests.othermod");
            try
            {
                if (otherMod)
                {
                    otherModTarget = cup;
                    harmony.Patch(AccessTools.Method(typeof(GoPointer), nameof(GoPointer.DoRaycast)),
                        postfix: new HarmonyMethod(typeof(LookRayTests), nameof(OtherModPostfix)));
                }
                pointer.DoRaycast();
            }
            finally
            {
                harmony.UnpatchAll(harmony.Id);
            }

            Assert.Equal(on ? null : cup, PointedAt(pointer));
            Assert.Equal(!on, cup.looked);
        }

        /// <summary>
        /// The held item at z 0.5 is the first thing on the ray, and the cup at z 1.2 lies behind
        /// it. With the fix on, the ray is expected to pass the held item and reach the cup; with
        /// it off, the held item itself is the target.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlacementJitter(bool on)
        {
            ModConfig.FixPlacementJitter.Value = on;
            var pointer = Pointer();
            var held = Item<ShipItem>("held", 0.5f, 0.1f);
            var cup = Item<ShipItem>("cup", 1.2f, 0.1f);
            // The pointer's heldItem and the item's held back-reference are both set, so the
            // pointer and the item agree on what is held.
            AccessTools.FieldRefAccess<GoPointer, PickupableItem>("heldItem")(pointer) = held;
            held.held = pointer;

            pointer.DoRaycast();

            Assert.Equal(on ? cup : held, PointedAt(pointer));
        }

        // A boat moving at 10 m/s along x whose body is a step ahead (x 0.2) of its drawn hull, and a cup on it
        // drawn at z 1.2, straight ahead of the pointer.
        private ShipItem CupOnMovingBoat(Vector3 velocity)
        {
            // The body is moved to x 0.2 only after the cup is parented at x 0, so the drawn cup
            // stays at x 0 while its body is 0.2 ahead. That is 10 m/s over a 0.02 s step.
            var boat = Make("boat", Vector3.zero, 0f);
            var body = boat.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.velocity = velocity;
            var cup = Item<ShipItem>("cup", 1.2f, 0.1f, boat.transform);
            cup.currentActualBoat = boat.transform;
            body.position = new Vector3(0.2f, 0f, 0f);
            GameState.currentBoat = boat.transform;
            return cup;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AimingOnMovingBoatsByRay(bool on)
        {
            // With the fix off, nothing is expected: the cup's sphere of radius 0.1 travels with
            // the body at x 0.2, so its near edge at x 0.1 is beside the ray at x 0. With ray
            // correction on, the cup is the target.
            ModConfig.FixAimingOnMovingBoats.Value = on ? AimingFixMode.RayCorrection : AimingFixMode.Off;
            var cup = CupOnMovingBoat(new Vector3(10f, 0f, 0f));
            var pointer = Pointer();

            pointer.DoRaycast();

            Assert.Equal(on ? cup : null, PointedAt(pointer));
            if (on)
            {
                // The hit point's x must be 0 to three decimals, meaning the hit is reported on
                // the drawn cup and not on the body.
                Assert.Equal(0f, AccessTools.FieldRefAccess<GoPointer, RaycastHit>("hit")(pointer).point.x, 3);
            }
        }

        // No search radius while the player is not on a boat, sleeps, lies in bed or uses the boat camera.
        [Theory]
        [InlineData("noBoat")]
        [InlineData("sleeping")]
        [InlineData("inBed")]
        [InlineData("boatCamera")]
        public void RayCorrectionOnlyWhileAimingOnABoat(string state)
        {
            // Each case turns on exactly one blocking condition, and every case expects the same
            // miss as having the fix off.
            ModConfig.FixAimingOnMovingBoats.Value = AimingFixMode.RayCorrection;
            CupOnMovingBoat(new Vector3(10f, 0f, 0f));
            // For the no-boat case, this clears the boat that CupOnMovingBoat has just set.
            GameState.currentBoat = state == "noBoat" ? null : GameState.currentBoat;
            GameState.sleeping = state == "sleeping";
            GameState.inBed = state == "inBed";
            BoatCamera.on = state == "boatCamera";
            var pointer = Pointer();

            pointer.DoRaycast();

            Assert.Null(PointedAt(pointer));
        }

        // Runs the item body's fixed step for a pot in a stove on the player's boat moving at 1 m/s, whose own
        // body lags a step (x 0.02) behind its drawing; true when body and drawing are together again after it.
        private bool PotSynced(Action<ShipItem, ItemRigidbody> change = null)
        {
            // The boat's body moves at 1 m/s, so the pot's body at x -0.02 is one 0.02 s step
            // behind the drawn pot at x 0.
            var boat = Make("boat", Vector3.zero, 0f);
            boat.AddComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
            GameState.currentBoat = boat.transform;
            var pot = Item<ShipItem>("pot", 1f, 0.1f, boat.transform);
            pot.currentActualBoat = boat.transform;
            var potBody = pot.gameObject.AddComponent<Rigidbody>();
            potBody.isKinematic = true;
            potBody.position = new Vector3(-0.02f, 0f, 1f);
            // The ItemRigidbody sits on its own object and is tied to the pot only through its
            // private item field, with onBoat set so it counts as aboard.
            var body = Make("pot body", Vector3.zero, 0f).AddComponent<ItemRigidbody>();
            AccessTools.FieldRefAccess<ItemRigidbody, ShipItem>("item")(body) = pot;
            AccessTools.FieldRefAccess<ItemRigidbody, bool>("onBoat")(body) = true;
            body.inStove = true;
            // The hook lets a caller break one condition after the pot is set up and before the
            // fixed step runs.
            change?.Invoke(pot, body);

            PluginFixture.Run(body, "FixedUpdate");

            // Whatever the mode, the drawn pot must stay at (0, 0, 1). Only the body may move.
            Assert.Equal(new Vector3(0f, 0f, 1f), pot.transform.position);
            // The comparison is exact: the body counts as synced only if its x became exactly 0.
            return potBody.position.x == 0f;
        }

        // Modes: 0 Ray correction, 1 Body correction, 2 Off.
        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        [InlineData(2, false)]
        public void AimingOnMovingBoatsByBody(int mode, bool synced)
        {
            // The int from InlineData is cast straight to the enum, so the order of the modes in
            // the comment above has to match the enum.
            ModConfig.FixAimingOnMovingBoats.Value = (AimingFixMode)mode;

            Assert.Equal(synced, PotSynced());
        }

        // Not out of the stove, held, in a crate (layer 26) or on another boat than the player's.
        [Theory]
        [InlineData("outOfStove")]
        [InlineData("held")]
        [InlineData("inCrate")]
        [InlineData("otherBoat")]
        public void BodyCorrectionOnlyForLoosePotsOnThePlayersBoat(string state)
        {
            ModConfig.FixAimingOnMovingBoats.Value = AimingFixMode.BodyCorrection;

            // Each case breaks one condition through PotSynced's hook. In every case the body must
            // keep its lag even though body correction is on.
            Assert.False(PotSynced((pot, body) =>
            {
                body.inStove = state != "outOfStove";
                pot.held = state == "held" ? Pointer() : null;
                pot.gameObject.layer = state == "inCrate" ? 26 : 0;
                // The other boat is at the same origin but is a different transform from
                // GameState.currentBoat, so only the boat's identity differs.
                pot.currentActualBoat = state == "otherBoat" ? Make("other boat", Vector3.zero, 0f).transform : pot.currentActualBoat;
            }));
        }

        // A nailed desk at z 0.6 in front of a cup at z 1.2; the look, then a press of the main button.
        private GoPointerButton ClickPastDesk(out ShipItem desk, out ShipItem cup, Action<ShipItem> change = null)
        {
            // The desk's sphere spans z 0.4 to 0.8, so it is hit before the cup, whose sphere
            // spans z 1.1 to 1.3.
            desk = Item<ShipItem>("desk", 0.6f, 0.2f);
            desk.nailed = true;
            cup = Item<ShipItem>("cup", 1.2f, 0.1f);
            change?.Invoke(cup);
            var pointer = Pointer();
            pointer.DoRaycast();
            // This checks that the look picks the desk before the press, so any change to the
            // target has to come from LateUpdate.
            Assert.Equal(desk, PointedAt(pointer));
            Input.Press(KeyCode.Mouse0);
            PluginFixture.Run(pointer, "LateUpdate");
            return Clicked(pointer);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReachingBehindFurniture(bool on)
        {
            // With the fix on, the press clicks the cup behind the desk, and only the cup is
            // looked. With it off, the desk is both clicked and looked.
            ModConfig.FixReachingBehindFurniture.Value = on;

            var clicked = ClickPastDesk(out var desk, out var cup);

            Assert.Equal(on ? cup : desk, clicked);
            Assert.Equal(on, cup.looked);
            Assert.Equal(!on, desk.looked);
        }

        // A part of a nailed bed without a button of its own: the cup under it becomes the button.
        [Fact]
        public void ReachingUnderFurniturePart()
        {
            // The bed has a ShipItem but no collider. Only its child part has a sphere, at z 0.6,
            // and that part has no ShipItem.
            var bed = Make("bed", Vector3.zero, 0f).AddComponent<ShipItem>();
            bed.nailed = true;
            Make("bed part", new Vector3(0f, 0f, 0.6f), 0.2f, bed.transform);
            var cup = Item<ShipItem>("cup", 1.2f, 0.1f);
            var pointer = Pointer();

            pointer.DoRaycast();

            Assert.Equal(cup, PointedAt(pointer));
            // The expected 1.1 is the cup's centre at 1.2 less its radius of 0.1, which is the
            // near surface of the cup that the ray reaches.
            Assert.Equal(1.1f, AccessTools.FieldRefAccess<GoPointer, float>("currentLookDistance")(pointer), 3);
        }

        [Theory]
        [InlineData("big")]
        [InlineData("nailed")]
        [InlineData("held")]
        [InlineData("wall")]
        [InlineData("cursorMenu")]
        [InlineData("cratesOff")]
        public void NoReachBehindFurniture(string state)
        {
            // The reach fix stays on throughout. Each case adds one condition that must stop the
            // click from passing the desk.
            ModConfig.FixReachingBehindFurniture.Value = true;
            GameState.inCursorMenu = state == "cursorMenu";
            // The cratesOff case expects no reach when FixItemsFallingOutOfCrates is off, so
            // reaching here depends on that option too.
            ModConfig.FixItemsFallingOutOfCrates.Value = state != "cratesOff";

            var clicked = ClickPastDesk(out var desk, out var cup, item =>
            {
                item.big = state == "big";
                item.nailed = state == "nailed";
                item.held = state == "held" ? Pointer() : null;
                if (state == "wall")
                {
                    // The wall spans walk z 0.95 to 1.05, which lies between the back of the desk
                    // at 0.8 and the near edge of the cup at 1.1.
                    item.currentActualBoat = BoatWithWall(1f, 0.05f, out var walk);
                    item.currentWalkCol = walk;
                }
            });

            // The game's LateUpdate clicks nothing while a cursor menu is open.
            Assert.Equal(state == "cursorMenu" ? null : desk, clicked);
            // In every case the cup is never looked.
            Assert.False(cup.looked);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChartingKitPlacement(bool on)
        {
            // The table's sphere spans z 0.5 to 1.5 and it accepts placed items, so the kit's
            // answer is expected to follow the option directly.
            ModConfig.FixChartingKitPlacement.Value = on;
            var table = Item<ShipItem>("table", 1f, 0.5f);
            table.allowPlacingItems = true;

            Assert.Equal(on, Item<ShipItemInkSet>("kit", 0f, 0.1f).AllowOnItemClick(table));
        }

        // No button, a big kit or a table that takes no items: the answer stays false.
        [Theory]
        [InlineData("noButton")]
        [InlineData("bigKit")]
        [InlineData("noPlacing")]
        public void ChartingKitStaysOffOtherPlaces(string state)
        {
            // Neither option is set here. Each case removes one requirement on its own: a button,
            // a kit that is not big, or a table that takes items.
            var table = Item<ShipItem>("table", 1f, 0.5f);
            table.allowPlacingItems = state != "noPlacing";
            var inkSet = Item<ShipItemInkSet>("kit", 0f, 0.1f);
            inkSet.big = state == "bigKit";

            Assert.False(inkSet.AllowOnItemClick(state == "noButton" ? null : table));
        }
    }
}
