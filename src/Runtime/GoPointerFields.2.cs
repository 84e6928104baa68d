/*
 * Binds three private GoPointer fields by name into field references when the class loads. Each
 * reference is null when its field is missing or has another type, and AreFound reports whether
 * all three bound.
 */
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// The pointer's private item offsets, found by name.
    /// </summary>
    internal static class GoPointerFields
    {
        public static readonly AccessTools.FieldRef<GoPointer, Vector3> BigItemLocalPos =
            Find<Vector3>("bigItemLocalPos");

        public static readonly AccessTools.FieldRef<GoPointer, Vector3> DecolLocalPos =
            Find<Vector3>("decolLocalPos");

        public static readonly AccessTools.FieldRef<GoPointer, Quaternion> BigItemLocalRot =
            Find<Quaternion>("bigItemLocalRot");

        public static bool AreFound => BigItemLocalPos != null && DecolLocalPos != null && BigItemLocalRot != null;

        private static AccessTools.FieldRef<GoPointer, T> Find<T>(string name)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            // The exact type check keeps a field reference from being made for a mismatched field.
            return field != null && field.FieldType == typeof(T) ? AccessTools.FieldRefAccess<GoPointer, T>(field) : null;
        }
    }
}
