/*
 * Each accessor is bound once, by field name and exact field type. A renamed or retyped field
 * leaves that accessor null, and callers use AreFound to check that all three can be invoked
 * before reading or writing through them.
 */
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Reads and writes GoPointer's own fields that the game doesn't expose
    /// through properties: the pose it bases held items' transforms on.
    /// </summary>
    internal static class GoPointerFields
    {
        public static readonly AccessTools.FieldRef<GoPointer, Vector3> BigItemLocalPos = Find<Vector3>("bigItemLocalPos");
        public static readonly AccessTools.FieldRef<GoPointer, Vector3> DecolLocalPos = Find<Vector3>("decolLocalPos");
        public static readonly AccessTools.FieldRef<GoPointer, Quaternion> BigItemLocalRot = Find<Quaternion>("bigItemLocalRot");

        public static bool AreFound => BigItemLocalPos != null && DecolLocalPos != null && BigItemLocalRot != null;

        private static AccessTools.FieldRef<GoPointer, T> Find<T>(string name)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == typeof(T)
                ? AccessTools.FieldRefAccess<GoPointer, T>(field)
                : null;
        }
    }
}
