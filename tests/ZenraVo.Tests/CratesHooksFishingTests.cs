/*
 * Exercises the crate, hook, stove and fishing-rod fixes against a SaveLoadManager and a
 * PrefabsDirectory. The directory's prefab indexes are 0 for a plain item, 1 for a hook and 2 for
 * a pot, the indexes Data refers to. Owner registers a SaveableObject under the scene index that
 * item parents point at. Crate registers a crate with instanceId 1 and its stored items under
 * chosen parents, so tests can follow how parents are matched on load, cache, save, sinking and
 * leaving a house or boat. Each test toggles one config entry with With and checks the saved
 * records, live parents, hook state or bone positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using Object = UnityEngine.Object;
using static ZenraVo.Tests.PluginFixture;

namespace ZenraVo.Tests
{
    [Collection("Plugin")]
    public class CratesHooksFishingTests : IDisposable
    {
        private readonly PluginFixture plugin;
        private readonly List<GameObject> made = new List<GameObject>();
        private readonly SaveLoadManager manager;

        public CratesHooksFishingTests(PluginFixture plugin)
        {
            this.plugin = plugin;
            GameState.currentlyLoading = false;
            GameState.playing = true;
            GameState.justStarted = false;
            manager = Make("manager").AddComponent<SaveLoadManager>();
            PrefabsDirectory directory = Make("directory").AddComponent<PrefabsDirectory>();
            // The order sets the prefab indexes: item 0, hook 1, pot 2.
            directory.directory = new Component[] { Item("item"), Hook(), Pot() }.Select(c => c.gameObject).ToArray();
            directory.Start();
        }

        public void Dispose()
        {
            // Loaded clones are not in made, so they are collected from the manager; ToArray takes
            // a copy first so the loop does not walk the manager's list while destroying.
            foreach (SaveablePrefab item in manager.GetCurrentPrefabs().ToArray())
                Object.Destroy(item.gameObject);
            foreach (GameObject made in made)
                Object.Destroy(made);
            GameState.currentlyLoading = false;
        }

        // A stored item comes back with its crate; an item of a missing crate is taken out and reported.
        [Theory, InlineData(true), InlineData(false)]
        public void CratesKeepTheirItemsOnLoad(bool on)
        {
            // Owners with scene indexes 0 to 5, so the parents 3 and 5 named in the save exist.
            for (int i = 0; i < 6; i++)
                Owner(i);
            var save = new SaveContainer();
            // Crate 10 sits under parent 3 at (1, 0, 0); item 11 is stored in it but saved under
            // parent 5 at (9, 9, 9); item 12 is stored in crate 99, which the save lacks.
            save.savedPrefabs.Add(Data(10, 0, 3, new Vector3(1f, 0f, 0f)));
            save.savedPrefabs.Add(Data(11, 10, 5, new Vector3(9f, 9f, 9f)));
            save.savedPrefabs.Add(Data(12, 99, 5, Vector3.zero));

            With(ModConfig.FixItemsFallingOutOfCrates, on, () => manager.LoadNeeds(save));

            SavePrefabData item = save.savedPrefabs[1];
            // With the fix item 11 takes its crate's parent 3 and position (1, 0, 0). Item 12
            // leaves the missing crate (crateId 0) and is listed in the load report, read through
            // the private loadReport field of SaveRepair. Without the fix nothing changes.
            Assert.Equal(on ? 3 : 5, item.itemParentObject);
            Assert.Equal(on ? new Vector3(1f, 0f, 0f) : new Vector3(9f, 9f, 9f), item.position);
            Assert.Equal(on ? 0 : 99, save.savedPrefabs[2].crateId);
            var report = Traverse.Create(typeof(SaveRepair)).Field<SaveRepairReport>("loadReport").Value;
            Assert.Equal(on ? new[] { "crate 99" } : new string[0], report.TakenOut.Select(taken => taken.Crate));
            if (on)
                Assert.Contains("Put 1 stored item(s) back with their crate and took 1 out of crates missing from the save.", plugin.Log);
        }

        // A boat caches a crate's items under the crate's parent; an item in a special state keeps its own.
        [Theory, InlineData(true), InlineData(false)]
        public void CratesKeepTheirItemsWhenCached(bool on)
        {
            BoatLocalItems boat = Owner(4).localItems;
            SaveablePrefab[] crate = Crate(4, 7, -2);

            // Crate 1 under boat 4 holds item 2 under parent 7 and item 3 under -2. With the fix
            // item 2 is moved under 4 and cached with the crate; without it only the crate is
            // cached. Item 3 keeps -2 either way.
            With(ModConfig.FixItemsFallingOutOfCrates, on, boat.CacheCurrentItems);

            var cached = Traverse.Create(boat).Field<List<SavePrefabData>>("cachedItems").Value;
            Assert.Equal(on ? new[] { 1, 2 } : new[] { 1 }, cached.Select(data => data.instanceId));
            Assert.Equal(-2, crate[2].GetParentObject());
        }

        // A save writes a crate's items under the crate's parent.
        [Theory, InlineData(true), InlineData(false)]
        public void CratesKeepTheirItemsOnSave(bool on)
        {
            Owner(4);
            SaveablePrefab[] crate = Crate(4, 7, -2);

            With(ModConfig.FixItemsFallingOutOfCrates, on, () =>
            {
                manager.SaveGame();
                Host.Frame();
            });

            // Saved parents are 4, 4, -2 with the fix, the crate's parent replacing item 2's 7;
            // off, they are the live 4, 7, -2.
            Assert.Equal(on ? new[] { 4, 4, -2 } : new[] { 4, 7, -2 },
                crate.Select(item => manager.savedGame.savedPrefabs.Single(data => data.instanceId == item.instanceId).itemParentObject));
        }

        // The sinking path matches the parents too.
        [Fact]
        public void CrateParentsAreMatchedBeforeSinking()
        {
            SaveableObject boat = Owner(4);
            SaveablePrefab[] crate = Crate(4, 7, -2);

            With(ModConfig.FixItemsFallingOutOfCrates, true, boat.localItems.CacheItemsOnSinking);

            // Here the live parents themselves are changed, to 4, 4, -2.
            Assert.Equal(new[] { 4, 4, -2 }, crate.Select(item => item.GetParentObject()));
        }

        // Carried out of a house or off a boat, a crate takes the items still under the old owner along.
        [Theory, InlineData(true, true), InlineData(true, false), InlineData(false, true), InlineData(false, false)]
        public void CrateItemsFollowTheCrate(bool house, bool on)
        {
            int owner = house ? 9 : 4;
            // The crate and item 2 sit under the old owner (house 9 or boat 4), item 3 under 8.
            // The crate's current boat is owner 12, and owner 9 gets the collider that serves as
            // the building.
            SaveablePrefab[] stored = Crate(owner, owner, 8);
            ShipItem crate = stored[0].GetComponent<ShipItem>();
            crate.currentActualBoat = Owner(12).transform;
            Collider building = Owner(9).gameObject.AddComponent<BoxCollider>();

            With(ModConfig.FixItemsFallingOutOfCrates, on, () =>
            {
                if (house)
                    crate.ExitHouse(building);
                else
                    crate.ExitBoat();
            });

            // Leaving the house puts the crate under its boat 12, leaving the boat puts it under
            // -1. Item 2 follows only with the fix; item 3, under 8 rather than the old owner,
            // stays where it is.
            int now = house ? 12 : -1;
            Assert.Equal(new[] { now, on ? now : owner, 8 }, stored.Select(item => item.GetParentObject()));
        }

        // A stove takes neither food from an open crate nor its firewood; food outside a crate it takes.
        [Theory, InlineData(true), InlineData(false)]
        public void StovesLeaveCrateItemsAlone(bool on)
        {
            StoveCookTrigger cook = Make("cook").AddComponent<StoveCookTrigger>();
            StoveFuelTrigger fire = Make("fire").AddComponent<StoveFuelTrigger>();
            SaveablePrefab food = Item("stored food");
            // Food and wood carry crate id 3; the loose food has none.
            food.currentCrateId = 3;
            SaveablePrefab wood = Item("stored wood");
            wood.currentCrateId = 3;
            SaveablePrefab loose = Item("loose food");

            With(ModConfig.FixStovesTakingCrateItems, on, () =>
            {
                cook.OnTriggerEnter(food.GetComponent<Collider>());
                Assert.Equal(on ? null : food.GetComponent<ShipItem>(), cook.currentFood);
                cook.currentFood = null;
                cook.OnTriggerEnter(loose.GetComponent<Collider>());
                fire.InsertFuel(wood.GetComponent<ShipItem>());
            });

            Assert.Equal(loose.GetComponent<ShipItem>(), cook.currentFood);
            // With the fix the fire takes no fuel and the wood still exists. Without it the wood
            // is burned for fuel 1, and the destroyed object compares equal to null.
            Assert.Equal(on ? 0 : 1, fire.fuel);
            Assert.Equal(on, wood != null);
        }

        // A pot saved at a free hook hangs on it again after loading; a pot in the inventory does not.
        [Theory, InlineData(true), InlineData(false)]
        public void HungItemsHangAgainAfterLoading(bool on)
        {
            manager.savedGame = new SaveContainer();
            // Hook id 1 sits at the origin, and pots 2 and 3 are saved at the same spot 0.128
            // along -z from it. Only pot 3 has an inventory slot, so the slot alone is what keeps
            // it unhung.
            manager.savedGame.savedPrefabs.Add(Data(1, 0, 0, Vector3.zero, prefab: 1));
            manager.savedGame.savedPrefabs.Add(Data(2, 0, 0, new Vector3(0f, 0f, -0.128f), prefab: 2));
            manager.savedGame.savedPrefabs.Add(Data(3, 0, 0, new Vector3(0f, 0f, -0.128f), prefab: 2));
            manager.savedGame.savedPrefabs[2].inventorySlot = 0;

            With(ModConfig.FixHungItemsFalling, on, () =>
            {
                manager.LoadGame();
                foreach (HangableItem pot in Loaded<HangableItem>())
                    pot.FixedUpdate();
            });

            HangableItem[] pots = Loaded<HangableItem>();
            Assert.Equal(new[] { on, false }, pots.Select(pot => pot.IsHanging()));
            // Hung, the first pot stays at y 0; unhung, it has dropped to -0.1962 after its one
            // FixedUpdate.
            Assert.Equal(on ? 0f : -0.1962f, pots[0].transform.position.y, 3);
            if (on)
                Assert.Contains("Hung pot(Clone) back on its hook after loading.", plugin.Log);
        }

        // Rules of the rehang: a pot saved in a crate is not matched, and an occupied hook is not taken.
        [Theory, InlineData("occupied"), InlineData("crate")]
        public void HungItemsAreNotHungWhereTheyCannotBe(string why)
        {
            manager.savedGame = new SaveContainer();
            manager.savedGame.savedPrefabs.Add(Data(1, 0, 0, Vector3.zero, prefab: 1));
            // In the crate case the pot is saved as stored in crate 50, a plain item at (5, 0, 0).
            // In the occupied case the hook is marked occupied after loading and before the pot's
            // FixedUpdate.
            manager.savedGame.savedPrefabs.Add(Data(2, why == "crate" ? 50 : 0, 0, new Vector3(0f, 0f, -0.128f), prefab: 2));
            manager.savedGame.savedPrefabs.Add(Data(50, 0, 0, new Vector3(5f, 0f, 0f)));

            With(ModConfig.FixHungItemsFalling, true, () =>
            {
                manager.LoadGame();
                HangableItem pot = Loaded<HangableItem>()[0];
                Loaded<ShipItemLampHook>()[0].occupied = why == "occupied";
                pot.FixedUpdate();
                Assert.False(pot.IsHanging());
            });
        }

        // A trigger touching a hung pot does not knock it off.
        [Theory, InlineData(true), InlineData(false)]
        public void HungItemsStayOnWhenTouched(bool on)
        {
            HangableItem pot = Hung();

            // A passer-by item's collider enters the hung pot's trigger; only with the fix does
            // the pot stay hanging.
            With(ModConfig.FixHungItemsFalling, on, () => pot.OnTriggerEnter(Item("passer-by").GetComponent<Collider>()));

            Assert.Equal(on, pot.IsHanging());
        }

        // A stove does not take a pot hanging above it.
        [Theory, InlineData(true), InlineData(false)]
        public void StovesLeaveHungPotsAlone(bool on)
        {
            HangableItem pot = Hung();
            StoveCookTrigger cook = Make("cook").AddComponent<StoveCookTrigger>();

            With(ModConfig.FixStovesTakingHungItems, on, () => cook.OnTriggerEnter(pot.GetComponent<Collider>()));

            Assert.Equal(on ? null : pot.GetComponent<ShipItem>(), cook.currentFood);
        }

        // A hung item keeps its heading on a turning boat (boat 350 -> 30, the joint twists it by 7).
        [Theory, InlineData(true), InlineData(false)]
        public void HungItemsKeepTheirHeadingOnATurningBoat(bool on)
        {
            // A pot heading 10 on a boat turning from 350 to 30, a 40-degree turn. With the fix
            // the pot follows to 10 + 40 = 50; without it the twist of 7 gives 17.
            Assert.Equal(on ? 50f : 17f, Heading(on, true, true), 3);
        }

        // Rules of the heading: off a boat, or with neither axis locked, the game's turn stands.
        [Theory, InlineData(false, true), InlineData(true, false)]
        public void HungItemsTurnFreelyOffABoatOrUnlocked(bool onBoat, bool locked)
        {
            // Off a boat or unlocked, the fix leaves the game's 10 + 7 = 17.
            Assert.Equal(17f, Heading(true, onBoat, locked), 3);
        }

        // An unheld rod with a fish on rolls its bend toward the bobber, its butt kept; then it eases back.
        [Theory, InlineData(true), InlineData(false)]
        public void UnheldRodsRollTowardTheBobber(bool on)
        {
            FishingRodFish fish = Rod(out Transform butt, out Transform tip);
            Vector3 buttAtRest = butt.position;

            With(ModConfig.FixFishingRodsTurning, on, () =>
            {
                Run(fish, "Update");
                // The eye is bent 0.3 to +x and the bobber lies at -x, so a half roll about the
                // butt-to-joint line puts the eye at x -0.3. The butt has to stay within 1e-4 of
                // its rest place.
                Assert.Equal(on ? -0.3f : 0.3f, tip.position.x, 3);
                Assert.True(Vector3.Distance(buttAtRest, butt.position) < 1e-4f);

                // With the fish gone, 300 frames let the roll ease back until the rotator is at
                // local zero and the eye is at +0.3 again.
                fish.currentFish = null;
                for (int frame = 0; frame < 300; frame++)
                {
                    Host.Frame();
                    Run(fish, "Update");
                }
            });

            // These hold with the fix off too, where nothing rolled.
            Assert.Equal(Vector3.zero, fish.rodRotator.localPosition);
            Assert.Equal(0.3f, tip.position.x, 3);
        }

        // Rules of the roll: a held rod, or a rod whose bones are not found, is left alone.
        [Theory, InlineData("held"), InlineData("no bones")]
        public void RodsAreLeftAloneWhenTheyCannotRoll(string why)
        {
            FishingRodFish fish = Rod(out Transform butt, out Transform tip, why == "no bones");
            // A GoPointer as holder makes the rod held; the no-bones case leaves skin.bones empty.
            fish.rod.held = why == "held" ? Make("hand").AddComponent<GoPointer>() : null;

            With(ModConfig.FixFishingRodsTurning, true, () => Run(fish, "Update"));

            // Either way the eye stays at +0.3, and the missing bones are logged.
            Assert.Equal(0.3f, tip.position.x, 3);
            if (why == "no bones")
                Assert.Contains("Could not find the fishing rod's bones", plugin.Log);
        }

        // Rules of the crate repair: no list, a null record, and of two crates with one id the first wins.
        [Fact]
        public void CrateRepairTakesTheFirstOfTwinCrates()
        {
            // A null list is passed first and must not throw.
            CrateContents.RepairSave(null);
            // A null record, then two crates both with id 10 under parents 3 and 6, then item 11
            // stored in crate 10. The item takes 3, the first crate's parent.
            var saved = new List<SavePrefabData> { null, Data(10, 0, 3, Vector3.one), Data(10, 0, 6, Vector3.zero), Data(11, 10, 5, Vector3.zero) };

            CrateContents.RepairSave(saved);

            Assert.Equal(3, saved[3].itemParentObject);
        }

        /// <summary>
        /// Hangs a pot heading 10 with lockX as given, on a boat heading 350 or on none, and runs
        /// LateUpdate once. It then turns the boat to 30 and sets the twist to 7 before a second
        /// LateUpdate, and returns the pot's final heading.
        /// </summary>
        private float Heading(bool on, bool onBoat, bool locked)
        {
            HangableItem pot = Hung();
            pot.lockX = locked;
            Transform boat = Make("boat").transform;
            boat.eulerAngles = new Vector3(0f, 350f, 0f);
            pot.transform.eulerAngles = new Vector3(0f, 10f, 0f);
            pot.GetComponent<ShipItem>().currentActualBoat = onBoat ? boat : null;

            With(ModConfig.FixHungItemFacing, on, () =>
            {
                Run(pot, "LateUpdate");
                boat.eulerAngles = new Vector3(0f, 30f, 0f);
                pot.twist = 7f;
                Run(pot, "LateUpdate");
            });
            return pot.transform.eulerAngles.y;
        }

        // A pot hanging on a hook.
        private HangableItem Hung()
        {
            HangableItem pot = Pot();
            // The pot's joint is connected to a new hook's collider.
            pot.ConnectJoint(Hook().GetComponent<Collider>());
            return pot;
        }

        // A rod whose rotator turns a model with a butt bone off the rotator's pivot, a joint bone 1 ahead
        // of it and the line's eye bent 0.3 to +x; its bobber lies off to -x, and a fish is on.
        private FishingRodFish Rod(out Transform butt, out Transform tip, bool noBones = false)
        {
            GameObject holder = Make("rod");
            // The holder stays inactive while the rod is wired and is switched on last, after
            // every field below is set.
            holder.SetActive(false);
            ShipItemFishingRod rod = holder.AddComponent<ShipItemFishingRod>();
            GameObject rotator = Child(holder, "rotator", Vector3.zero);
            GameObject model = Child(rotator, "model", Vector3.zero);
            rod.anim = model.AddComponent<Animator>();
            SkinnedMeshRenderer skin = Child(model, "skin", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            // Butt at (0, 0.2, -0.5), joint 1 ahead at (0, 0.2, 0.5), eye at (0.3, 0.2, 1). The
            // butt-to-joint line runs along z through x 0, y 0.2, and the eye sits 0.3 to +x of
            // it.
            butt = Child(model, "butt", new Vector3(0f, 0.2f, -0.5f)).transform;
            Transform joint = Child(butt.gameObject, "joint", new Vector3(0f, 0f, 1f)).transform;
            tip = Child(joint.gameObject, "eye", new Vector3(0.3f, 0f, 0.5f)).transform;
            rod.ropeAtt = tip;
            skin.rootBone = butt;
            // An empty bone list means the rod's bones cannot be found.
            skin.bones = noBones ? new Transform[0] : new[] { butt, joint };

            FishingRodFish fish = holder.AddComponent<FishingRodFish>();
            fish.rodRotator = rotator.transform;
            fish.rod = rod;
            fish.bobber = Make("bobber").AddComponent<Rigidbody>();
            // The bobber lies at (-2, 0.2, 1), level with the rod's line on the -x side.
            fish.bobber.transform.position = new Vector3(-2f, 0.2f, 1f);
            fish.currentFish = Make("fish");
            holder.SetActive(true);
            return fish;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 at)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = at;
            return child;
        }

        // A registered crate (instanceId 1) of the given parent, then its stored items (2, 3, ...).
        private SaveablePrefab[] Crate(int parent, params int[] storedParents)
        {
            SaveablePrefab crate = Item("crate");
            CrateInventory inventory = crate.gameObject.AddComponent<CrateInventory>();
            // Each stored item gets crate id 1 before the crate itself is numbered 1 in the loop
            // below. Ids follow list order, crate first, and each object is registered only after
            // its parent is set.
            var stored = new List<SaveablePrefab> { crate };
            foreach (int storedParent in storedParents)
            {
                SaveablePrefab item = Item("stored");
                item.currentCrateId = 1;
                stored.Add(item);
                inventory.containedItems.Add(item.GetComponent<ShipItem>());
            }
            for (int i = 0; i < stored.Count; i++)
            {
                stored[i].instanceId = i + 1;
                stored[i].SetParentObject(i == 0 ? parent : storedParents[i - 1]);
                stored[i].Register();
            }
            return stored.ToArray();
        }

        private SaveableObject Owner(int sceneIndex)
        {
            // A SaveableObject with its own BoatLocalItems, added to the manager. Its sceneIndex
            // is the parent number that items refer to.
            GameObject owner = Make("owner " + sceneIndex);
            SaveableObject saved = owner.AddComponent<SaveableObject>();
            saved.localItems = owner.AddComponent<BoatLocalItems>();
            manager.AddObject(saved);
            saved.sceneIndex = sceneIndex;
            return saved;
        }

        private SaveablePrefab Item(string name)
        {
            // A collider, a ShipItem and a SaveablePrefab on one object: the pieces the stoves,
            // hooks and crates use.
            GameObject item = Make(name);
            item.AddComponent<BoxCollider>();
            item.AddComponent<ShipItem>();
            return item.AddComponent<SaveablePrefab>();
        }

        private ShipItemLampHook Hook()
        {
            GameObject hook = Make("hook");
            hook.AddComponent<BoxCollider>();
            hook.AddComponent<SaveablePrefab>();
            return hook.AddComponent<ShipItemLampHook>();
        }

        private HangableItem Pot()
        {
            return Item("pot").gameObject.AddComponent<HangableItem>();
        }

        private T[] Loaded<T>()
        {
            // Registered prefabs carrying T, ordered by instanceId so index 0 is the lowest id, as
            // pot 2 before pot 3.
            return manager.GetCurrentPrefabs().Where(item => item.GetComponent<T>() != null)
                .OrderBy(item => item.instanceId).Select(item => item.GetComponent<T>()).ToArray();
        }

        private GameObject Make(string name)
        {
            var made = new GameObject(name);
            this.made.Add(made);
            return made;
        }

        private static SavePrefabData Data(int instanceId, int crateId, int parent, Vector3 position, int prefab = 0)
        {
            return new SavePrefabData { instanceId = instanceId, prefabIndex = prefab, crateId = crateId, itemParentObject = parent, position = position };
        }
    }
}
