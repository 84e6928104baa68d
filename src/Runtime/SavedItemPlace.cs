/*
 * Names the three places a loaded save can keep an item.
 */
namespace ZenraVo.Runtime {
	// The places where the game keeps an item while a save is loaded.
	internal enum SavedItemPlace {
		Inventory,
		Object,
		World
	}
}
