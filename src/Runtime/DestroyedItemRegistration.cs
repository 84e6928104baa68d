/*
 * When the FixFailedSaves option is on, calls Unregister for a destroyed item whose saveable is
 * still flagged as registered. The private registered flag is read and written through a Harmony
 * field reference. Every unregister clears that flag.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime;

// An item that is destroyed while still registered for saving stays on the
// save list. This takes such items off it.
internal static class DestroyedItemRegistration
{
	// SaveablePrefab.registered is the flag Unregister() sets when it takes the
	// item off the save list.
	private static readonly AccessTools.FieldRef<SaveablePrefab, bool> Registered = FindRegistered();

	// Not logged while the application is closing.
	private static bool quitting;

	static DestroyedItemRegistration()
	{
		Application.quitting += () => quitting = true;
	}

	// False when the field cannot be found on the installed game version, in
	// which case this fix does nothing rather than guessing.
	public static bool IsSupported => Registered != null;

	public static void OnUnregistered(SaveablePrefab saveable)
	{
		// Clearing the flag here makes OnDestroyed see the item as already gone, so it does not
		// unregister it a second time.
		if (FixGuard.IsOn(ModConfig.FixFailedSaves))
			Registered(saveable) = false;
	}

	// Called when an item is destroyed.
	public static void OnDestroyed(ShipItem item)
	{
		if (!FixGuard.IsOn(ModConfig.FixFailedSaves)) return;

		var saveable = item.Getsaveable();
		// Items with no saveable, or ones already taken off, are left alone.
		if (saveable == null || !Registered(saveable)) return;

		saveable.Unregister();

		if (!quitting)
			Plugin.Log.LogInfo($"Removed {item.gameObject.name} from saving: it was destroyed without being removed.");
	}

	private static AccessTools.FieldRef<SaveablePrefab, bool> FindRegistered()
	{
		var field = AccessTools.Field(typeof(SaveablePrefab), "registered");
		return field != null && field.FieldType == typeof(bool)
			? AccessTools.FieldRefAccess<SaveablePrefab, bool>(field)
			: null;
	}
}
