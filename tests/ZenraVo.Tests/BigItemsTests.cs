/*
 * Exercises the big-item fixes against the game classes. Each test turns one ModConfig entry on or
 * off with With, builds hands, barrels and items through Make, and advances time with Frame or
 * Step. Frame moves the clock by 0.05 s and then runs the hand's LateUpdate, and Step also runs
 * the bottle's ExtraLateUpdate. Every object built is recorded in made and destroyed by Dispose,
 * so each test starts from an empty scene apart from the shared plugin. CarriedItemsVanishing
 * restarts the plugin from config text and restores it in a finally block.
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
    // Big items: barrels after drinking and from the cart, carried items vanishing, rotation centre.
    // The hand sits at (0, 1.7, 0): its big hold is (0, 1.2, 1.5) in the world, its small hold (0.3, 1.4, 0.6).
    [Collection("Plugin")]
    public class BigItemsTests : IDisposable
    {
        /// <summary>
        /// Reads the hand's private bigItemLocalPos, the big hold relative to the hand: BigHold (0,
        /// 1.2, 1.5) minus the hand at (0, 1.7, 0) gives the (0, -0.5, 1.5) checked after drinking.
        /// </summary>
        private static readonly AccessTools.FieldRef<GoPointer, Vector3> BigItemLocalPos =
            AccessTools.FieldRefAccess<GoPointer, Vector3>("bigItemLocalPos");
        private static readonly Vector3 BigHold = new Vector3(0f, 1.2f, 1.5f);
        private readonly PluginFixture plugin;
        /// <summary>
        /// Every GameObject built through Make, kept so Dispose can destroy them after each test.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();

        public BigItemsTests(PluginFixture plugin)
        {
            this.plugin = plugin;
            // The texts turn to the main camera; without one, the rotation fix stops itself for the run.
            if (Camera.main == null)
            {
                // Placed 1 behind the hand and tagged so Camera.main finds it; it goes into made
                // like everything else, so Dispose removes it and the next test's constructor
                // makes a new one.
                Make<Camera>("camera", new Vector3(0f, 1.7f, -1f)).tag = "MainCamera";
            }
        }

        public void Dispose()
        {
            made.ForEach(UnityEngine.Object.Destroy);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BarrelsAfterDrinking(bool on)
        {
            // Each case runs once with FixBarrelsAfterDrinking on and once off.
            With(ModConfig.FixBarrelsAfterDrinking, on, () =>
            {
                var hand = MakeHand();
                var barrel = Make<ShipItemBottle>("barrel", Vector3.zero);
                barrel.big = true;
                barrel.heldRotationOffset = 30f;
                hand.PickUpItem(barrel);
                Step(hand, barrel);
                // Three alt-holds, each followed by a frame, start the drink; the while loop below
                // then steps frames until IsDrinking turns false.
                for (int i = 0; i < 3; i++)
                {
                    barrel.OnAltHeld();
                    Step(hand, barrel);
                }
                while (barrel.IsDrinking())
                {
                    Step(hand, barrel);
                }

                // With the fix the barrel is big again after the drink; without it, it stays small
                // and the next frame puts it at the small hold (0.3, 1.4, 0.6).
                Assert.Equal(on, barrel.big);
                Step(hand, barrel);
                if (!on)
                {
                    Near(new Vector3(0.3f, 1.4f, 0.6f), barrel.transform.position);
                    return;
                }
                Assert.Equal(30f, barrel.heldRotationOffset);
                Near(new Vector3(0f, -0.5f, 1.5f), BigItemLocalPos(hand));
                // One frame after the drink the barrel has eased 0.37 of the way from the small
                // hold toward the big one: x 0.3 - 0.37 × 0.3 ≈ 0.189, y 1.4 - 0.37 × 0.2 ≈ 1.326,
                // z 0.6 + 0.37 × 0.9 ≈ 0.933.
                Near(new Vector3(0.189f, 1.326f, 0.933f), barrel.transform.position);
                // Six more frames bring it to the big hold, turned by its kept 30-degree offset
                // about the x axis to within 0.01 degrees.
                for (int i = 0; i < 6; i++)
                {
                    Step(hand, barrel);
                }
                Near(BigHold, barrel.transform.position);
                Assert.True(Quaternion.Angle(Quaternion.AngleAxis(30f, Vector3.right), barrel.transform.rotation) < 0.01f);
            });
        }

        [Fact]
        public void ADrinkInOneHandIsNotUndoneInAnother()
        {
            // The drink starts in the first hand and ends in the second, under the default config;
            // the barrel is still small when it ends, so a drink begun in one hand is not undone
            // in another.
            var first = MakeHand();
            var barrel = Make<ShipItemBottle>("barrel", Vector3.zero);
            barrel.big = true;
            first.PickUpItem(barrel);
            barrel.OnAltHeld();
            first.DropItem();
            var second = MakeHand();
            second.PickUpItem(barrel);
            while (barrel.IsDrinking())
            {
                Step(second, barrel);
            }
            Assert.False(barrel.big);
        }

        /// <summary>
        /// Rows: an unheld big barrel stays big only with the fix on; a small barrel is not made
        /// big; a held big barrel is made small even with the fix, since in a hand the alt-hold
        /// starts a drink, as in BarrelsAfterDrinking.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, true)]
        [InlineData(false, true, false, false)]
        [InlineData(true, false, false, false)]
        [InlineData(true, true, true, false)]
        public void BarrelsFromTheCart(bool on, bool big, bool held, bool bigAfter)
        {
            With(ModConfig.FixBarrelsFromTheCart, on, () =>
            {
                var barrel = Make<ShipItemBottle>("barrel", Vector3.zero);
                barrel.big = big;
                if (held)
                {
                    MakeHand().PickUpItem(barrel);
                }
                barrel.OnAltHeld();
                Assert.Equal(bigAfter, barrel.big);
            });
        }

        [Fact]
        public void CarriedItemsVanishing()
        {
            try
            {
                // The default config has the fix on; the restart reads the section text and turns
                // it off, which the assertion confirms before the check is repeated.
                CheckPush(true);
                plugin.Start("[Big Items]\nFix carried items vanishing = false\n");
                Assert.False(ModConfig.FixCarriedItemsVanishing.Value);
                CheckPush(false);
            }
            finally
            {
                // Start(null) brings back the default config for the other tests in the
                // collection, even when an assertion has failed.
                plugin.Start(null);
            }
        }

        // An obstacle sphere of the given radius under the checker's sphere (radius 0.5); NaN and
        // infinite radii give NaN and infinite answers from the penetration test.
        private void CheckPush(bool on)
        {
            // Far out at x 1000, so no other test object touches it; the sphere added next is the
            // checker's own.
            var checker = Make<PickupableItemCollisionChecker>("checker", new Vector3(1000f, 0f, 0f));
            checker.gameObject.AddComponent<SphereCollider>();
            Vector3 push = Vector3.zero;
            void Touch(float radius)
            {
                // Set 0.75 below the checker: with radius 0.5 the two spheres overlap by 0.5 + 0.5
                // - 0.75 = 0.25, the upward push and decol distance checked last.
                var obstacle = Make<SphereCollider>("obstacle", new Vector3(1000f, -0.75f, 0f));
                obstacle.radius = radius;
                checker.OnTriggerEnter(obstacle);
                push = checker.GetDecollision();
                checker.UpdateDecolDistance();
                checker.OnTriggerExit(obstacle);
            }

            // With the fix a NaN answer becomes a zero push and an infinite one a zero distance;
            // without it both pass through unchanged.
            Touch(float.NaN);
            Assert.Equal(on, push == Vector3.zero);
            Assert.Equal(!on, float.IsNaN(push.y));
            Touch(float.PositiveInfinity);
            Assert.Equal(on ? 0f : float.PositiveInfinity, checker.decolDistance);
            Touch(0.5f);
            Near(new Vector3(0f, 0.25f, 0f), push);
            Assert.Equal(0.25f, checker.decolDistance, 4);
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, true)]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        public void RotationCenter(bool on, bool meshOnChild, bool drawn)
        {
            With(ModConfig.FixRotationCenter, on, () =>
            {
                var hand = MakeHand();
                var item = MakeBigItem(Vector3.zero, meshOnChild, drawn);
                hand.PickUpItem(item);
                // First frame: the item sits at the big hold, its mesh middle 0.5 above at (0,
                // 1.7, 1.5).
                Frame(hand);
                Near(BigHold, item.transform.position);

                // A 180-degree turn. Centred, the item turns about its mesh middle, which stays at
                // (0, 1.7, 1.5) while the pivot swings to (0, 2.2, 1.5); otherwise the pivot stays
                // at the hold and the middle swings down to (0, 0.7, 1.5).
                item.heldRotationOffset = 180f;
                Frame(hand);
                // Centring needs both the fix and a drawn renderer; a mesh on a child counts the
                // same as one on the item.
                bool centred = on && drawn;
                Vector3 pivot = centred ? new Vector3(0f, 2.2f, 1.5f) : BigHold;
                Near(pivot, item.transform.position);
                Near(centred ? new Vector3(0f, 1.7f, 1.5f) : new Vector3(0f, 0.7f, 1.5f), item.transform.TransformPoint(new Vector3(0f, 0.5f, 0f)));
                // The look text follows the mesh middle when centred, and the pivot otherwise.
                Near(centred ? new Vector3(0f, 1.7f, 1.5f) : BigHold, hand.lookUI.transform.position);
                // A further frame leaves the pivot where it is, so the shift is not added again
                // each frame.
                Frame(hand);
                Near(pivot, item.transform.position);
            });
        }

        [Theory]
        [InlineData(true, true, 0.5f)]
        [InlineData(false, true, 0f)]
        [InlineData(true, false, 0f)]
        public void RotationCenterLookText(bool on, bool big, float height)
        {
            // The look text of a big item at (5, 0, 5) rises 0.5 to its mesh middle only with the
            // fix; off, or for an item that is not big, it stays at the pivot height 0.
            With(ModConfig.FixRotationCenter, on, () =>
            {
                var item = MakeBigItem(new Vector3(5f, 0f, 5f), false, true);
                item.big = big;
                var lookUI = Make<LookUI>("look ui", Vector3.zero);
                lookUI.ShowLookText(item);
                Near(new Vector3(5f, height, 5f), lookUI.transform.position);
            });
        }

        /// <summary>
        /// Builds a named object at a position, records it for Dispose and returns the component
        /// added to it.
        /// </summary>
        private T Make<T>(string name, Vector3 position) where T : Component
        {
            var go = new GameObject(name);
            made.Add(go);
            go.transform.position = position;
            return go.AddComponent<T>();
        }

        private GoPointer MakeHand()
        {
            var hand = Make<GoPointer>("hand", new Vector3(0f, 1.7f, 0f));
            // Each hand gets its own LookUI, which RotationCenter reads for the look-text
            // position.
            hand.lookUI = Make<LookUI>("look ui", Vector3.zero);
            return hand;
        }

        private static void Frame(GoPointer hand)
        {
            // Moves the clock 0.05 s, then runs the hand's LateUpdate by name, which places
            // whatever it holds.
            Host.Frame(0.05f);
            Run(hand, "LateUpdate");
        }

        // One frame of a held bottle: the hand places it, then the bottle runs its late update.
        private static void Step(GoPointer hand, ShipItemBottle bottle)
        {
            Frame(hand);
            bottle.ExtraLateUpdate();
        }

        // A big item whose drawn mesh, on the item itself or on a child, has its middle 0.5 above the pivot.
        private PickupableItem MakeBigItem(Vector3 position, bool meshOnChild, bool drawn)
        {
            var item = Make<PickupableItem>("big item", position);
            item.big = true;
            GameObject meshHolder = item.gameObject;
            if (meshOnChild)
            {
                meshHolder = new GameObject("mesh");
                meshHolder.transform.SetParent(item.transform, false);
            }
            // Bounds centred 0.5 above the pivot with size one: the middle that the rotation fix
            // turns about.
            meshHolder.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one) };
            // A disabled renderer makes the item count as not drawn, so no centring takes place.
            meshHolder.AddComponent<MeshRenderer>().enabled = drawn;
            return item;
        }
    }
}
