// Plain stand-in for the game's PriceReport (Assembly-CSharp): the prices known for one port.
public partial class PriceReport
{
}
