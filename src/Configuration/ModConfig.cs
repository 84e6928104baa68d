/*
 * Declares every switch of the mod as a BepInEx config entry and creates them all in one pass from
 * Bind. Each property stays null until its section method assigns it, so Bind has to run before
 * anything reads an option. Each Bind method for a section creates that section's entries with
 * their defaults and descriptions. Some sections then hand renamed or dropped keys from older
 * settings files to LegacyConfig, right after the entry they belong to exists. Last, the furniture
 * reach entry is tied to the crates entry, so reach can only stay on while the crates fix is on.
 */
using BepInEx.Configuration;

namespace ZenraVo.Configuration {
	// These are all of the configurable options.
	internal static class ModConfig {
		// The display names for the sections in the config file.
		private const string AllItemsSection = "All Items";
		/// <summary>
		/// These strings become the section headers in the settings file, and an entry is found by
		/// its section and key together. Renaming a section therefore makes every option in it come
		/// back at its default, and the old values are left behind under the old header.
		/// </summary>
		private const string BigItemsSection = "Big Items";
		private const string BoatsSection = "Boats";
		private const string CratesSection = "Crates";
		private const string CuttingSection = "Cutting and Chopping";
		private const string FishingSection = "Fishing";
		private const string FurnitureSection = "Furniture";
		private const string HooksSection = "Hooks";
		private const string InterfaceSection = "Interface";
		/// <summary>
		/// No entry is bound in this section. It only names the section that holds the old keys,
		/// which the two cutting and chopping options pass to CarryOver.
		/// </summary>
		private const string LegacyKnivesSection = "Knives";
		private const string MapsSection = "Maps";
		private const string SavingAndLoadingSection = "Saving and Loading";
		private const string SmallItemsSection = "Small Items";
		/// <summary>
		/// No entry is bound here either. RemoveSound uses it only to name the key it hands to
		/// LegacyConfig.Remove.
		/// </summary>
		private const string SoundSection = "Sound";
		private const string TradeSection = "Trade";
		private const string WallAttachmentSection = "Wall Attachment";

		// The configurable options.
		#region Options
		public static ConfigEntry<AimingFixMode> FixAimingOnMovingBoats { get; private set; }
		public static ConfigEntry<bool> FixDroppingAfterPickup { get; private set; }
		public static ConfigEntry<bool> FixDroppingInMenus { get; private set; }
		public static ConfigEntry<bool> FixDroppingWhileInteracting { get; private set; }
		public static ConfigEntry<bool> FixReachingThroughWalls { get; private set; }
		public static ConfigEntry<bool> FixThrowing { get; private set; }

		public static ConfigEntry<bool> FixBarrelsAfterDrinking { get; private set; }
		public static ConfigEntry<bool> FixBarrelsFromTheCart { get; private set; }
		public static ConfigEntry<bool> FixCarriedItemsVanishing { get; private set; }
		public static ConfigEntry<bool> FixRotationCenter { get; private set; }

		public static ConfigEntry<bool> FixBilgePumpHandle { get; private set; }
		public static ConfigEntry<bool> FixMooredBoatsComingLoose { get; private set; }
		public static ConfigEntry<bool> FixMooringLineLength { get; private set; }

		public static ConfigEntry<bool> FixItemsFallingOutOfCrates { get; private set; }
		public static ConfigEntry<bool> FixStovesTakingCrateItems { get; private set; }

		public static ConfigEntry<bool> FixFishingRodsTurning { get; private set; }

		public static ConfigEntry<bool> FixChartingKitPlacement { get; private set; }
		public static ConfigEntry<bool> FixPlacementJitter { get; private set; }
		public static ConfigEntry<bool> FixReachingBehindFurniture { get; private set; }

		public static ConfigEntry<bool> FixHungItemFacing { get; private set; }
		public static ConfigEntry<bool> FixHungItemsFalling { get; private set; }
		public static ConfigEntry<bool> FixStovesTakingHungItems { get; private set; }

