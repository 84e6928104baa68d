// Plain stand-in for the game's GameInput: each input has a primary, a secondary and a controller
// key, read through UnityEngine.Input. A and ToolMouseButton are the left mouse button; the throw
// is the throw modifier's key, let go.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static partial class GameInput
{
    public static bool controllerEnabled;

    // The stand-in's own: what the mouse wheel turned this frame.
    public static float scrollAxis;

    private static readonly Dictionary<InputName, KeyCode[]> Keys = new Dictionary<InputName, KeyCode[]>
    {
        { InputName.A, new[] { KeyCode.Mouse0, KeyCode.None, KeyCode.JoystickButton0 } },
        { InputName.ToolMouseButton, new[] { KeyCode.Mouse0, KeyCode.None, KeyCode.JoystickButton0 } },
        { InputName.LMB, new[] { KeyCode.Mouse0, KeyCode.None, KeyCode.None } },
        { InputName.buttonclick, new[] { KeyCode.Mouse0, KeyCode.None, KeyCode.None } },
        { InputName.RMB, new[] { KeyCode.Mouse1, KeyCode.None, KeyCode.None } },
        { InputName.Use, new[] { KeyCode.Mouse1, KeyCode.None, KeyCode.JoystickButton1 } },
        { InputName.UsePickup, new[] { KeyCode.E, KeyCode.None, KeyCode.JoystickButton2 } },
        { InputName.Throw, new[] { KeyCode.LeftShift, KeyCode.None, KeyCode.JoystickButton3 } },
        { InputName.ModifierForThrow, new[] { KeyCode.LeftShift, KeyCode.None, KeyCode.None } },
        { InputName.Cancel, new[] { KeyCode.Escape, KeyCode.None, KeyCode.JoystickButton1 } },
    };

    public static KeyCode GetKeyCode(InputName inputName, bool secondary, bool controller)
    {
        return Keys[inputName][controller ? 2 : secondary ? 1 : 0];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(InputName inputName)
    {
        return Read(inputName, Input.GetKeyDown);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(InputName inputName)
    {
        return Read(inputName, Input.GetKey);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyUp(InputName inputName)
    {
        return Read(inputName, Input.GetKeyUp);
    }

    public static float GetScrollAxis()
    {
        return scrollAxis;
    }

    private static bool Read(InputName inputName, System.Func<KeyCode, bool> read)
    {
        return read(GetKeyCode(inputName, false, false)) || read(GetKeyCode(inputName, true, false))
            || (controllerEnabled && read(GetKeyCode(inputName, false, true)));
    }
}
