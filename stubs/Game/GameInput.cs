// Stand-in for the game's GameInput (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class GameInput
{
    public static bool GetKeyDown(InputName inputName) { return Input.GetKeyDown(Key(inputName)); }

    public static bool GetKey(InputName inputName) { return Input.GetKey(Key(inputName)); }

    public static bool GetKeyUp(InputName inputName) { return Input.GetKeyUp(Key(inputName)); }

    public static float GetScrollAxis() { return Input.GetAxis("Mouse ScrollWheel"); }

    // The throw and its modifier share one key.
    private static KeyCode Key(InputName inputName)
    {
        switch (inputName)
        {
            case InputName.A:
            case InputName.ToolMouseButton: return KeyCode.Mouse0;
            case InputName.Cancel: return KeyCode.Escape;
            default: return KeyCode.Mouse1;
        }
    }
}
