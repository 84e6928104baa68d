// Plain stand-in for the game's PlayerNeedsUI (Assembly-CSharp): the needs screen.
using UnityEngine;

public partial class PlayerNeedsUI : MonoBehaviour
{
    public static PlayerNeedsUI instance;
    public bool open;

    private void Awake()
    {
        instance = this;
    }

    public void CloseNeedsUI()
    {
        open = false;
    }
}
