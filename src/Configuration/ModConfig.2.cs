/*
 * Registers every fix toggle with the BepInEx config file and keeps one dependency between three
 * of them. Bind must run before any entry is read, since each static property stays null until its
 * group method assigns it from config.Bind. That call creates the entry under its section and key
 * with a default of true, or reads the value already saved there. Once all groups are bound, the
 * furniture reach setting is tied to the two crate settings: it is switched off whenever either
 * crate fix is off, and switching it on switches both crate fixes on.
 */
using BepInEx.Configuration;

namespace ZenraVo.Configuration
{
    /// <summary>
    /// All of the mod's settings, grouped in config file sections and described in plain text.
    /// </summary>
    internal static class ModConfig
    {
        /// <summary>
        /// Section names become the headings of the config file and, together with each key string
        /// below, identify a saved setting. Renaming either leaves the old saved value unread, so
        /// the entry falls back to its default.
        /// </summary>
        private const string AllItemsSection = "All Items";
        private const string BigItemsSection = "Big Items";
        private const string BoatsSection = "Boats";
        private const string CratesSection = "Crates";
        private const string FishingSection = "Fishing";
        private const string FurnitureSection = "Furniture";
        private const string HooksSection = "Hooks";
        private const string InterfaceSection = "Interface";
        private const string KnivesSection = "Knives";
        private const string MapsSection = "Maps";
        private const string SavingAndLoadingSection = "Saving and Loading";
        private const string SmallItemsSection = "Small Items";
        private const string SoundSection = "Sound";
        private const string TradeSection = "Trade";
        private const string WallAttachmentSection = "Wall Attachment";

        // All Items.
        public static ConfigEntry<bool> FixDroppingAfterPickup { get; private set; }
        public static ConfigEntry<bool> FixDroppingWhileInteracting { get; private set; }
        public static ConfigEntry<bool> FixReachingThroughWalls { get; private set; }

        // Big Items.
        public static ConfigEntry<bool> FixBarrelsAfterDrinking { get; private set; }
        /// <summary>
        /// The setters are private so only the Bind methods assign the entries; the values
        /// themselves can still change while the game runs, for example through the handlers added
        /// at the end of Bind.
        /// </summary>
        public static ConfigEntry<bool> FixBarrelsFromTheCart { get; private set; }
        public static ConfigEntry<bool> FixCarriedItemsVanishing { get; private set; }
        public static ConfigEntry<bool> FixRotationCenter { get; private set; }

        // Boats.
        public static ConfigEntry<bool> FixBilgePumpHandle { get; private set; }
        public static ConfigEntry<bool> FixMooredBoatsComingLoose { get; private set; }
        public static ConfigEntry<bool> FixMooringLineLength { get; private set; }

        // Crates.
        public static ConfigEntry<bool> FixItemsFallingOutOfCrates { get; private set; }
        public static ConfigEntry<bool> FixReachingIntoCrates { get; private set; }
        public static ConfigEntry<bool> FixStovesTakingCrateItems { get; private set; }

        // Fishing.
        public static ConfigEntry<bool> FixFishingRodsTurning { get; private set; }

        // Furniture.
        public static ConfigEntry<bool> FixChartingKitPlacement { get; private set; }
        public static ConfigEntry<bool> FixReachingBehindFurniture { get; private set; }

        // Hooks.
        public static ConfigEntry<bool> FixHungItemFacing { get; private set; }
        public static ConfigEntry<bool> FixHungItemsFalling { get; private set; }

        // Interface.
        public static ConfigEntry<bool> FixFocusClick { get; private set; }
        public static ConfigEntry<bool> FixLeftoverControlsHint { get; private set; }
        public static ConfigEntry<bool> FixStuckClicks { get; private set; }

        // Knives.
        public static ConfigEntry<bool> FixBoatShakingWhenCutting { get; private set; }
        public static ConfigEntry<bool> FixCutPiecePlacement { get; private set; }

        // Maps.
        public static ConfigEntry<bool> FixMapDrawingsDisappearing { get; private set; }

        // Saving and Loading.
        public static ConfigEntry<bool> FixFailedSavesAndLoads { get; private set; }
        public static ConfigEntry<bool> FixMenuIslandsStayingLoaded { get; private set; }

        // Small Items.
        public static ConfigEntry<bool> FixInventoryItemsVanishing { get; private set; }
        public static ConfigEntry<bool> FixSmokeOnItemSpawn { get; private set; }

        // Sound.
        public static ConfigEntry<bool> FixSoundDirection { get; private set; }

