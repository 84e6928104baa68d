/*
 * Tests the held-item options by building a pointer at the origin with buttons or wall fittings
 * ahead of it, pressing keys through Input, calling the pointer's FixedUpdate and LateUpdate
 * directly, and reading its private look fields by reflection. FixedUpdate picks the look target
 * and applies the throw modifier to it, while LateUpdate carries out pick-ups, throws, drops and
 * wheel turns, so each test calls them in the order its case needs. Make and Spot record every
 * object so Dispose can destroy it, and several cases share one setup through Fitting,
 * BlockedFitting and Aboard.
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
    // Held item fixes: dropping after pickup, throwing, wall fittings, controls hint, scrolling in menus.
    [Collection("Plugin")]
    public class HeldItemsTests : IDisposable
    {
        private readonly List<GameObject> made = new List<GameObject>();

        public void Dispose()
        {
            foreach (GameObject go in made) UnityEngine.Object.Destroy(go);
            // The cursor menu flag is static game state, so it is cleared here and a frame run
            // before the next test.
            GameState.inCursorMenu = false;
            Host.Frame();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PickingUpForgetsWhatWasLookedAt(bool on)
        {
            GoPointer pointer = Pointer();
            // B's 0.2 m box centred at z 1.5 has its front face at z 1.4, the look distance
            // expected when the fix is off.
            GoPointerButton b = Button<GoPointerButton>("B", new Vector3(0, 0, 1.5f));
            // FixedUpdate records B as the look target before the pick-up.
            pointer.FixedUpdate();
            With(ModConfig.FixDroppingAfterPickup, on, () =>
            {
                pointer.PickUpItem(Make<ShipItem>("A"));
                // With the fix on, the LateUpdate after a pick-up clears both the target and the
                // look distance; off, both stay.
                pointer.LateUpdate();
                Assert.Equal(on ? null : b, Field<GoPointerButton>(pointer, "pointedAtButton"));
                Assert.Equal(on ? 0f : 1.4f, Field<float>(pointer, "currentLookDistance"), 3);
                // Cleared once per pick-up: the next look stands.
                pointer.FixedUpdate();
                pointer.LateUpdate();
                Assert.Same(b, Field<GoPointerButton>(pointer, "pointedAtButton"));
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThrowKeyThrowsWhileLookingAtSomething(bool on)
        {
            GoPointer pointer = Pointer();
            GoPointerButton b = Button<ShipItem>("B", new Vector3(0, 0, 1.5f));
            ShipItem a = Make<ShipItem>("A");
            pointer.PickUpItem(a);
            With(ModConfig.FixThrowing, on, () =>
            {
                // Holding the throw modifier during FixedUpdate makes the pointer drop its target
                // with the fix on, and B is never marked as looked at.
                Input.Press(KeyCode.LeftShift);
                pointer.FixedUpdate();
                Assert.Equal(on ? null : b, Field<GoPointerButton>(pointer, "pointedAtButton"));
                Assert.Equal(!on, b.looked);
                Input.Release(KeyCode.LeftShift);
                // Releasing the modifier and running LateUpdate throws the held item with the fix
                // on; off, the pointer still holds it.
                pointer.LateUpdate();
                Assert.Equal(on ? null : pointer, a.held);
            });
        }

        // What keeps the look target while the throw modifier is held.
        [Theory]
        [InlineData("hammer over a nailed item", true)]
        [InlineData("clicked target", false)]
        [InlineData("cursor menu", true)]
        [InlineData("cancel held", true)]
        [InlineData("pointer that is not the hand", true)]
        public void ThrowKeepsTheTargetWhere(string rule, bool kept)
        {
            GoPointer pointer = Pointer();
            ShipItem b = Button<ShipItem>("B", new Vector3(0, 0, 1.5f));
            // Only the hammer case holds a hammer, and B is nailed in every case so that case has
            // a nailed item to aim at.
            pointer.PickUpItem(rule.StartsWith("hammer") ? Make<ShipItemHammer>("hammer") : Make<ShipItem>("A"));
            b.nailed = true;
            // Each other rule switches on just its own condition: a clicked target, an open cursor
            // menu, Escape held, or a pointer type other than the hand.
            b.clicked = rule == "clicked target";
            GameState.inCursorMenu = rule == "cursor menu";
            if (rule == "cancel held") Input.Press(KeyCode.Escape);
            if (rule.StartsWith("pointer")) pointer.type = GoPointer.PointerType.Other;
            With(ModConfig.FixThrowing, true, () =>
            {
                Input.Press(KeyCode.LeftShift);
                pointer.FixedUpdate();
                // Only the clicked-target case loses B; every other rule keeps it.
                Assert.Equal(kept ? b : null, Field<GoPointerButton>(pointer, "pointedAtButton"));
                // A clicked target is forgotten but not unlooked.
                Assert.True(b.looked);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThrownFittingIsNotHung(bool on)
        {
            With(ModConfig.FixThrowing, on, () =>
            {
                GoPointer pointer = Pointer();
                ShipItem thrown = Fitting(pointer);
                // A tap of the throw modifier throws the fitting; with the fix on, it stays
                // unattached instead of hanging on the wall.
                Input.Press(KeyCode.LeftShift);
                Input.Release(KeyCode.LeftShift);
                pointer.LateUpdate();
                Assert.Null(thrown.held);
                Assert.Equal(!on, thrown.itemRigidbodyC.attached);
                // A plain drop hangs it either way.
                Host.Frame();
                ShipItem dropped = Fitting(pointer);
                // The mouse button drops a second fitting the plain way.
                Input.Press(KeyCode.Mouse0);
                Input.Release(KeyCode.Mouse0);
                pointer.LateUpdate();
                Assert.Null(dropped.held);
                Assert.True(dropped.itemRigidbodyC.attached);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BlockedFittingGoesOnTheWall(bool on)
        {
            With(ModConfig.FixBlockedAttachment, on, () =>
            {
                GoPointer pointer = Pointer();
                // The fitting's default 1 m box at x 5 and the shelf's at x 5.5 overlap by half a
                // metre, so the collision checker finds it blocked.
                ShipItem fitting = BlockedFitting(pointer);
                fitting.colChecker.Update();
                pointer.LateUpdate();
                // With the fix on, after the checker's Update and the pointer's LateUpdate the red
                // outline is cleared and obstructed dropping is allowed, so DropItem attaches the
                // fitting to the wall.
                Assert.Equal(!on, fitting.enableRedOutline);
                Assert.Equal(on, fitting.colChecker.allowObstructedDropping);
                pointer.DropItem();
                Assert.Equal(on, fitting.itemRigidbodyC.attached);
            });
        }

        // Fittings that stay blocked with the fix on.
        [Theory]
        [InlineData("red outline forced off")]
        [InlineData("in an inventory")]
        [InlineData("not in range of a wall")]
        [InlineData("moved out of range of a wall")]
        public void BlockedAttachmentLeavesAlone(string rule)
        {
            GoPointer pointer = Pointer();
            ShipItem fitting = BlockedFitting(pointer);
            // Each case breaks one condition: a forced-off outline, a stored item in slot 2, or no
            // wall in range; the other cases use slot -1.
            fitting.forceDisableRedOutline = rule == "red outline forced off";
            fitting.inventorySlot = rule == "in an inventory" ? 2 : -1;
            fitting.inRangeOfWall = rule != "not in range of a wall";
            With(ModConfig.FixBlockedAttachment, true, () =>
            {
                if (rule == "moved out of range of a wall")
                {
                    // Allowed by a wall, then back against the shelf away from the wall.
                    pointer.LateUpdate();
                    // The first LateUpdate allowed the drop near the wall; losing the wall range
                    // has to take that back on the next pass.
                    fitting.inRangeOfWall = false;
                    fitting.transform.position = new Vector3(5, 0, 0);
                }
                fitting.colChecker.Update();
                pointer.LateUpdate();
                Assert.True(fitting.enableRedOutline);
                Assert.False(fitting.colChecker.allowObstructedDropping);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FittingLandsWhereItIsAimedOnAMovingBoat(bool on)
        {
            With(ModConfig.FixPreviewMismatch, on, () =>
            {
                (GoPointer pointer, ShipItem fitting, GameObject preview) = Aboard();
                pointer.LateUpdate();
                // The aim is applied only inside a fixed step, as the next test shows.
                Time.inFixedTimeStep = true;
                fitting.itemRigidbodyC.MoveRigidbodyToWalkCol();
                // With the fix on, the body's spot is the fitting's offset from the boat, (1,1,0),
                // turned back by the boat's 30 degrees to (0.866,1,0.5) and added to the walk
                // collider at (100,0,0). The preview is the attach point's offset from the walk
                // collider, (0.5,1,0), turned by 30 degrees to (0.433,1,-0.25) and added to the
                // boat at (10,0,0). With the fix off, both sit at the attach point.
                Near(on ? new Vector3(100.866f, 1f, 0.5f) : new Vector3(100.5f, 1f, 0f), fitting.itemRigidbodyC.transform.position);
                Near(on ? new Vector3(10.433f, 1f, -0.25f) : new Vector3(100.5f, 1f, 0f), preview.transform.position);
            });
        }

        [Fact]
        public void AimIsAppliedOnlyInAFixedStep()
        {
            With(ModConfig.FixPreviewMismatch, true, () =>
            {
                (GoPointer pointer, ShipItem fitting, GameObject _) = Aboard();
                pointer.LateUpdate();
                fitting.itemRigidbodyC.MoveRigidbodyToWalkCol();
                // Outside a fixed step the body stays at the attach point, as with the fix off.
                Near(new Vector3(100.5f, 1f, 0f), fitting.itemRigidbodyC.transform.position);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ControlsHintDoesNotLinger(bool on)
        {
            LookUI ui = Make<LookUI>("look ui");
            ui.controlsText = Make<TextMesh>("controls");
            With(ModConfig.FixLeftoverControlsHint, on, () =>
            {
                ui.ShowLookText(Make<ShipItem>("cup"));
                Assert.Equal("hint of cup", ui.controlsText.text);
                ui.ShowLookText(Make<GoPointerButton>("ladder"));
                // Looking at a plain button with no hint of its own clears the cup's hint with the
                // fix on; with it off, the hint lingers.
                Assert.Equal(on ? "" : "hint of cup", ui.controlsText.text);
            });
        }

        [Theory]
        [InlineData(true, true, 0f)]
        [InlineData(false, true, 10f)]
        [InlineData(true, false, 10f)]
        public void WheelTurnsTheHeldItemOutsideMenus(bool on, bool menu, float turn)
        {
            GoPointer pointer = Pointer();
            ShipItem item = Make<ShipItem>("A");
            pointer.PickUpItem(item);
            GameState.inCursorMenu = menu;
            With(ModConfig.FixHeldItemTurningInMenus, on, () =>
            {
                // A scroll of 1 turns the held item by 10; only the fix, while a cursor menu is
                // open, stops it.
                GameInput.scrollAxis = 1f;
                pointer.LateUpdate();
                Assert.Equal(turn, item.heldRotationOffset);
            });
        }

        private GoPointer Pointer()
        {
            return Make<GoPointer>("pointer");
        }

        private T Make<T>(string name) where T : Component
        {
            return Spot(name).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Make and Spot both create a recorded GameObject, so Dispose removes everything a test
        /// built.
        /// </summary>
        private Transform Spot(string name)
        {
            GameObject go = new GameObject(name);
            made.Add(go);
            return go.transform;
        }

        // A button with a 0.2 m box, ahead of the pointer at the origin.
        private T Button<T>(string name, Vector3 position) where T : GoPointerButton
        {
            T button = Make<T>(name);
            button.transform.position = position;
            button.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            return button;
        }

        // A held, bought wall fitting in range of a wall.
        private ShipItem Fitting(GoPointer pointer)
        {
            // The rigidbody lives on its own object and points back to the fitting through its
            // item field.
            ShipItem fitting = Make<ShipItem>("fitting");
            fitting.wallAttachment = true;
            fitting.sold = true;
            fitting.inRangeOfWall = true;
            fitting.itemRigidbodyC = Make<ItemRigidbody>("fitting body");
            fitting.itemRigidbodyC.item = fitting;
            pointer.PickUpItem(fitting);
            return fitting;
        }

        // A fitting whose box overlaps a shelf's.
        private ShipItem BlockedFitting(GoPointer pointer)
        {
            ShipItem fitting = Fitting(pointer);
            fitting.transform.position = new Vector3(5, 0, 0);
            fitting.gameObject.AddComponent<BoxCollider>();
            Make<BoxCollider>("shelf").transform.position = new Vector3(5.5f, 0, 0);
            // The checker and the fitting are linked both ways before use.
            fitting.colChecker = fitting.gameObject.AddComponent<PickupableItemCollisionChecker>();
            fitting.colChecker.item = fitting;
            return fitting;
        }

        // Boat at (10,0,0) turned 30 degrees, its walk collider at (100,0,0), a fitting at (11,1,0)
        // aboard, aimed at the attach point (100.5,1,0).
        private (GoPointer, ShipItem, GameObject) Aboard()
        {
            GoPointer pointer = Pointer();
            ShipItem fitting = Fitting(pointer);
            Transform boat = Spot("boat");
            boat.SetPositionAndRotation(new Vector3(10, 0, 0), Quaternion.Euler(0, 30, 0));
            Transform walk = Spot("walk collider");
            walk.position = new Vector3(100, 0, 0);
            fitting.transform.position = new Vector3(11, 1, 0);
            // The boat and the walk collider are separate transforms, so the two expected
            // positions show which space each one was computed in.
            fitting.currentActualBoat = boat;
            fitting.currentWalkCol = walk;
            fitting.attachPos = new Vector3(100.5f, 1, 0);
            fitting.itemRigidbodyC.onBoat = true;
            pointer.targeter = Make<GoPointerTargeter>("targeter");
            // The targeter's preview object is what FittingLandsWhereItIsAimedOnAMovingBoat reads
            // back as the aim preview.
            pointer.targeter.targeter = Spot("preview").gameObject;
            return (pointer, fitting, pointer.targeter.targeter);
        }

        private static T Field<T>(object instance, string name)
        {
            // Traverse reads private fields of the game classes by name.
            return Traverse.Create(instance).Field<T>(name).Value;
        }

        private static void With(ConfigEntry<bool> option, bool value, Action act)
        {
            // Cleanup runs in finally, so a failing assertion still leaves the fixed-step flag,
            // scroll axis and pressed keys reset for the next test.
            try { PluginFixture.With(option, value, act); }
            finally
            {
                Time.inFixedTimeStep = false;
                GameInput.scrollAxis = 0f;
                foreach (KeyCode key in new[] { KeyCode.LeftShift, KeyCode.Mouse0, KeyCode.Escape }) Input.Release(key);
                Host.Frame();
            }
        }
    }
}
