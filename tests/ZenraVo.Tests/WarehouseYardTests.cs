/*
 * Tests that the warehouse yard fix decides which goods count as lying in a market's yard,
 * comparing each case with the fix on and with it off. Each test builds a market with a trigger
 * box yard and goods with colliders, feeds Unity trigger messages to the yard through
 * PluginFixture.Run, and then reads the yard's private goods list and the market's per-prefab
 * counts. Every created object is destroyed and the fix setting is restored in Dispose.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;

namespace ZenraVo.Tests
{
    [Collection("Plugin")]
    public class WarehouseYardTests : IDisposable
    {
        /// <summary>
        /// Harmony field reference that reads the yard's private goodsInArea list without
        /// reflection at each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<IslandMarketWarehouseArea, List<Good>> GoodsInArea =
            AccessTools.FieldRefAccess<IslandMarketWarehouseArea, List<Good>>("goodsInArea");

        /// <summary>
        /// Every object made by Make, destroyed in Dispose so that no object leaks into later
        /// tests.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();
        /// <summary>
        /// Read when xUnit creates the instance for each test, before the test changes the setting.
        /// </summary>
        private readonly bool wasOn = ModConfig.FixWarehouseYard.Value;
        private IslandMarket market;
        private IslandMarketWarehouseArea yard;

        public WarehouseYardTests()
        {
            // The goods use prefab indexes 100 to 102, and the expected counts place prefab 102 at
            // currentPlayerGoods[2], its position in this array.
            PrefabsDirectory.goodPrefabs = new[] { 100, 101, 102 };
        }

        public void Dispose()
        {
            ModConfig.FixWarehouseYard.Value = wasOn;
            made.ForEach(UnityEngine.Object.Destroy);
        }

        private GameObject Make(string name, Vector3 at)
        {
            // The local shadows the field, so the field is reached through this.
            var made = new GameObject(name);
            made.transform.position = at;
            this.made.Add(made);
            return made;
        }

        // A market at the origin whose yard is a trigger box of the given size, selling within 10.
        private void BuildYard(Vector3 size)
        {
            var marketObject = Make("Market", Vector3.zero);
            market = marketObject.AddComponent<IslandMarket>();
            market.currentPlayerGoods = new int[10];
            var yardObject = Make("Yard", Vector3.zero);
            yardObject.transform.parent = marketObject.transform;
            var trigger = yardObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = size;
            yard = yardObject.AddComponent<IslandMarketWarehouseArea>();
        }

        private ShipItem MakeGood(string name, float x, int prefabIndex, bool sold = false)
        {
            var goodObject = Make(name, new Vector3(x, 0f, 0f));
            goodObject.AddComponent<BoxCollider>();
            goodObject.AddComponent<Good>();
            goodObject.AddComponent<SaveablePrefab>().prefabIndex = prefabIndex;
            var item = goodObject.AddComponent<ShipItem>();
            item.sold = sold;
            return item;
        }

        private void Trigger(string message, ShipItem item)
        {
            // Sends the named Unity message to the yard with the good's own collider, as a physics
            // trigger would.
            PluginFixture.Run(yard, message, item.GetComponent<Collider>());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpeningTheTradeBookListsOnlyTheGoodsLyingInTheYard(bool on)
        {
            BuildYard(new Vector3(40f, 40f, 40f));
            var lying = MakeGood("A", 2f, 102);
            var taken = MakeGood("B", 1f, 101);
            var destroyed = MakeGood("C", 3f, 100);
            foreach (var item in new[] { lying, taken, destroyed })
            {
                Trigger("OnTriggerEnter", item);
            }
            // After entering, one good is moved into an inventory slot and another is destroyed,
            // and a stale count of 9 is left at index 7.
            taken.inventorySlot = 0;
            UnityEngine.Object.Destroy(destroyed.gameObject);
            market.currentPlayerGoods[7] = 9;
            ModConfig.FixWarehouseYard.Value = on;

            Make("Trade book", Vector3.zero).AddComponent<EconomyUI>().OpenUI(market);

            // With the fix on, opening the trade book keeps only the good still lying in the yard
            // and rebuilds the counts from scratch, giving 0, 0, 1. With it off, all three entries
            // stay and the counts keep 1, 1, 1 and the stale 9.
            Assert.Equal(on ? 1 : 3, GoodsInArea(yard).Count);
            // The good left lying entered first, so it heads the list in both cases.
            Assert.Same(lying.GetComponent<Good>(), GoodsInArea(yard)[0]);
            Assert.Equal(on ? new[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 } : new[] { 1, 1, 1, 0, 0, 0, 0, 9, 0, 0 }, market.currentPlayerGoods);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ASoldGoodPutIntoTheCartLeavesTheYard(bool on)
        {
            BuildYard(new Vector3(40f, 40f, 40f));
            var item = MakeGood("A", 2f, 102, sold: true);
            ModConfig.FixWarehouseYard.Value = on;
            Trigger("OnTriggerEnter", item);

            item.InsertIntoCargoCarrier(Make("Cart", Vector3.zero).transform);

            // Entering set the count for prefab 102 to 1. With the fix on, putting the sold good
            // into the cart takes it out of both the list and the count.
            Assert.Equal(on ? 0 : 1, GoodsInArea(yard).Count);
            Assert.Equal(on ? 0 : 1, market.currentPlayerGoods[2]);
        }

        // An unsold good is not followed into the cart; a sold one that already left the yard
        // is not taken out a second time.
        [Theory]
        [InlineData(false, false, 1)]
        [InlineData(true, true, 0)]
        public void OnlyASoldGoodStillInTheYardIsTakenOutForTheCart(bool sold, bool leftFirst, int count)
        {
            BuildYard(new Vector3(40f, 40f, 40f));
            var item = MakeGood("A", 2f, 102, sold);
            ModConfig.FixWarehouseYard.Value = true;
            Trigger("OnTriggerEnter", item);
            if (leftFirst)
            {
                // The exit message has already taken the good out and set the count to 0, so the
                // cart must not push it to -1.
                Trigger("OnTriggerExit", item);
            }

            item.InsertIntoCargoCarrier(Make("Cart", Vector3.zero).transform);

            Assert.Equal(count, market.currentPlayerGoods[2]);
        }

        // A good far from the middle of a large yard but inside it, and one near the middle of a
        // narrow yard but outside it.
        [Theory]
        [InlineData(40f, 15f, true, true)]
        [InlineData(40f, 15f, false, false)]
        [InlineData(8f, 6f, true, false)]
        [InlineData(8f, 6f, false, true)]
        public void AGoodSellsWhenItLiesInsideTheYard(float width, float x, bool on, bool sells)
        {
            // The box is centred on the origin, so a width of 40 spans -20 to 20 and includes x =
            // 15, while a width of 8 spans -4 to 4 and excludes the one-unit good at x = 6.
            BuildYard(new Vector3(width, 40f, width));
            var item = MakeGood("A", x, 102);
            ModConfig.FixWarehouseYard.Value = on;

            Assert.Equal(sells, yard.IsGoodValid(item.GetComponent<Good>()));
        }
    }
}
