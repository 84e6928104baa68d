/*
 * Runs a knife cut, a hatchet chop and item removal with the piece placement and boat shaking
 * options on and off, then checks where the new pieces lie and whether the boat was knocked. Make
 * records each object it creates for Dispose, and Dispose also destroys every SaveablePrefab whose
 * name ends in " piece", since the pieces come from the cut code rather than from Make. Positions
 * are compared through Near, within 0.005.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZenraVo.Configuration;
using static ZenraVo.Tests.PluginFixture;

namespace ZenraVo.Tests
{
	// Piece placement after a knife cut or a hatchet chop, and the boat shaking when items go.
	[Collection("Plugin")]
	public class CuttingTests : IDisposable
	{
		readonly List<GameObject> made = new List<GameObject>();

		public void Dispose()
		{
			foreach (var piece in Pieces()) UnityEngine.Object.Destroy(piece.gameObject);
			foreach (var go in made) UnityEngine.Object.Destroy(go);
		}

		T Make<T>(string name, Vector3 at) where T : Component
		{
			var go = new GameObject(name);
			go.transform.position = at;
			made.Add(go);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Finds pieces by name across the whole scene, so any object whose name ends in " piece",
		/// including one a test makes itself, is counted too.
		/// </summary>
		static SaveablePrefab[] Pieces() =>
			UnityEngine.Object.FindObjectsOfType<SaveablePrefab>().Where(p => p.gameObject.name.EndsWith(" piece")).ToArray();

		// A bought 1 x 0.2 x 0.3 item at (0,1,0) that cuts into 3 pieces 0.3 wide, and a knife held by a pointer aimed at it.
		ShipItemKnife KnifeOver(out ShipItem fish)
		{
			fish = Make<ShipItem>("fish", new Vector3(0f, 1f, 0f));
			fish.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 0.2f, 0.3f);
			fish.sold = true;
			fish.pieceSizes = Enumerable.Repeat(new Vector3(0.3f, 0.2f, 0.32f), 3).ToArray();
			var hand = Make<GoPointer>("hand", Vector3.zero);
			// Sets the pointer's private target by reflection, so the knife finds the fish as the
			// thing it is aimed at.
			AccessTools.Field(typeof(GoPointer), "pointedAtButton").SetValue(hand, fish);
			var knife = Make<ShipItemKnife>("knife", Vector3.zero);
			knife.held = hand;
			return knife;
		}

		static float[] Xs() => Pieces().Select(p => p.transform.position.x).OrderBy(x => x).ToArray();

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void KnifePiecesLieInARowOverTheItem(bool on)
		{
			With(ModConfig.FixPiecePlacement, on, () =>
			{
				KnifeOver(out _).OnAltActivate();

				// With the fix on, the three centres are 0.31 apart, the 0.3 piece width plus
				// 0.01, around the item's x of 0; with it off, all three share x 5.
				Assert.Equal(on ? new[] { -0.31f, 0f, 0.31f } : new[] { 5f, 5f, 5f }, Xs(), new Near());
				Assert.All(Pieces(), p => Assert.Equal(1f, p.transform.position.y, 3));
			});
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ChoppedLogsPileOnTheDeck(bool on)
		{
			With(ModConfig.FixPiecePlacement, on, () =>
			{
				// A 10 x 1 x 10 box centred at y -0.5 puts the deck top at y 0, and the 0.2 tall
				// shelf centred at y 0.1 sits on it.
				Make<BoxCollider>("deck", new Vector3(0f, -0.5f, 0f)).size = new Vector3(10f, 1f, 10f);
				var shelf = Make<ShipItem>("shelf", new Vector3(0f, 0.1f, 0f));
				shelf.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 0.2f, 0.5f);
				shelf.sold = true;
				shelf.pieceSizes = Enumerable.Repeat(new Vector3(0.3f, 0.1f, 0.1f), 4).ToArray();

				Make<ShipItemAxe>("hatchet", Vector3.zero).ChopItem(shelf);

				var ys = Pieces().Select(p => p.transform.position.y).ToArray();
				Assert.Equal(4, ys.Length);
				if (on)
				{
					// The lowest log rests on the deck top (y 0), clear of it by the game's spacing.
					Assert.InRange(ys.Min(), 0.05f, 0.1f);
					// The shelf's box is 1 wide around x 0, so every log stays within its
					// footprint.
					Assert.All(Pieces(), p => Assert.InRange(p.transform.position.x, -0.5f, 0.5f));
				}
				else Assert.All(ys, y => Assert.Equal(-2.9f, y, 3));
			});
		}

		[Fact]
		public void KnifeLeavesUnsoldItemsAndUnheldKnivesAlone()
		{
			var knife = KnifeOver(out var fish);
			fish.sold = false;
			knife.OnAltActivate();
			// An unsold item is still cut, but its pieces get the unfixed placement.
			Assert.Equal(new[] { 5f, 5f, 5f }, Xs(), new Near());

			knife.held = null;
			knife.OnAltActivate();
			// Still only the first three pieces: a knife with no holder cuts nothing, and neither
			// skipped case switched the fix off.
			Assert.Equal(3, Pieces().Length);
			Assert.True(FixGuard.IsOn(ModConfig.FixPiecePlacement, "the knife"));
		}

		[Fact]
		public void FailedCutPassesItsErrorOnAndLeavesNoStateBehind()
		{
			var knife = KnifeOver(out var fish);
			var sizes = fish.pieceSizes;
			fish.pieceSizes = null;
			// With no piece sizes the cut throws, and the exception reaches the caller instead of
			// being swallowed.
			Assert.Throws<NullReferenceException>(() => knife.OnAltActivate());

			// Registered outside any cut: the next cut must not take it for one of its pieces.
			var stray = Make<SaveablePrefab>("stray piece", new Vector3(9f, 9f, 9f));
			stray.RegisterToSave();
			fish.pieceSizes = sizes;
			knife.OnAltActivate();

			// The stray keeps its place while the next cut lays out only its own three pieces in
			// the usual row.
			Assert.Equal(new Vector3(9f, 9f, 9f), stray.transform.position);
			Assert.Equal(new[] { -0.31f, 0f, 0.31f }, Pieces().Where(p => p != stray).Select(p => p.transform.position.x).OrderBy(x => x), new Near());
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void DisabledBodyTakesItsSubcollidersOffTheBoat(bool on)
		{
			With(ModConfig.FixBoatShaking, on, () =>
			{
				var body = Make<ItemRigidbody>("rack body", Vector3.zero);
				body.gameObject.layer = 12;
				var leg = Make<BoxCollider>("rack leg", Vector3.zero);
				// The leg starts on layer 0, and the null entry puts an empty slot in the list
				// that DisableColliders has to get past.
				body.subcolliders = new List<Collider> { leg, null };

				body.DisableColliders();

				// With the fix on, the leg takes the body's layer of 12; off, it keeps 0.
				Assert.Equal(on ? 12 : 0, leg.gameObject.layer);
			});
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CutItemGoesWithoutKnockingTheBoat(bool on)
		{
			With(ModConfig.FixBoatShaking, on, () =>
			{
				// An item without a body of its own goes quietly either way.
				var loose = Make<ShipItem>("loose fish", Vector3.zero);
				loose.DestroyItem();
				// Unity's overloaded == reports a destroyed object as null, yet its managed fields
				// such as shookBoat stay readable.
				Assert.True(loose == null);
				Assert.False(loose.shookBoat);

				var barrel = Make<ShipItem>("barrel", Vector3.zero);
				barrel.itemRigidbodyC = Make<ItemRigidbody>("barrel body", Vector3.zero);
				barrel.DestroyItem();

				// An item with an ItemRigidbody knocks the boat only while the fix is off.
				Assert.Equal(!on, barrel.shookBoat);
			});
		}

		sealed class Near : IEqualityComparer<float>
		{
			public bool Equals(float a, float b) => Math.Abs(a - b) < 0.005f;
			/// <summary>
			/// A constant hash puts all values in one bucket, so lookups fall back to the tolerant
			/// Equals, which a real hash could not honour.
			/// </summary>
			public int GetHashCode(float value) => 0;
		}
	}
}