		public static ConfigEntry<bool> FixFocusClick { get; private set; }
		public static ConfigEntry<bool> FixHeldItemTurningInMenus { get; private set; }
		public static ConfigEntry<bool> FixLeftoverControlsHint { get; private set; }
		public static ConfigEntry<bool> FixStuckClicks { get; private set; }

		public static ConfigEntry<bool> FixBoatShaking { get; private set; }
		public static ConfigEntry<bool> FixPiecePlacement { get; private set; }

		public static ConfigEntry<bool> FixMapDrawingsDisappearing { get; private set; }

		public static ConfigEntry<bool> FixFailedLoads { get; private set; }
		public static ConfigEntry<bool> FixFailedSaves { get; private set; }
		public static ConfigEntry<bool> FixMenuIslandsStayingLoaded { get; private set; }
		public static ConfigEntry<bool> SkipRepairDialog { get; private set; }

		public static ConfigEntry<bool> FixInventoryItemsVanishing { get; private set; }
		public static ConfigEntry<bool> FixSmokeOnItemSpawn { get; private set; }

		public static ConfigEntry<bool> FixTradeBookTrading { get; private set; }
		public static ConfigEntry<bool> FixWarehouseYard { get; private set; }

		public static ConfigEntry<bool> FixBlockedAttachment { get; private set; }
		public static ConfigEntry<bool> FixPreviewMismatch { get; private set; }
		#endregion

		// Binds the options.
		public static void Bind(ConfigFile config) {
			// Every section method assigns the properties of its section. Until this call returns,
			// each of them is null, and reading .Value from any of them throws.
			BindAllItems(config);

			BindBigItems(config);

			BindBoats(config);

			BindCrates(config);

			BindCuttingAndChopping(config);

			BindFishing(config);

			BindFurniture(config);

			BindHooks(config);

			BindInterface(config);

			BindMaps(config);

			BindSavingAndLoading(config);

			BindSmallItems(config);

			// Binds nothing, although it sits among the bind calls. It only passes one old key to
			// LegacyConfig.Remove.
			RemoveSound(config);

			BindTrade(config);

			BindWallAttachment(config);

			// Must stay after BindCrates and BindFurniture, because it reads both entries and
			// subscribes to both. Called any earlier, it would find them null and throw.
			KeepFurnitureReachDependentOnCrateFix();
		}

		// Binds the options that apply to all items.
		private static void BindAllItems(ConfigFile config) {
			// Bind returns the entry holding the value read from the file, or the default given
			// here when the key is missing. This is the only entry that isn't a bool: it takes an
			// AimingFixMode, and its Off member is how this fix is switched off.
			FixAimingOnMovingBoats = config.Bind(AllItemsSection,
				"Fix aiming on moving boats", AimingFixMode.RayCorrection,
				new ConfigDescription("Fixes the look ray missing the item you look at on a moving boat, or picking the item next to it. If aiming still misses with \"Ray correction\", try \"Body correction\", which costs a little more performance."));

			FixDroppingAfterPickup = config.Bind(AllItemsSection,
				"Fix dropping after pickup",
				true,
				new ConfigDescription("Fixes being unable to drop or throw an item you picked up in front of another one."));

			FixDroppingInMenus = config.Bind(AllItemsSection,
				"Fix dropping in menus",
				true,
				new ConfigDescription("Fixes the item you hold falling when you click a button in a menu, e.g. the inventory or the trade book."));

			FixDroppingWhileInteracting = config.Bind(AllItemsSection,
				"Fix dropping while interacting",
				true,
				new ConfigDescription("Fixes dropping the item you hold when an interaction ends, such as climbing a ladder onto a boat or using other items and buttons."));

			FixReachingThroughWalls = config.Bind(AllItemsSection,
				"Fix reaching through walls",
				true,
				new ConfigDescription("Fixes picking up and using items through walls, floors and ceilings on boats."));

			FixThrowing = config.Bind(AllItemsSection,
				"Fix throwing",
				true,
				new ConfigDescription("Fixes the throw button not throwing the item you hold while you look at something you can use."));
			// Runs after the Bind above because it needs the new entry. The old key it names sits
			// under the Wall Attachment section, while the option itself now lives in All Items.
			LegacyConfig.CarryOver(config, new ConfigDefinition(WallAttachmentSection, "Fix throwing"), FixThrowing);
		}

