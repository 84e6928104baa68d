// Stand-in for the game's GoPointerTargeter (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class GoPointerTargeter : MonoBehaviour
{
    // The preview object drawn where a held item would go.
    public GameObject targeter;
}
