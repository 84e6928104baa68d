// Stand-in for the game's ShipItemHammer (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
public partial class ShipItemHammer : ShipItem
{
}