		// Binds the options that apply to big items.
		private static void BindBigItems(ConfigFile config) {
			FixBarrelsAfterDrinking = config.Bind(BigItemsSection,
				"Fix barrels after drinking",
				true,
				new ConfigDescription("Fixes barrels being held like small items after you drink from them."));

			FixBarrelsFromTheCart = config.Bind(BigItemsSection,
				"Fix barrels from the cart",
				true,
				new ConfigDescription("Fixes barrels taken from the cart, or right-clicked before you pick them up, being held like small items."));

			FixCarriedItemsVanishing = config.Bind(BigItemsSection,
				"Fix carried items vanishing",
				true,
				new ConfigDescription("Fixes big items that may vanish in some cases while you carry them. Requires a game restart."));

			FixRotationCenter = config.Bind(BigItemsSection,
				"Fix rotation center",
				true,
				new ConfigDescription("Fixes the rotation point of big items: crates, barrels, furniture and other big items turn around their middle when you rotate them, instead of swinging around a point at their base or edge, and their name and controls hint show at their middle."));
		}

		// Binds the options that apply to boats.
		private static void BindBoats(ConfigFile config) {
			FixBilgePumpHandle = config.Bind(BoatsSection,
				"Fix bilge pump handle",
				true,
				new ConfigDescription("Fixes the bilge pump handle breaking when you pause while holding it."));

			FixMooredBoatsComingLoose = config.Bind(BoatsSection,
				"Fix moored boats coming loose",
				true,
				new ConfigDescription("Fixes moored boats coming loose and drifting away after loading a save or coming back to them."));

			FixMooringLineLength = config.Bind(BoatsSection,
				"Fix mooring line length",
				true,
				new ConfigDescription("Fixes mooring lines changing their length after loading a save, pausing or coming back to the boat."));
		}

		// Binds the options that apply to crates.
		private static void BindCrates(ConfigFile config) {
			FixItemsFallingOutOfCrates = config.Bind(CratesSection,
				"Fix items falling out of crates",
				true,
				new ConfigDescription("Fixes items stored in a crate or other storage ending up outside it or missing from it after loading a save or coming back to your boat."));

			// Unlike CarryOver, this call is given only the old definition and no new entry to
			// pass a value to.
			LegacyConfig.Remove(config,
				new ConfigDefinition(CratesSection, "Fix reaching into crates"));

			FixStovesTakingCrateItems = config.Bind(CratesSection,
				"Fix stoves taking crate items",
				true,
				new ConfigDescription("Fixes food and firewood in an open crate being pulled into a nearby stove or smoker."));
		}

		// Binds the options that apply to cutting and chopping.
		private static void BindCuttingAndChopping(ConfigFile config) {
			FixBoatShaking = config.Bind(CuttingSection,
				"Fix boat shaking",
				true,
				new ConfigDescription("Fixes the boat shaking with a thud when you chop a shelf or a drying rack lying on it."));
			// The old key sits in the Knives section under a different name from the new option.
			// That is why the full old definition is spelled out here and again for piece
			// placement below.
			LegacyConfig.CarryOver(config, new ConfigDefinition(LegacyKnivesSection, "Fix boat shaking when cutting"), FixBoatShaking);

			FixPiecePlacement = config.Bind(CuttingSection,
				"Fix piece placement",
				true,
				new ConfigDescription("Fixes the pieces of a cut or chopped item flying apart or falling through the deck."));
			LegacyConfig.CarryOver(config, new ConfigDefinition(LegacyKnivesSection, "Fix cut piece placement"), FixPiecePlacement);
		}

		// Binds the options that apply to fishing.
		private static void BindFishing(ConfigFile config) {
			FixFishingRodsTurning = config.Bind(FishingSection,
				"Fix fishing rods turning",
				true,
				new ConfigDescription("Fixes fishing rods on hooks or lying around turning out of place when a fish bites."));
		}