        // Trade.
        public static ConfigEntry<bool> FixTradeBookTrading { get; private set; }
        public static ConfigEntry<bool> FixWarehouseYard { get; private set; }

        // Wall Attachment.
        public static ConfigEntry<bool> FixBlockedAttachment { get; private set; }
        public static ConfigEntry<bool> FixPreviewMismatch { get; private set; }
        public static ConfigEntry<bool> FixThrowing { get; private set; }

        /// <summary>
        /// The group methods can run in any order among themselves, but the dependency step must
        /// come last, because it reads and subscribes to three entries that are only non-null once
        /// their groups are bound.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            BindAllItems(config);
            BindBigItems(config);
            BindBoats(config);
            BindCrates(config);
            BindFishing(config);
            BindFurniture(config);
            BindHooks(config);
            BindInterface(config);
            BindKnives(config);
            BindMaps(config);
            BindSavingAndLoading(config);
            BindSmallItems(config);
            BindSound(config);
            BindTrade(config);
            BindWallAttachment(config);
            // Run before BindCrates or BindFurniture, this would dereference null entries and
            // throw.
            KeepFurnitureReachDependentOnCrateFixes();
        }

        private static void BindAllItems(ConfigFile config)
        {
            // Every entry defaults to true, so a new config file has every fix on; the description
            // is written alongside the setting in the config file.
            FixDroppingAfterPickup = config.Bind(AllItemsSection, "Fix dropping after pickup", true,
                new ConfigDescription(
                    "Fixes being unable to drop or throw an item you picked up in front of another one."));
            FixDroppingWhileInteracting = config.Bind(AllItemsSection, "Fix dropping while interacting", true,
                new ConfigDescription(
                    "Fixes dropping the item you hold when an interaction ends, such as climbing a ladder " +
                    "onto a boat or using other items and buttons."));
            FixReachingThroughWalls = config.Bind(AllItemsSection, "Fix reaching through walls", true,
                new ConfigDescription(
                    "Fixes picking up and using items through walls, floors and ceilings on boats."));
        }

        private static void BindBigItems(ConfigFile config)
        {
            // The barrel drinking patches pass this entry to FixGuard.Stop when one of their steps
            // throws.
            FixBarrelsAfterDrinking = config.Bind(BigItemsSection, "Fix barrels after drinking", true,
                new ConfigDescription(
                    "Fixes barrels being held like small items after you drink from them."));
            FixBarrelsFromTheCart = config.Bind(BigItemsSection, "Fix barrels from the cart", true,
                new ConfigDescription(
                    "Fixes barrels taken from the cart, or right-clicked before you pick them up, " +
                    "being held like small items."));
            // Only the description mentions the restart; this class subscribes no change handler
            // to this entry.
            FixCarriedItemsVanishing = config.Bind(BigItemsSection, "Fix carried items vanishing", true,
                new ConfigDescription(
                    "Fixes big items that may vanish in some cases while you carry them. " +
                    "Requires a game restart."));
            FixRotationCenter = config.Bind(BigItemsSection, "Fix rotation center", true,
                new ConfigDescription(
                    "Fixes the rotation point of big items: crates, barrels, furniture and other big " +
                    "items turn around their middle when you rotate them, instead of swinging around " +
                    "a point at their base or edge, and their name and controls hint show at their " +
                    "middle."));
        }

        private static void BindBoats(ConfigFile config)
        {
            FixBilgePumpHandle = config.Bind(BoatsSection, "Fix bilge pump handle", true,
                new ConfigDescription(
                    "Fixes the bilge pump handle breaking when you pause while holding it."));
            FixMooredBoatsComingLoose = config.Bind(BoatsSection, "Fix moored boats coming loose", true,
                new ConfigDescription(
                    "Fixes moored boats coming loose and drifting away after loading a save or " +
                    "coming back to them."));
            FixMooringLineLength = config.Bind(BoatsSection, "Fix mooring line length", true,
                new ConfigDescription(
                    "Fixes mooring lines changing their length after loading a save, pausing or " +
                    "coming back to the boat."));
        }

