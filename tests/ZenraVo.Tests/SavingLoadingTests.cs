/*
 * Checks how the save and load options behave, most of them by running a case with the option on
 * and off through PluginFixture.With and comparing the manager's lists, the log and the
 * notification text. A fresh instance per test builds a SaveLoadManager and a 20-item
 * PrefabsDirectory, and Dispose destroys registered items, repair dialogs and made objects and
 * unpauses time. Failures from other mods are simulated with Harmony prefixes and postfixes under
 * their own id, which each test removes in finally. Run advances host frames and the notification
 * timer together, so delayed reports and notices can appear before they are asserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using Object = UnityEngine.Object;
using static ZenraVo.Tests.PluginFixture;

namespace ZenraVo.Tests
{
    /// <summary>
    /// The fixture is shared across the collection, and its Log reads the log file of the plug-in's
    /// current start.
    /// </summary>
    [Collection("Plugin")]
    public class SavingLoadingTests : IDisposable
    {
        /// <summary>
        /// Patches made under this id can be removed without touching the plug-in's own patches.
        /// </summary>
        private const string OtherMod = "other.mod";
        /// <summary>
        /// These are static because the Harmony prefix methods are static. failSaving switches
        /// BrokenSave on and off, and failedLoad keeps the item whose load threw.
        /// </summary>
        private static bool failSaving;
        private static SaveablePrefab failedLoad;

        private readonly PluginFixture plugin;
        private readonly List<GameObject> made = new List<GameObject>();
        private readonly SaveLoadManager manager;

        /// <summary>
        /// xUnit constructs this once per test, so every test starts with playing on, loading and
        /// just-started off, and a fresh manager.
        /// </summary>
        public SavingLoadingTests(PluginFixture plugin)
        {
            this.plugin = plugin;
            GameState.currentlyLoading = false;
            GameState.playing = true;
            GameState.justStarted = false;
            manager = Make("manager").AddComponent<SaveLoadManager>();
            PrefabsDirectory directory = Make("directory").AddComponent<PrefabsDirectory>();
            // The directory holds 20 prefabs, so any prefab index from 20 upward is past its end.
            directory.directory = Enumerable.Range(0, 20).Select(i => Item("prefab " + i)).ToArray();
            // Start is called directly so the directory is ready before any load.
            directory.Start();
        }

        public void Dispose()
        {
            // The list is copied first, because destroying an item can take it out of the current
            // prefabs, as DestroyedItemLeavesTheSaveList expects with FixFailedSaves on.
            foreach (SaveablePrefab item in manager.GetCurrentPrefabs().ToArray())
                Object.Destroy(item.gameObject);
            foreach (SaveRepairDialog dialog in Object.FindObjectsOfType<SaveRepairDialog>())
                Object.Destroy(dialog.gameObject);
            foreach (GameObject made in made)
                Object.Destroy(made);
            // The repair dialog sets the time scale to 0, so it is restored here for later tests.
            Time.timeScale = 1f;
        }

        // Duplicates, orphans, a null entry, a bad object and a mission past the saved ones.
        [Theory, InlineData(true), InlineData(false)]
        public void FailedLoadsRepairTheSaveLists(bool on)
        {
            Saved(false);
            // There are three saved missions, so valid mission indices are 0 to 2, and the index 3
            // set below is past them.
            var save = new SaveContainer { savedMissions = new int[3] };
            save.savedObjects.Add(new SaveObjectData { sceneIndex = 0 });
            save.savedObjects.Add(new SaveObjectData { sceneIndex = 9 });
            // With the fix on, the expected result is 5, 5, 8: the null entry, the id-5 entry with
            // a different prefab, and the entry whose parent 99 matches no object are all removed.
            // The two identical entries stay.
            save.savedPrefabs.AddRange(new[] { Data(5, 12), Data(5, 12), null, Data(5, 13), Data(7, 3, parent: 99), Data(8, 4) });
            save.savedPrefabs[5].itemMissionIndex = 3;
            With(ModConfig.FixFailedLoads, on, () => manager.LoadNeeds(save));

            // The object at scene index 9 is expected to go when the fix is on, while index 0 is
            // kept.
            Assert.Equal(on ? new[] { 0 } : new[] { 0, 9 }, save.savedObjects.Select(saved => saved.sceneIndex));
            Assert.Equal(on ? new[] { 5, 5, 8 } : new[] { 5, 5, -1, 5, 7, 8 }, save.savedPrefabs.Select(item => item?.instanceId ?? -1));
            Assert.Equal(on ? -1 : 3, save.savedPrefabs.Last().itemMissionIndex);
        }

        // A boat's cache with an entry past the directory and one already loaded.
        [Theory, InlineData(true), InlineData(false)]
        public void FailedLoadsDropBadCachedItems(bool on)
        {
            // The boat's local item cache is what SpawnCachedItems empties into the manager.
            BoatLocalItems cache = Saved(true).localItems;
            // Id 5 is already loaded before the cache spawns, so the cache's own id-5 entry is a
            // duplicate.
            Load(Item("loaded"), Data(5, 2));
            cache.AddCachedItemFromSaveData(Data(5, 2));
            // Prefab 50 is past the 20-entry directory.
            cache.AddCachedItemFromSaveData(Data(6, 50));
            cache.AddCachedItemFromSaveData(Data(7, 3));

            With(ModConfig.FixFailedLoads, on, () =>
            {
                if (on)
                    cache.SpawnCachedItems();
                else
                    Assert.Throws<IndexOutOfRangeException>(cache.SpawnCachedItems);
            });

            // With the fix off, the duplicate id 5 spawns before prefab 50 throws, so id 7 is
            // never reached and the result is 5, 5. With it on, the duplicate and the bad entry
            // are dropped, which leaves 5 and 7.
            Assert.Equal(on ? new[] { 5, 7 } : new[] { 5, 5 }, manager.GetCurrentPrefabs().Select(item => item.instanceId));
            if (on)
                Assert.Contains("Removed when the items of a boat or a house loaded", plugin.Log);
        }

        // Another mod's load step throws for one item.
        [Theory, InlineData(true), InlineData(false)]
        public void FailedLoadsGoOnWhenAnItemFailsToLoad(bool on)
        {
            var harmony = new Harmony(OtherMod);
            // Only the save entry with id 666 makes this prefix throw. The entry with id 2 loads
            // normally.
            harmony.Patch(AccessTools.Method(typeof(SaveablePrefab), "Load"), prefix: new HarmonyMethod(typeof(SavingLoadingTests), nameof(BrokenLoad)));
            try
            {
                manager.savedGame = new SaveContainer();
                manager.savedGame.savedPrefabs.AddRange(new[] { Data(666, 1), Data(2, 2) });
                With(ModConfig.FixFailedLoads, on, () =>
                {
                    if (on)
                        manager.LoadGame();
                    else
                        Assert.Throws<InvalidOperationException>(manager.LoadGame);
                });
                // With the fix on, loading continues past the failure, so id 2 exists and the item
                // that failed is expected to compare equal to null, as a destroyed Unity object
                // does. With it off, the exception ends the load before anything is registered.
                Assert.Equal(on ? new[] { 2 } : new int[0], manager.GetCurrentPrefabs().Select(item => item.instanceId));
                Assert.Equal(on, failedLoad == null);
                if (on)
                {
                    // The failure line appears in the log only after two seconds of frames.
                    Run(2f);
                    Assert.Contains("prefab 1 (failed to load)", plugin.Log);
                }
            }
            finally
            {
                harmony.UnpatchAll(OtherMod);
                // This makes sure a load stopped by the exception does not leave later tests in
                // the loading state.
                GameState.currentlyLoading = false;
            }
        }

        // A load that removed a boat and its item opens the paused dialog; suppressing saving
        // then skips saves with a notice.
        [Fact]
        public void RepairReportOpensTheDialogAndSuppressesSaving()
        {
            // Save index 7 matches no saved object in the manager, so the boat and the one item
            // parented to it are lost on load.
            TextMesh notice = Notifications();
            Menu();
            try
            {
                manager.savedGame = BoatLostSave();
                manager.LoadGame();
                Run(2f);

                Assert.True(SaveRepairDialog.IsOpen);
                Assert.Equal(0f, Time.timeScale);
                Assert.Contains("Removed from the loaded save what the game no longer has:", plugin.Log);
                Assert.Contains("An unknown boat (owned, save index 7, at 0, 0) with 1 item aboard:", plugin.Log);
                SaveRepairButton[] buttons = Object.FindObjectsOfType<SaveRepairButton>();
                // The dialog is expected to have three buttons. Pressing the second one must close
                // it, unpause time, and stop later saves.
                Assert.Equal(3, buttons.Length);

                buttons[1].OnActivate(null);
                Assert.False(SaveRepairDialog.IsOpen);
                Assert.Equal(1f, Time.timeScale);
                SaveContainer before = manager.savedGame;
                manager.SaveGame();
                Run(0.5f);
                // The manager must keep the same container after the save attempt, which shows the
                // save was skipped.
                Assert.Same(before, manager.savedGame);
                Assert.Equal("ZenraVo Saving is suppressed until you restart the game", notice.text.Replace('\n', ' '));
            }
            finally
            {
                // Suppression is switched off again through reflection so that later tests can
                // save.
                typeof(SaveSuppression).GetProperty(nameof(SaveSuppression.IsOn)).SetValue(null, false);
            }
        }

        // With the dialog skipped a notification names the loss; an empty report shows nothing.
        [Fact]
        public void RepairReportWithoutDialogShowsANotificationAndAnEmptyOneNothing()
        {
            TextMesh notice = Notifications();
            Menu();
            With(ModConfig.SkipRepairDialog, true, () =>
            {
                manager.savedGame = BoatLostSave();
                manager.LoadGame();
                Run(2f);
                Assert.False(SaveRepairDialog.IsOpen);
                Assert.Equal("ZenraVo Removed an unknown boat at sea with 1 item aboard", notice.text.Replace('\n', ' '));
            });

            // The text and timer left over from the first load are cleared, so an empty text
            // afterwards can only mean that the empty save showed nothing.
            notice.text = string.Empty;
            AccessTools.FieldRefAccess<NotificationUi, float>("timer")(NotificationUi.instance) = 0f;
            manager.savedGame = new SaveContainer();
            manager.LoadGame();
            Run(2f);
            Assert.False(SaveRepairDialog.IsOpen);
            Assert.Equal(string.Empty, notice.text);
        }

        // A save whose item data throws.
        [Theory, InlineData(true), InlineData(false)]
        public void FailedSaveDoesNotStopLaterSaves(bool on)
        {
            var harmony = new Harmony(OtherMod);
            // This prefix throws only while failSaving is set, so just the first of the two saves
            // fails.
            harmony.Patch(AccessTools.Method(typeof(SaveablePrefab), "PrepareSaveData"), prefix: new HarmonyMethod(typeof(SavingLoadingTests), nameof(BrokenSave)));
            try
            {
                Load(Item("saved"), Data(1, 1));
                With(ModConfig.FixFailedSaves, on, () =>
                {
                    failSaving = true;
                    manager.SaveGame();
                    Run(0.1f);
                    failSaving = false;
                    manager.SaveGame();
                    Run(0.1f);
                });
                // With the fix off, the failed save also stops the second one, leaving no saved
                // container or an empty one. With it on, the second save stores the one loaded
                // item.
                Assert.Equal(on ? 1 : 0, manager.savedGame?.savedPrefabs.Count ?? 0);
            }
            finally
            {
                // The flag and the patch are reset here even if an assert fails.
                failSaving = false;
                harmony.UnpatchAll(OtherMod);
            }
        }

        // An item destroyed without unregistering.
        [Theory, InlineData(true), InlineData(false)]
        public void DestroyedItemLeavesTheSaveList(bool on)
        {
            GameObject item = Item("destroyed");
            Load(item, Data(1, 1));
            // The item is destroyed inside With, so the option is in effect when the item goes.
            With(ModConfig.FixFailedSaves, on, () => Object.Destroy(item));
            Assert.Equal(on ? 0 : 1, manager.GetCurrentPrefabs().Count);
        }

        // Another mod's failing step after the item's data was made.
        [Theory, InlineData(true), InlineData(false)]
        public void OtherModsFailingSaveStepStillGivesTheData(bool on)
        {
            var harmony = new Harmony(OtherMod);
            // This postfix runs after the item's data has been made and always throws.
            harmony.Patch(AccessTools.Method(typeof(SaveablePrefab), "PrepareSaveData"), postfix: new HarmonyMethod(typeof(SavingLoadingTests), nameof(BrokenSaveStep)));
            try
            {
                SaveablePrefab saveable = Item("saved").GetComponent<SaveablePrefab>();
                saveable.instanceId = 4;
                With(ModConfig.FixFailedSaves, on, () =>
                {
                    if (on)
                        Assert.Equal(4, saveable.PrepareSaveData().instanceId);
                    else
                        Assert.Throws<InvalidOperationException>(() => saveable.PrepareSaveData());
                });
            }
            finally
            {
                harmony.UnpatchAll(OtherMod);
            }
        }

        // A far menu island while a save loads.
        [Theory, InlineData(true), InlineData(false)]
        public void MenuIslandsUnloadWhileASaveLoads(bool on)
        {
            Camera camera = Make("camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            IslandHorizon island = Make("island").AddComponent<IslandHorizon>();
            // The island is at x 5000 with its scene 3 marked loaded, so it is a far starting
            // island whose scene is still up.
            island.transform.position = new Vector3(5000f, 0f, 0f);
            island.startingIsland = true;
            island.islandIndex = 3;
            UnityEngine.SceneManagement.SceneManager.SetLoaded(3, true);
            var loaded = AccessTools.FieldRefAccess<IslandHorizon, bool>("sceneLoaded");
            loaded(island) = true;
            With(ModConfig.FixMenuIslandsStayingLoaded, on, () =>
            {
                manager.savedGame = new SaveContainer();
                manager.LoadGame();
                PluginFixture.Run(island, "LateUpdate");
                // The first LateUpdate leaves the scene loaded in both modes. The unload is
                // expected only after another host frame and a second LateUpdate, and only with
                // the fix on.
                Assert.True(loaded(island));
                Host.Frame();
                PluginFixture.Run(island, "LateUpdate");
            });
            Assert.Equal(!on, loaded(island));
            // Unloading must not clear the island's starting flag.
            Assert.True(island.startingIsland);
        }

        // A long notice shrinks; the game's next one is shown at its own size.
        [Fact]
        public void LongNoticesFitTheirBox()
        {
            TextMesh text = Notifications();
            // A title and four lines shrink the character size from 1 to 0.85 and the line spacing
            // to 0.9.
            NotificationFit.Show(new List<IList<string>> { new[] { "ZenraVo", "one", "two", "three", "four" } }, 5f);
            Assert.Equal(0.85f, text.characterSize, 3);
            Assert.Equal(0.9f, text.lineSpacing, 3);

            // The game's own notice puts both sizes back to 1.
            NotificationUi.instance.ShowNotification("Sold", 2f);
            Assert.Equal(1f, text.characterSize);
            Assert.Equal(1f, text.lineSpacing);
            Assert.Equal("Sold", text.text);
        }

        // Ports whose market lacks its own price report when the mod data loads.
        [Theory, InlineData(true), InlineData(false)]
        public void TradeBookMarketsGetTheirOwnReport(bool on)
        {
            // Port One's index 1 falls inside its array of three, so with the fix on only that
            // slot gets a new report and slot 0 stays null. Port Two's index 5 is past its array
            // of two.
            IslandMarket one = Market("Port One", 1, new PriceReport[3]);
            IslandMarket two = Market("Port Two", 5, new PriceReport[2]);
            var kept = new PriceReport();
            IslandMarket three = Market("Port Three", 0, new[] { kept });
            // The list also holds a port without a market and a null entry.
            Port.ports = new[] { one.GetComponent<Port>(), two.GetComponent<Port>(), three.GetComponent<Port>(), Make("no market").AddComponent<Port>(), null };
            try
            {
                manager.savedGame = new SaveContainer();
                // Only log text written after this offset is checked, so lines from earlier tests
                // cannot match.
                int logged = plugin.Log.Length;
                With(ModConfig.FixTradeBookTrading, on, manager.LoadGame);

                Assert.Equal(on, one.knownPrices[1] != null);
                Assert.Null(one.knownPrices[0]);
                Assert.Same(kept, three.knownPrices[0]);
                Assert.Equal(on, plugin.Log.Substring(logged).Contains("Made an empty price report for the market of Port One,"));
                Run(2f);
                // Only one market is counted as repaired, although three ports have markets.
                Assert.Equal(on, plugin.Log.Substring(logged).Contains("Repaired 1 market"));
            }
            finally
            {
                Port.ports = null;
            }
        }

        /// <summary>
        /// Harmony binds __instance and data by name to the patched Load and its argument.
        /// </summary>
        private static void BrokenLoad(SaveablePrefab __instance, SavePrefabData data)
        {
            if (data.instanceId == 666)
            {
                failedLoad = __instance;
                throw new InvalidOperationException("another mod's load failed");
            }
        }

        private static void BrokenSave()
        {
            if (failSaving)
                throw new InvalidOperationException("another mod's save failed");
        }

        private static void BrokenSaveStep()
        {
            throw new InvalidOperationException("another mod's save step failed");
        }

        private GameObject Make(string name)
        {
            var made = new GameObject(name);
            this.made.Add(made);
            return made;
        }

        /// <summary>
        /// The directory's prefabs and the test items are both built this way.
        /// </summary>
        private GameObject Item(string name)
        {
            GameObject item = Make(name);
            item.AddComponent<ShipItem>();
            item.AddComponent<SaveablePrefab>();
            return item;
        }

        private static void Load(GameObject item, SavePrefabData data)
        {
            item.GetComponent<SaveablePrefab>().Load(data);
        }

        /// <summary>
        /// A parent of 0 is the default.
        /// </summary>
        private static SavePrefabData Data(int instanceId, int prefabIndex, int parent = 0)
        {
            return new SavePrefabData { instanceId = instanceId, prefabIndex = prefabIndex, itemParentObject = parent };
        }

        // A saved object added to the manager; a boat keeps its items.
        private SaveableObject Saved(bool boat)
        {
            GameObject made = Make(boat ? "BOAT Dhow (Clone)" : "house");
            SaveableObject saved = made.AddComponent<SaveableObject>();
            if (boat)
            {
                made.AddComponent<SaveableBoatCustomization>();
                saved.localItems = made.AddComponent<BoatLocalItems>();
            }
            manager.AddObject(saved);
            return saved;
        }

        /// <summary>
        /// One owned boat at save index 7 with a customization, and one item parented to index 7.
        /// The dialog log line names these values.
        /// </summary>
        private static SaveContainer BoatLostSave()
        {
            var save = new SaveContainer();
            save.savedObjects.Add(new SaveObjectData { sceneIndex = 7, customization = new object(), owned = true });
            save.savedPrefabs.Add(Data(1, 3, parent: 7));
            return save;
        }

        private IslandMarket Market(string name, int portIndex, PriceReport[] prices)
        {
            GameObject port = Make(name);
            port.AddComponent<Port>();
            IslandMarket market = port.AddComponent<IslandMarket>();
            market.portName = name;
            market.portIndex = portIndex;
            market.knownPrices = prices;
            return market;
        }

        /// <summary>
        /// Both sizes start at 1, which is the baseline the LongNotices asserts compare against.
        /// </summary>
        private TextMesh Notifications()
        {
            GameObject ui = Make("notifications");
            TextMesh text = ui.AddComponent<TextMesh>();
            text.font = new Font("letters");
            text.characterSize = 1f;
            text.lineSpacing = 1f;
            ui.AddComponent<NotificationUi>();
            return text;
        }

        // The start menu with the settings panel the dialog copies, and the camera it is placed by.
        private void Menu()
        {
            Camera camera = Make("camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            StartMenu menu = Make("start menu").AddComponent<StartMenu>();
            GameObject settings = Make("settings");
            settings.transform.SetParent(menu.transform, false);
            // Builds the child names and renderers of the settings panel under the start menu,
            // where the repair dialog copies it from.
            Child(settings, "bg").AddComponent<MeshRenderer>();
            Text(Child(Child(settings, "bg (1)"), "banner"));
            Text(Child(settings, "text (1)"));
            GameObject back = Child(settings, "button back");
            GameObject press = Child(back, "button");
            press.AddComponent<MeshRenderer>();
            press.AddComponent<StartMenuButton>();
            Text(Child(back, "text"));
            // The panel is set into StartMenu's private settingsUI field.
            AccessTools.FieldRefAccess<StartMenu, GameObject>("settingsUI")(menu) = settings;
        }

        private static void Text(GameObject holder)
        {
            holder.AddComponent<MeshRenderer>();
            holder.AddComponent<TextMesh>().font = new Font("letters");
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Children keep their local placement under the parent.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // Real seconds of frames, with the notification timer counting down as the game's Update does.
        private static void Run(float seconds)
        {
            // Frames advance in steps of 0.05 s, so Run(2f) is about forty frames, and each frame
            // also ticks the notification timer when a NotificationUi exists.
            for (float run = 0f; run < seconds; run += 0.05f)
            {
                Host.Frame(0.05f);
                if (NotificationUi.instance != null)
                    PluginFixture.Run(NotificationUi.instance, "Update");
            }
        }
    }
}
