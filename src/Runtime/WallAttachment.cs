/*
 * Reads and clears the game's private inRangeOfWall flag on a ShipItem through a field reference
 * that Harmony builds once, when the class is first used.
 */
using HarmonyLib;

namespace ZenraVo.Runtime
{
    // Whether an item was put into a wall.
    internal static class WallAttachment
    {
        // The game's private flag for an item near a wall.
        private static readonly AccessTools.FieldRef<ShipItem, bool> InRangeOfWall = FindInRangeOfWall();

        // Absent where `inRangeOfWall` is not there.
        public static bool IsSupported
        {
            get { return InRangeOfWall != null; }
        }

        public static bool IsInRangeOfWall(ShipItem item)
        {
            // Needs IsSupported to be true, since the reference is null otherwise.
            return InRangeOfWall(item);
        }

        public static void ClearWallSpot(ShipItem item)
        {
            InRangeOfWall(item) = false;
        }

        private static AccessTools.FieldRef<ShipItem, bool> FindInRangeOfWall()
        {
            System.Reflection.FieldInfo field = AccessTools.Field(typeof(ShipItem), "inRangeOfWall");
            // The reference is built only when the field exists and is a bool; otherwise it stays
            // null.
            return field != null && field.FieldType == typeof(bool)
                ? AccessTools.FieldRefAccess<ShipItem, bool>(field)
                : null;
        }
    }
}