        private static void BindCrates(ConfigFile config)
        {
            // Turning this off also turns off "Fix reaching behind furniture", through the handler
            // added in KeepFurnitureReachDependentOnCrateFixes.
            FixItemsFallingOutOfCrates = config.Bind(CratesSection, "Fix items falling out of crates", true,
                new ConfigDescription(
                    "Fixes items stored in a crate or other storage ending up outside it or missing " +
                    "from it after loading a save or coming back to your boat."));
            // Like the entry above, turning this off switches furniture reach off, and turning
            // furniture reach on switches this back on.
            FixReachingIntoCrates = config.Bind(CratesSection, "Fix reaching into crates", true,
                new ConfigDescription(
                    "Fixes picking up items stored in a crate or other storage without opening it."));
            FixStovesTakingCrateItems = config.Bind(CratesSection, "Fix stoves taking crate items", true,
                new ConfigDescription(
                    "Fixes food and firewood in an open crate being pulled into a nearby stove or smoker."));
        }

        private static void BindFishing(ConfigFile config)
        {
            FixFishingRodsTurning = config.Bind(FishingSection, "Fix fishing rods turning", true,
                new ConfigDescription(
                    "Fixes fishing rods on hooks or lying around turning out of place when a fish bites."));
        }

        private static void BindFurniture(ConfigFile config)
        {
            FixChartingKitPlacement = config.Bind(FurnitureSection, "Fix charting kit placement", true,
                new ConfigDescription(
                    "Fixes being unable to put the charting kit on tables and other furniture."));
            // The description quotes the two crate settings by their keys, so those quoted strings
            // need to match the keys bound in BindCrates if either is renamed.
            FixReachingBehindFurniture = config.Bind(FurnitureSection, "Fix reaching behind furniture", true,
                new ConfigDescription(
                    "Lets you pick up small items behind or under nailed furniture, such as a cup that " +
                    "fell behind a table or under a bed. Needs \"Fix reaching into crates\" and " +
                    "\"Fix items falling out of crates\" turned on."));
        }

        private static void BindHooks(ConfigFile config)
        {
            FixHungItemFacing = config.Bind(HooksSection, "Fix hung item facing", true,
                new ConfigDescription(
                    "Fixes items hung on hooks slowly turning around when the boat rocks in waves."));
            FixHungItemsFalling = config.Bind(HooksSection, "Fix hung items falling", true,
                new ConfigDescription(
                    "Fixes items falling off hooks after loading a save or coming back to your boat."));
        }

        private static void BindInterface(ConfigFile config)
        {
            FixFocusClick = config.Bind(InterfaceSection, "Fix focus click", true,
                new ConfigDescription(
                    "Fixes the click that switches to the game window acting in game, such as dropping " +
                    "the item you hold."));
            FixLeftoverControlsHint = config.Bind(InterfaceSection, "Fix leftover controls hint", true,
                new ConfigDescription(
                    "Fixes the controls hint of the item you hold, or of the last thing you looked at, " +
                    "showing on a ladder, door or anything else you look at."));
            FixStuckClicks = config.Bind(InterfaceSection, "Fix stuck clicks", true,
                new ConfigDescription(
                    "Fixes the map staying selected after charting, and other items and buttons " +
                    "staying selected after menus, such as a winch after a pause."));
        }

        private static void BindKnives(ConfigFile config)
        {
            FixBoatShakingWhenCutting = config.Bind(KnivesSection, "Fix boat shaking when cutting", true,
                new ConfigDescription(
                    "Fixes the boat shaking with a thud when you cut something lying on it, such as a " +
                    "fish or a barrel."));
            FixCutPiecePlacement = config.Bind(KnivesSection, "Fix cut piece placement", true,
                new ConfigDescription(
                    "Fixes the pieces of a cut item flying apart or falling through the deck."));
        }

        private static void BindMaps(ConfigFile config)
        {
            FixMapDrawingsDisappearing = config.Bind(MapsSection, "Fix map drawings disappearing", true,
                new ConfigDescription(
                    "Fixes drawings disappearing from maps."));
        }

        private static void BindSavingAndLoading(ConfigFile config)
        {
            FixFailedSavesAndLoads = config.Bind(SavingAndLoadingSection, "Fix failed saves and loads", true,
                new ConfigDescription(
                    "Fixes saving silently stopping, and loading getting stuck or duplicating items, " +
                    "when something in the save can't be saved or loaded, such as an item or boat " +
                    "from a mod you removed."));
            FixMenuIslandsStayingLoaded = config.Bind(SavingAndLoadingSection, "Fix menu islands staying loaded",
                true,
                new ConfigDescription(
                    "Fixes the islands shown in the main menu staying loaded while a save loads: " +
                    "unloading them early lightens the end of loading and removes sounds you can't hear."));
        }

