// Plain stand-in for the game's ShipItemStoveFuel (Assembly-CSharp): marks an item that burns in a stove.
using UnityEngine;

public partial class ShipItemStoveFuel : MonoBehaviour
{
}
