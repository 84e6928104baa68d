// Plain stand-in for the game's IslandMarket (Assembly-CSharp): a port's market and the price
// reports it knows, one per port index.
using UnityEngine;

public partial class IslandMarket : MonoBehaviour
{
    public PriceReport[] knownPrices;
    public int portIndex;
    public string portName;

    public int GetPortIndex()
    {
        return portIndex;
    }

    public string GetPortName()
    {
        return portName;
    }
}
