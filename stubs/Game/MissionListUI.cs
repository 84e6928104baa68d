// Plain stand-in for the game's MissionListUI (Assembly-CSharp): the mission list menu.
using UnityEngine;

public partial class MissionListUI : MonoBehaviour
{
    public static MissionListUI instance;
    public bool menuActive;

    private void Awake()
    {
        instance = this;
    }

    public void SetMenuActive(bool active)
    {
        menuActive = active;
    }
}