		// Binds the options that apply to furniture.
		private static void BindFurniture(ConfigFile config) {
			FixChartingKitPlacement = config.Bind(FurnitureSection,
				"Fix charting kit placement",
				true,
				new ConfigDescription("Fixes being unable to put the charting kit on tables and other furniture."));

			FixPlacementJitter = config.Bind(FurnitureSection,
				"Fix placement jitter",
				true,
				new ConfigDescription("Fixes the look ray hitting the parts of the item you hold, which makes the item jitter when you place it on furniture and blocks what you look at behind it."));

			// The default of true only holds while the crates option is on. If the file has crates
			// off, KeepFurnitureReachDependentOnCrateFix switches this off as soon as Bind ends.
			FixReachingBehindFurniture = config.Bind(FurnitureSection,
				"Fix reaching behind furniture",
				true,
				new ConfigDescription("Lets you pick up small items behind or under nailed furniture, such as a cup that fell behind a table or under a bed. Needs \"Fix items falling out of crates\" turned on."));
		}

		// Binds the options that apply to hooks.
		private static void BindHooks(ConfigFile config) {
			FixHungItemFacing = config.Bind(HooksSection,
				"Fix hung item facing",
				true,
				new ConfigDescription("Fixes items hung on hooks slowly turning around when the boat rocks in waves."));

			FixHungItemsFalling = config.Bind(HooksSection,
				"Fix hung items falling",
				true,
				new ConfigDescription("Fixes items falling off hooks after loading a save or coming back to your boat."));

			FixStovesTakingHungItems = config.Bind(HooksSection,
				"Fix stoves taking hung items",
				true,
				new ConfigDescription("Fixes pots, kettles and other items hung above a stove or smoker being pulled into it while you sleep."));
		}

		// Binds the options that apply to the interface.
		private static void BindInterface(ConfigFile config) {
			FixFocusClick = config.Bind(InterfaceSection,
				"Fix focus click",
				true,
				new ConfigDescription("Fixes the click that switches to the game window acting in game, such as dropping the item you hold."));

			FixHeldItemTurningInMenus = config.Bind(InterfaceSection,
				"Fix held item turning in menus",
				true,
				new ConfigDescription("Fixes the scroll wheel turning or moving the item you hold while you are in a menu or the map view."));

			FixLeftoverControlsHint = config.Bind(InterfaceSection,
				"Fix leftover controls hint",
				true,
				new ConfigDescription("Fixes the controls hint of the item you hold, or of the last thing you looked at, showing on a ladder, door or anything else you look at."));

			FixStuckClicks = config.Bind(InterfaceSection,
				"Fix stuck clicks",
				true,
				new ConfigDescription("Fixes the map staying selected after charting, and other items and buttons staying selected after menus, such as a winch after a pause."));
		}

		// Binds the options that apply to maps.
		private static void BindMaps(ConfigFile config) {
			FixMapDrawingsDisappearing = config.Bind(MapsSection,
				"Fix map drawings disappearing",
				true,
				new ConfigDescription("Fixes drawings disappearing from maps."));
		}

		// Binds the options that apply to saving and loading.
		private static void BindSavingAndLoading(ConfigFile config) {
			FixFailedLoads = config.Bind(SavingAndLoadingSection,
				"Fix failed loads",
				true,
				new ConfigDescription("Fixes loading getting stuck or duplicating items when something in the save can't be loaded."));
			// The old key named both loads and saves, but it is carried over only into
			// FixFailedLoads. FixFailedSaves below gets no CarryOver and starts from its own
			// default.
			LegacyConfig.CarryOver(config, new ConfigDefinition(SavingAndLoadingSection, "Fix failed saves and loads"), FixFailedLoads);

			FixFailedSaves = config.Bind(SavingAndLoadingSection,
				"Fix failed saves",
				true,
				new ConfigDescription("Fixes saving silently stopping when an item can't be saved."));

			FixMenuIslandsStayingLoaded = config.Bind(SavingAndLoadingSection,
				"Fix menu islands staying loaded",
				true,
				new ConfigDescription("Fixes the islands shown in the main menu staying loaded while a save loads: unloading them early lightens the end of loading and removes sounds you can't hear."));

			// This is the only bool whose default is false. The repair dialog keeps showing unless
			// a player switches this on.
			SkipRepairDialog = config.Bind(SavingAndLoadingSection,
				"Skip repair dialog",
				false,
				new ConfigDescription("Turns off the warning dialog about broken data removed from the save, and shows only a notification of what was removed. Needs \"Fix failed loads\" turned on."));
		}

