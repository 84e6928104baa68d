using System;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo;
using ZenraVo.Configuration;

namespace ZenraVo.Tests
{
    [Collection("Plugin")]
    public class BigItemsTests
    {
        static readonly AccessTools.FieldRef<GoPointer, Vector3> BigItemLocalPos =
            AccessTools.FieldRefAccess<GoPointer, Vector3>("bigItemLocalPos");

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
        }

        static T Make<T>(string name, Vector3 position) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<T>();
        }

        static GoPointer MakeHand()
        {
            var hand = Make<GoPointer>("hand", new Vector3(0f, 1.7f, 0f));
            hand.lookUI = Make<LookUI>("look ui", Vector3.zero);
            if (Camera.main == null)
            {
                Make<Camera>("camera", new Vector3(0f, 1.7f, -1f)).gameObject.tag = "MainCamera";
            }
            return hand;
        }

        static void Frame(GoPointer hand, float deltaTime = 0.05f)
        {
            Host.Frame(deltaTime);
            AccessTools.Method(typeof(GoPointer), "LateUpdate").Invoke(hand, null);
        }

        // A drawn mesh whose middle sits 0.5 above the pivot, on the item itself or on a child.
        static T MakeBigItem<T>(Vector3 position, bool meshOnChild = false, bool drawn = true) where T : PickupableItem
        {
            var item = Make<T>("big item", position);
            item.big = true;
            GameObject meshHolder = item.gameObject;
            if (meshOnChild)
            {
                meshHolder = new GameObject("mesh");
                meshHolder.transform.SetParent(item.transform, false);
            }
            var mesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 1f)) };
            meshHolder.AddComponent<MeshFilter>().sharedMesh = mesh;
            meshHolder.AddComponent<MeshRenderer>().enabled = drawn;
            return item;
        }

        static void WithOption(ConfigEntry<bool> option, bool value, Action test)
        {
            bool before = option.Value;
            option.Value = value;
            try { test(); }
            finally { option.Value = before; }
        }
    }
}
