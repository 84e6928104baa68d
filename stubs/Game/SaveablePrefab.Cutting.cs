// Plain stand-in for the game's SaveablePrefab (Assembly-CSharp): an object kept in the save.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
	private bool registered;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RegisterToSave()
	{
		registered = true;
	}
}
