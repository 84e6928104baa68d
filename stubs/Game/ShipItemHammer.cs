// Plain stand-in for the game's ShipItemHammer (Assembly-CSharp): only the members the mod calls, with simple working bodies.
public partial class ShipItemHammer : ShipItem
{
}
