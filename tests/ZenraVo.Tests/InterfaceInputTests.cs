/*
 * Tests the interface and input options: the click that focuses the window, clicks released after
 * looking away or inside a cursor menu, clicks in menus while an item is held, items leaving an
 * island, map texture rendering and particles on items as they spawn. Each test drives game
 * components by hand, calling LateUpdate, Update and the methods under test directly, with time
 * advanced by Host.Frame and the mouse pressed through Input. Private fields are set and read
 * through Set and Get, and Restart takes an option out of FixGuard's stopped set after a test that
 * makes that fix fail.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;

namespace ZenraVo.Tests
{
    // Focus click, click release, dropping in menus, inventory items, map drawings, spawn smoke.
    [Collection("Plugin")]
    public class InterfaceInputTests
    {
        private static T Make<T>() where T : Component
        {
            // Names each new object after its component type.
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        private static void Set(object target, string field, object value)
        {
            // Traverse sets and reads private fields by name, so both helpers work on any object.
            Traverse.Create(target).Field(field).SetValue(value);
        }

        private static object Get(object target, string field)
        {
            return Traverse.Create(target).Field(field).GetValue();
        }

        // Runs the body with the option set, then restores the option and lets go of the mouse,
        // a second later, so that no swallowed click or focus window reaches the next test.
        private static void With(ConfigEntry<bool> option, bool on, Action body)
        {
            var old = option.Value;
            try
            {
                option.Value = on;
                // One second of frames runs before the body, so presses in it are timed apart from
                // anything the previous test did.
                Host.Frame(1f);
                body();
            }
            finally
            {
                option.Value = old;
                GameState.inCursorMenu = false;
                BoatCamera.on = false;
                Input.Release(KeyCode.Mouse0);
                Host.Frame(1f);
                GameInput.GetKey(InputName.A);
                Host.Frame(1f);
            }
        }

        private static void Restart(ConfigEntryBase option)
        {
            // Stopped holds the options FixGuard has switched off after a failure; removing one
            // puts that fix back in use for later tests, and removing one that is absent does
            // nothing.
            var stopped = (HashSet<ConfigEntryBase>)AccessTools.Field(typeof(FixGuard), "Stopped").GetValue(null);
            stopped.Remove(option);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void FocusClickDoesNotActInGame(bool on)
        {
            With(ModConfig.FixFocusClick, on, () =>
            {
                var pointer = Make<GoPointer>();
                var menu = Make<MouseButtonPointer>();
                menu.pointer = pointer;
                menu.hovered = Make<GoPointerButton>();
                var map = Make<MapTableCamera>();

                // The mouse is already down as the window gains focus, so the whole press, hold
                // and release make up the focusing click.
                Input.Press(KeyCode.Mouse0);
                Host.Focus(true);
                var down = GameInput.GetKeyDown(InputName.A);
                menu.LateUpdate();
                map.Update();
                Host.Frame(0.02f);
                var held = GameInput.GetKey(InputName.A);
                Input.Release(KeyCode.Mouse0);
                var up = GameInput.GetKeyUp(InputName.A);

                // With the fix on, every read of A misses the click, and so do both consumers, the
                // hovered menu button and the map table drag; with it off, all of them see it.
                Assert.Equal(!on, down);
                Assert.Equal(!on, held);
                Assert.Equal(!on, up);
                Assert.Equal(!on, menu.hovered.clicked);
                Assert.Equal(!on, map.dragging);
            });
        }

        // Presses soon after focus count as the focusing click; later ones and keys do not.
        [Theory, InlineData(0.02f, true), InlineData(0.2f, false)]
        public void FocusWindowSwallowsOnlyEarlyMousePresses(float delay, bool swallowed)
        {
            With(ModConfig.FixFocusClick, true, () =>
            {
                Host.Focus(true);
                // A press 0.02 s after focus falls inside the window and is swallowed; a press 0.2
                // s after is not.
                Host.Frame(delay);
                Input.Press(KeyCode.Mouse0);
                // The UsePickup key pressed at the same moment always reads as pressed, since only
                // mouse presses are swallowed.
                Input.Press(GameInput.GetKeyCode(InputName.UsePickup, false, false));
                Assert.Equal(!swallowed, GameInput.GetKeyDown(InputName.A));
                Assert.True(GameInput.GetKeyDown(InputName.UsePickup));
                Input.Release(GameInput.GetKeyCode(InputName.UsePickup, false, false));
                // Swallowing a click does not count as a failure, so the fix stays on.
                Assert.True(FixGuard.IsOn(ModConfig.FixFocusClick));
            });
        }

        /// <summary>
        /// Starts a click on button: picks up item if one is given, runs a LateUpdate and a frame,
        /// aims the pointer at button by reflection and presses the mouse, then runs a LateUpdate
        /// and a frame so the click is held on button.
        /// </summary>
        private static GoPointer Clicking(GoPointerButton button, PickupableItem item)
        {
            var pointer = Make<GoPointer>();
            if (item != null) pointer.PickUpItem(item);
            pointer.LateUpdate();
            Host.Frame();
            Set(pointer, "pointedAtButton", button);
            Input.Press(KeyCode.Mouse0);
            pointer.LateUpdate();
            Host.Frame();
            return pointer;
        }

        // Climbing a ladder: the view leaves the ladder before the click ends.
        [Theory, InlineData(true), InlineData(false)]
        public void ReleasingAClickAfterLookingAwayKeepsTheItem(bool on)
        {
            With(ModConfig.FixDroppingWhileInteracting, on, () =>
            {
                var item = Make<ShipItem>();
                var pointer = Clicking(Make<GoPointerButton>(), item);
                // Looking away before the release, as on a ladder; with the fix on, the item is
                // still held afterwards, and with it off it is dropped.
                Set(pointer, "pointedAtButton", null);
                Input.Release(KeyCode.Mouse0);
                pointer.LateUpdate();
                Assert.Equal(on, item.held == pointer);
            });
        }

        [Fact]
        public void ClickOnTheHeldItemItselfStillDrops()
        {
            With(ModConfig.FixDroppingWhileInteracting, true, () =>
            {
                var item = Make<ShipItem>();
                // Clicking the held item itself is a drop, and the fix leaves it as one.
                var pointer = Clicking(item, item);
                Set(pointer, "pointedAtButton", null);
                Input.Release(KeyCode.Mouse0);
                pointer.LateUpdate();
                Assert.Null(pointer.GetHeldItem());
            });
        }

        // A winch clicked before a cursor menu, released inside it.
        [Theory, InlineData(true, false), InlineData(false, false), InlineData(true, true)]
        public void ClickReleasedInAMenuIsReleasedAfterIt(bool on, bool boatCamera)
        {
            With(ModConfig.FixStuckClicks, on, () =>
            {
                var winch = Make<GoPointerButton>();
                var pointer = Clicking(winch, null);
                GameState.inCursorMenu = true;
                Input.Release(KeyCode.Mouse0);
                pointer.LateUpdate();
                // The release is seen while the menu is open; the next LateUpdate runs after the
                // menu has closed.
                Host.Frame();
                GameState.inCursorMenu = false;
                BoatCamera.on = boatCamera;
                pointer.LateUpdate();

                // The held click ends only with the fix on and the boat camera off; then
                // clickedButton is cleared and the winch is no longer activated, owned by the
                // pointer or clicked.
                var released = on && !boatCamera;
                Assert.Equal(released, Get(pointer, "clickedButton") == null);
                Assert.Equal(!released, winch.activated);
                Assert.Equal(!released, winch.activePointer == pointer);
                Assert.Equal(!released, winch.clicked);
            });
        }

        [Theory, InlineData(true), InlineData(false)]
        public void MenuButtonClickKeepsTheItem(bool on)
        {
            With(ModConfig.FixDroppingInMenus, on, () =>
            {
                var item = Make<ShipItem>();
                var menu = Make<MouseButtonPointer>();
                menu.pointer = Make<GoPointer>();
                menu.pointer.PickUpItem(item);
                menu.hovered = Make<GoPointerButton>();
                Input.Press(KeyCode.Mouse0);
                menu.LateUpdate();
                // A click on a menu button keeps the held item with the fix on; with it off, the
                // item is dropped.
                Assert.Equal(on, menu.pointer.GetHeldItem() == item);
            });
        }

        // Slots refuse big items while the fix is on; small ones are stored either way.
        [Theory, InlineData(true, true), InlineData(false, true), InlineData(true, false)]
        public void InventorySlotRefusesBigItems(bool on, bool big)
        {
            With(ModConfig.FixDroppingInMenus, on, () =>
            {
                var item = Make<ShipItem>();
                item.big = big;
                var slot = Make<GPButtonInventorySlot>();
                var menu = Make<MouseButtonPointer>();
                menu.pointer = Make<GoPointer>();
                menu.pointer.PickUpItem(item);
                menu.hovered = slot;
                Input.Press(KeyCode.Mouse0);
                menu.LateUpdate();
                // Only a big item with the fix on is refused and stays in hand; otherwise the slot
                // takes it.
                var refused = on && big;
                Assert.Equal(refused, menu.pointer.GetHeldItem() == item);
                Assert.Equal(!refused, slot.currentItem == item);
            });
        }

        [Theory, InlineData(true), InlineData(false)]
        public void SpawnedAndStoredItemsLeaveTheIsland(bool on)
        {
            // The test creates its own FloatingOriginManager, so the previous static instance is
            // put back in finally.
            var oldOrigin = FloatingOriginManager.instance;
            try
            {
                With(ModConfig.FixInventoryItemsVanishing, on, () =>
                {
                    var origin = Make<FloatingOriginManager>();
                    var island = new GameObject("island").transform;
                    var spawner = Make<WorldItemSpawner>();
                    spawner.transform.parent = island;
                    var item = Make<ShipItem>();
                    item.transform.parent = island;
                    Set(spawner, "item", item);
                    Make<GoPointer>().PickUpItem(item);
                    // With the fix on, the spawner's Update moves the held item from the island to
                    // the floating origin's transform.
                    spawner.Update();
                    Assert.Same(on ? origin.transform : island, item.transform.parent);

                    var stored = Make<ShipItem>();
                    stored.transform.parent = island;
                    var saveable = stored.gameObject.AddComponent<SaveablePrefab>();
                    saveable.SetParentObject(7);
                    var body = Make<ItemRigidbody>();
                    Set(body, "item", stored);
                    body.EnterInventorySlot(Make<GPButtonInventorySlot>());
                    // The stored item starts with parent object 7; with the fix on, entering a
                    // slot resets it to -1 and moves the item under the floating origin, and with
                    // it off both are left as they were.
                    Assert.Equal(on ? -1 : 7, saveable.GetParentObject());
                    Assert.Same(on ? origin.transform : island, stored.transform.parent);
                });
            }
            finally
            {
                FloatingOriginManager.instance = oldOrigin;
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void MapTextureUpdateRendersTheDrawings(bool on)
        {
            With(ModConfig.FixMapDrawingsDisappearing, on, () =>
            {
                var renderer = Make<MapChartTextureRenderer>();
                renderer.renderCam = Make<Camera>();
                renderer.UpdateTexture();
                // The render camera is rendered once per UpdateTexture with the fix on, and not at
                // all with it off.
                Assert.Equal(on ? 1 : 0, renderer.renderCam.renderCount);
            });
        }

        [Fact]
        public void MissingMapCameraStopsOnlyThatFix()
        {
            try
            {
                With(ModConfig.FixMapDrawingsDisappearing, true, () =>
                {
                    // A renderer without a render camera makes the fix fail, which stops that fix
                    // alone; FixFocusClick stays on.
                    Make<MapChartTextureRenderer>().UpdateTexture();
                    Assert.False(FixGuard.IsOn(ModConfig.FixMapDrawingsDisappearing));
                    Assert.True(FixGuard.IsOn(ModConfig.FixFocusClick));
                });
            }
            finally
            {
                // Restarted in finally so later map tests find the fix running.
                Restart(ModConfig.FixMapDrawingsDisappearing);
            }
        }

        private static ParticleSystem Emitting(bool emitting = true)
        {
            var particles = Make<ParticleSystem>();
            // EmissionModule is a struct, but setting enabled on the copy writes through to the
            // particle system.
            var emission = particles.emission;
            emission.enabled = emitting;
            return particles;
        }

        private static T Spawn<T>(Action<T> setup) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // The object stays inactive while setup fills in its fields, so the component's
            // start-up code runs on activation with them in place.
            go.SetActive(false);
            var item = go.AddComponent<T>();
            setup(item);
            go.SetActive(true);
            return item;
        }

        // Cold food, cold soup and an unlit pipe give off no puff as they appear.
        [Theory, InlineData(true), InlineData(false)]
        public void SpawnedItemsGiveOffNoSmoke(bool on)
        {
            With(ModConfig.FixSmokeOnItemSpawn, on, () =>
            {
                // Each item starts with emitting particles; with the fix on, all three are off by
                // the time the item is active.
                var smokes = new[]
                {
                    Spawn<CookableFood>(f => f.particles = Emitting()).particles,
                    Spawn<CookableFoodSoup>(f => f.particles = Emitting()).particles,
                    (ParticleSystem)Get(Spawn<ShipItemPipe>(p => Set(p, "smokeParticles", Emitting())), "smokeParticles")
                };
                foreach (var smoke in smokes) Assert.Equal(!on, smoke.emission.enabled);
            });
        }

        [Theory, InlineData(0.4f, false), InlineData(1f, true)]
        public void SpawnedKettleSteamsByItsHeat(float heat, bool steams)
        {
            With(ModConfig.FixSmokeOnItemSpawn, true, () =>
            {
                var kettle = Spawn<CookableFoodKettle>(k =>
                {
                    k.currentHeat = heat;
                    // The particles start in the opposite state to the expected one, so the check
                    // shows that spawning set them from the heat: 0.4 stays quiet and 1 steams.
                    k.boilParticles = Emitting(!steams);
                });
                Assert.Equal(steams, kettle.boilParticles.emission.enabled);
            });
        }
    }
}
