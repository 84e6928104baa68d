// Stands in for the game's Good (Assembly-CSharp), the marker of a trade good. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class Good : MonoBehaviour
{
}