		// Binds the options that apply to small items.
		private static void BindSmallItems(ConfigFile config) {
			FixInventoryItemsVanishing = config.Bind(SmallItemsSection,
				"Fix inventory items vanishing",
				true,
				new ConfigDescription("Fixes items in your inventory vanishing when you sail away from an island where you picked them up."));

			FixSmokeOnItemSpawn = config.Bind(SmallItemsSection,
				"Fix smoke on item spawn",
				true,
				new ConfigDescription("Fixes food, pipes, pots and kettles giving off a puff of smoke when they appear, such as in shops or after loading a save."));
		}

		// Removes the sound section, whose fix was removed.
		private static void RemoveSound(ConfigFile config) {
			LegacyConfig.Remove(config, new ConfigDefinition(SoundSection, "Fix sound direction"));
		}

		// Binds the options that apply to trade.
		private static void BindTrade(ConfigFile config) {
			FixTradeBookTrading = config.Bind(TradeSection,
				"Fix trade book trading",
				true,
				new ConfigDescription("Fixes buying or selling through the trade book only changing the price at a port whose price data in the save is broken."));

			FixWarehouseYard = config.Bind(TradeSection,
				"Fix warehouse yard",
				true,
				new ConfigDescription("Fixes the trade book showing the wrong goods in the warehouse yard and failing when you sell them."));
		}

		// Binds the options that apply to wall attachment.
		private static void BindWallAttachment(ConfigFile config) {
			FixBlockedAttachment = config.Bind(WallAttachmentSection,
				"Fix blocked attachment",
				true,
				new ConfigDescription("Fixes items that attach to walls refusing to go on a free spot of a wall when the item in your hand touches something."));

			FixPreviewMismatch = config.Bind(WallAttachmentSection,
				"Fix preview mismatch",
				true,
				new ConfigDescription("Fixes the preview of items that attach to walls jittering and showing a different spot than the one they attach to on a moving boat."));
		}

		// Keeps reaching behind furniture tied to the crates fix, its prerequisite.
		private static void KeepFurnitureReachDependentOnCrateFix() {
			// Runs once before either handler is attached. For example, a file with reach set to
			// true and crates set to false loads with reach turned back to false.
			DisableFurnitureReachWithoutCrateFix();

			// Turning crates off while reach is on sets reach to false. That change raises reach's
			// own SettingChanged, whose handler sees reach off and does nothing, so the two
			// handlers never loop.
			FixItemsFallingOutOfCrates.SettingChanged += (sender, args) => DisableFurnitureReachWithoutCrateFix();

			// Turning reach on while crates is off switches crates on rather than refusing the
			// change. The crates handler then fires, finds crates on and leaves reach as it is.
			// Turning reach off does nothing here.
			FixReachingBehindFurniture.SettingChanged += (sender, args) => {
				if (FixReachingBehindFurniture.Value && !FixItemsFallingOutOfCrates.Value) {
					FixItemsFallingOutOfCrates.Value = true;
				}
			};
		}

		// Stops the items behind furniture fix while the crates fix is off, which is its prerequisite.
		private static void DisableFurnitureReachWithoutCrateFix() {
			// Does nothing when reach is already off or crates is on. Assigning Value raises
			// SettingChanged only when the new value differs from the current one.
			if (FixReachingBehindFurniture.Value && !FixItemsFallingOutOfCrates.Value) {
				FixReachingBehindFurniture.Value = false;
			}
		}
	}
}