        private static void BindSmallItems(ConfigFile config)
        {
            FixInventoryItemsVanishing = config.Bind(SmallItemsSection, "Fix inventory items vanishing", true,
                new ConfigDescription(
                    "Fixes items in your inventory vanishing when you sail away from an island where " +
                    "you picked them up."));
            FixSmokeOnItemSpawn = config.Bind(SmallItemsSection, "Fix smoke on item spawn", true,
                new ConfigDescription(
                    "Fixes food, pipes, pots and kettles giving off a puff of smoke when they appear, " +
                    "such as in shops or after loading a save."));
        }

        private static void BindSound(ConfigFile config)
        {
            FixSoundDirection = config.Bind(SoundSection, "Fix sound direction", true,
                new ConfigDescription(
                    "Fixes footsteps and other sounds near you coming from one side after loading a " +
                    "save. Requires a game restart."));
        }

        private static void BindTrade(ConfigFile config)
        {
            FixTradeBookTrading = config.Bind(TradeSection, "Fix trade book trading", true,
                new ConfigDescription(
                    "Fixes buying or selling through the trade book only changing the price at a port " +
                    "whose price data in the save is broken."));
            FixWarehouseYard = config.Bind(TradeSection, "Fix warehouse yard", true,
                new ConfigDescription(
                    "Fixes the trade book showing the wrong goods in the warehouse yard and failing " +
                    "when you sell them."));
        }

        private static void BindWallAttachment(ConfigFile config)
        {
            FixBlockedAttachment = config.Bind(WallAttachmentSection, "Fix blocked attachment", true,
                new ConfigDescription(
                    "Fixes items that attach to walls refusing to go on a free spot of a wall when the " +
                    "item in your hand touches something."));
            FixPreviewMismatch = config.Bind(WallAttachmentSection, "Fix preview mismatch", true,
                new ConfigDescription(
                    "Fixes the preview of items that attach to walls jittering and showing a different " +
                    "spot than the one they attach to on a moving boat."));
            FixThrowing = config.Bind(WallAttachmentSection, "Fix throwing", true,
                new ConfigDescription(
                    "Fixes items that attach to walls being hung on a wall instead of thrown when you " +
                    "press the throw button."));
        }

        /// <summary>
        /// Enforces the rule that furniture reach is on only while both crate fixes are on. The
        /// first call corrects a loaded config that breaks the rule. The crate handlers can only
        /// turn furniture reach off. The furniture handler goes the other way and enables the crate
        /// fixes instead of refusing the change. Example: with all three on, turning reaching into
        /// crates off fires its handler, and furniture reach becomes false.
        /// </summary>
        private static void KeepFurnitureReachDependentOnCrateFixes()
        {
            DisableFurnitureReachWithoutCrateFixes();

            // These handlers check only when their crate fix is turned off; turning one on cannot
            // break the rule, and the furniture handler below turns the two on one after the other.
            FixReachingIntoCrates.SettingChanged +=
                (sender, args) => { if (!FixReachingIntoCrates.Value) DisableFurnitureReachWithoutCrateFixes(); };
            FixItemsFallingOutOfCrates.SettingChanged +=
                (sender, args) => { if (!FixItemsFallingOutOfCrates.Value) DisableFurnitureReachWithoutCrateFixes(); };
            FixReachingBehindFurniture.SettingChanged += (sender, args) =>
            {
                // Turning furniture reach off needs nothing from the crate fixes, so only a change
                // to true is handled.
                if (!FixReachingBehindFurniture.Value)
                {
                    return;
                }

                // Each crate fix is assigned only when it is off, so a setting that is already on
                // is left untouched.
                if (!FixReachingIntoCrates.Value)
                {
                    // Changing Value raises this entry's SettingChanged as well; its own handler
                    // sees the fix on and leaves furniture reach as it is.
                    FixReachingIntoCrates.Value = true;
                }

                if (!FixItemsFallingOutOfCrates.Value)
                {
                    FixItemsFallingOutOfCrates.Value = true;
                }
            };
        }

        /// <summary>
        /// Switches furniture reach off when it is on and at least one crate fix is off, and leaves
        /// all three values alone in every other case. Example: furniture true, reaching into
        /// crates true, items falling false gives true &amp;&amp; (false || true), so furniture
        /// reach becomes false.
        /// </summary>
        private static void DisableFurnitureReachWithoutCrateFixes()
        {
            if (FixReachingBehindFurniture.Value && (!FixReachingIntoCrates.Value || !FixItemsFallingOutOfCrates.Value))
            {
                // Assigning false raises this entry's SettingChanged; its handler returns at once
                // because the value is now false.
                FixReachingBehindFurniture.Value = false;
            }
        }
    }
}
