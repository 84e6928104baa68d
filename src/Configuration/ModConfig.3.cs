/*
 * Binds eighteen BepInEx on/off settings, each on by default, under named sections of the config
 * file, and keeps the resulting entries in static properties that the patches read at run time.
 * Bind must run once before any property is read, since every property stays null until then. As
 * its last step, Bind ties "Fix reaching behind furniture" to "Fix reaching into crates". The
 * furniture setting can then stay on only while the crate setting is on, both for the saved values
 * and whenever either one is changed later.
 */
using BepInEx.Configuration;

namespace ZenraVo.Configuration
{
    internal static class ModConfig
    {
        /// <summary>
        /// The setters are private, so only Bind assigns these entries. Patches read each entry's
        /// Value when they check it, not a copy taken at startup.
        /// </summary>
        public static ConfigEntry<bool> FixRotationCenter { get; private set; }
        public static ConfigEntry<bool> FixMapDrawingsDisappearing { get; private set; }
        public static ConfigEntry<bool> FixBarrelsAfterDrinking { get; private set; }
        public static ConfigEntry<bool> FixBilgePumpHandle { get; private set; }
        public static ConfigEntry<bool> FixDroppingAfterPickup { get; private set; }
        public static ConfigEntry<bool> FixDroppingWhileInteracting { get; private set; }
        public static ConfigEntry<bool> FixReachingIntoCrates { get; private set; }
        public static ConfigEntry<bool> FixReachingThroughWalls { get; private set; }
        public static ConfigEntry<bool> FixReachingBehindFurniture { get; private set; }
        public static ConfigEntry<bool> FixStuckClicks { get; private set; }
        public static ConfigEntry<bool> FixChartingKitPlacement { get; private set; }
        public static ConfigEntry<bool> FixHungItemFacing { get; private set; }
        public static ConfigEntry<bool> FixHungItemsFalling { get; private set; }
        public static ConfigEntry<bool> FixFocusClick { get; private set; }
        public static ConfigEntry<bool> FixBoatShakingWhenCutting { get; private set; }
        public static ConfigEntry<bool> FixCutPiecePlacement { get; private set; }
        public static ConfigEntry<bool> FixMooredBoatsComingLoose { get; private set; }
        public static ConfigEntry<bool> FixMooringLineLength { get; private set; }

        /// <summary>
        /// These strings are the section headings in the config file, and several entries share one
        /// (All Items, for example, holds three). BepInEx stores each value under its section and
        /// key, so renaming a section or key string starts a fresh entry with its default. The
        /// user's saved choice under the old name is then ignored.
        /// </summary>
        private const string AllItemsSection = "All Items";
        private const string CratesSection = "Crates";
        private const string BigItemsSection = "Big Items";
        private const string FurnitureSection = "Furniture";
        private const string HooksSection = "Hooks";
        private const string KnivesSection = "Knives";
        private const string MapsSection = "Maps";
        private const string BoatsSection = "Boats";
        private const string InterfaceSection = "Interface";

        /// <summary>
        /// Each config.Bind call loads the entry stored under its section and key, or creates it
        /// with the default true when the file has no value yet. The dependency wiring runs at the
        /// end because it reads both reach entries and subscribes to them, which needs them already
        /// assigned.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            FixRotationCenter = config.Bind(
                BigItemsSection,
                "Fix rotation center",
                true,
                new ConfigDescription(
                    "Fixes the rotation point of big items: crates, barrels, furniture and other big items "
                        + "turn around their middle when you rotate them, instead of swinging around a point at their base or edge."
                )
            );

            FixMapDrawingsDisappearing = config.Bind(
                MapsSection,
                "Fix map drawings disappearing",
                true,
                new ConfigDescription(
                    "Fixes drawings disappearing from maps."
                )
            );

            FixBarrelsAfterDrinking = config.Bind(
                BigItemsSection,
                "Fix barrels after drinking",
                true,
                new ConfigDescription(
                    "Fixes barrels being held like small items after you drink from them."
                )
            );

            FixBilgePumpHandle = config.Bind(
                BoatsSection,
                "Fix bilge pump handle",
                true,
                new ConfigDescription(
                    "Fixes the bilge pump handle breaking when you pause while holding it."
                )
            );

            FixDroppingAfterPickup = config.Bind(
                AllItemsSection,
                "Fix dropping after pickup",
                true,
                new ConfigDescription(
                    "Fixes being unable to drop or throw an item you picked up in front of another one."
                )
            );

            FixDroppingWhileInteracting = config.Bind(
                AllItemsSection,
                "Fix dropping while interacting",
                true,
                new ConfigDescription(
                    "Fixes dropping the item you hold when an interaction ends, such as climbing a ladder onto a boat or using other items and buttons."
                )
            );

