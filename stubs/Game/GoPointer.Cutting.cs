// Plain stand-in for the game's GoPointer (Assembly-CSharp): the player's pointer.
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
	public ShipItem GetPointedAtItem() => pointedAtButton as ShipItem;
}
