// Plain stand-in for the game's CrateInventory (Assembly-CSharp): the items stored in a crate.
using System.Collections.Generic;
using UnityEngine;

public partial class CrateInventory : MonoBehaviour
{
    public List<ShipItem> containedItems = new List<ShipItem>();
}