            FixReachingIntoCrates = config.Bind(
                CratesSection,
                "Fix reaching into crates",
                true,
                new ConfigDescription(
                    "Fixes picking up items stored in a crate or other storage without opening it."
                )
            );

            FixReachingThroughWalls = config.Bind(
                AllItemsSection,
                "Fix reaching through walls",
                true,
                new ConfigDescription(
                    "Fixes picking up and using items through walls, floors and ceilings on boats."
                )
            );

            // The dependency stated in this description is enforced by
            // KeepFurnitureReachDependentOnStoredItems, not by BepInEx itself.
            FixReachingBehindFurniture = config.Bind(
                FurnitureSection,
                "Fix reaching behind furniture",
                true,
                new ConfigDescription(
                    "Lets you pick up small items behind or under nailed furniture, such as a cup that fell behind a table or under a bed. "
                        + "Needs \"Fix reaching into crates\" turned on."
                )
            );

            FixStuckClicks = config.Bind(
                InterfaceSection,
                "Fix stuck clicks",
                true,
                new ConfigDescription(
                    "Fixes the map staying selected after charting, and other items and buttons staying selected after menus, such as a winch after a pause."
                )
            );

            FixChartingKitPlacement = config.Bind(
                FurnitureSection,
                "Fix charting kit placement",
                true,
                new ConfigDescription(
                    "Fixes being unable to put the charting kit on tables and other furniture."
                )
            );

            FixHungItemFacing = config.Bind(
                HooksSection,
                "Fix hung item facing",
                true,
                new ConfigDescription(
                    "Fixes items hung on hooks slowly turning around when the boat rocks in waves."
                )
            );

            FixHungItemsFalling = config.Bind(
                HooksSection,
                "Fix hung items falling",
                true,
                new ConfigDescription(
                    "Fixes items falling off hooks after loading a save or coming back to your boat."
                )
            );

            FixFocusClick = config.Bind(
                InterfaceSection,
                "Fix focus click",
                true,
                new ConfigDescription(
                    "Fixes the click that switches to the game window acting in game, such as dropping the item you hold."
                )
            );

            FixBoatShakingWhenCutting = config.Bind(
                KnivesSection,
                "Fix boat shaking when cutting",
                true,
                new ConfigDescription(
                    "Fixes the boat shaking with a thud when you cut something lying on it, such as a fish or a barrel."
                )
            );

            FixCutPiecePlacement = config.Bind(
                KnivesSection,
                "Fix cut piece placement",
                true,
                new ConfigDescription(
                    "Fixes the pieces of a cut item flying apart or falling through the deck."
                )
            );

            FixMooredBoatsComingLoose = config.Bind(
                BoatsSection,
                "Fix moored boats coming loose",
                true,
                new ConfigDescription(
                    "Fixes moored boats coming loose and drifting away after loading a save or coming back to them."
                )
            );

            FixMooringLineLength = config.Bind(
                BoatsSection,
                "Fix mooring line length",
                true,
                new ConfigDescription(
                    "Fixes mooring lines changing their length after loading a save, pausing or coming back to the boat."
                )
            );

            // Must stay after both FixReachingIntoCrates and FixReachingBehindFurniture are bound.
            // Both are still null before that, and the wiring would fail on them.
            KeepFurnitureReachDependentOnStoredItems();
        }

        /// <summary>
        /// First corrects the saved values, then keeps them consistent through two handlers.
        /// Turning crates off also turns furniture off. Turning furniture on while crates is off
        /// turns crates back on instead of refusing. For example, with crates false, setting
        /// furniture to true sets crates to true. That fires the crates handler, which finds crates
        /// true and changes nothing, so the two handlers do not loop.
        /// </summary>
        private static void KeepFurnitureReachDependentOnStoredItems()
        {
            // The handlers are attached only after the values were loaded, so they never saw a
            // saved pair of crates off and furniture on. This call fixes that pair at startup.
            DisableFurnitureReachWithoutStoredItemsFix();

            FixReachingIntoCrates.SettingChanged += delegate
            {
                DisableFurnitureReachWithoutStoredItemsFix();
            };

            FixReachingBehindFurniture.SettingChanged += delegate
            {
                // Only the one inconsistent combination is acted on. Turning furniture off, or
                // turning it on while crates is already on, leaves crates as it is.
                if (FixReachingBehindFurniture.Value && !FixReachingIntoCrates.Value)
                {
                    FixReachingIntoCrates.Value = true;
                }
            };
        }

        private static void DisableFurnitureReachWithoutStoredItemsFix()
        {
            // Furniture is set to false only when crates is off and furniture is on. Every other
            // combination is already allowed and is left alone.
            if (!FixReachingIntoCrates.Value && FixReachingBehindFurniture.Value)
            {
                FixReachingBehindFurniture.Value = false;
            }
        }
    }
}
