/*
 * Gives access to ShipItem's private inRangeOfWall flag through a field reference looked up once
 * when the class loads. IsSupported is false when the field is missing or is not a bool. Callers
 * must check it first, because the other methods call the reference without a null check.
 */
using HarmonyLib;

namespace ZenraVo.Runtime
{
    internal static class WallAttachment
    {
        private static readonly AccessTools.FieldRef<ShipItem, bool> InRangeOfWall = FindInRangeOfWall();

        public static bool IsSupported
        {
            get { return InRangeOfWall != null; }
        }

        public static bool IsInRangeOfWall(ShipItem item)
        {
            return InRangeOfWall(item);
        }

        public static void ClearWallSpot(ShipItem item)
        {
            InRangeOfWall(item) = false;
        }

        private static AccessTools.FieldRef<ShipItem, bool> FindInRangeOfWall()
        {
            var field = AccessTools.Field(typeof(ShipItem), "inRangeOfWall");
            if (field == null || field.FieldType != typeof(bool))
            {
                return null;
            }

            return AccessTools.FieldRefAccess<ShipItem, bool>(field);
        }
    }
}
