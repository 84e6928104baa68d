// Plain stand-in for the game's StartMenu (Assembly-CSharp): opens and closes the settings panel on
// the pause key.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class StartMenu : MonoBehaviour
{
    private GameObject settingsUI;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            settingsUI.SetActive(!settingsUI.activeSelf);
        }
    }
}
