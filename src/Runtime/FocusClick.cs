/*
 * The key and mouse reads here stand in for the game's own input reads, with swallowed mouse
 * buttons masked out. OnFocusChanged stamps the time focus returned and swallows any mouse button
 * already down. Refresh runs at most once per frame, on the first read of that frame. It frees
 * buttons that have been let go and swallows new presses made within 0.15 seconds of focus
 * returning. The static Swallowed flags and swallowedCount are shared by all readers and must
 * always agree.
 */
using System;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The click that brings the window back to the front is also delivered
    // to the game, so a Use can fire as you tab back in.
    //
    // A mouse button that is held when focus returns, or pressed shortly
    // after, is swallowed: it reads as not pressed until it is released.
    internal static class FocusClick
    {
        // How long after regaining focus a new press still counts as the
        // focusing click.
        private const float FocusClickWindow = 0.15f;

        /// <summary>
        /// Mouse0 through Mouse6 are consecutive KeyCode values, so button n is Mouse0 + n.
        /// </summary>
        private const int MouseButtonCount = 7;

        /// <summary>
        /// Caching the method groups as delegates means Read doesn't build a new delegate on every
        /// call.
        /// </summary>
        private readonly static Func<KeyCode, bool> KeyDown = Input.GetKeyDown;
        private readonly static Func<KeyCode, bool> Key = Input.GetKey;
        private readonly static Func<KeyCode, bool> KeyUp = Input.GetKeyUp;

        /// <summary>
        /// Negative infinity puts the window in the past before focus has ever returned, so no
        /// press is caught until then.
        /// </summary>
        private static float focusTime = float.NegativeInfinity;

        // The check runs once per frame, no matter how many reads there are.
        private static int refreshedFrame = -1;

        // The button is down and reads as if it weren't, until released.
        private static readonly bool[] Swallowed = new bool[MouseButtonCount];
        private static int swallowedCount;

        public static void OnFocusChanged(bool focused)
        {
            if (!focused) return;

            focusTime = Time.realtimeSinceStartup;
            // Resetting the frame stamp makes the next read run Refresh again this frame, using
            // the new focus time.
            refreshedFrame = -1;
            for (var button = 0; button < MouseButtonCount; button++)
            {
                if (Input.GetKey(KeyCode.Mouse0 + button)) Swallow(button);
            }
        }

        /// <summary>
        /// Reading this also runs the once-per-frame Refresh.
        /// </summary>
        public static bool IsSwallowing { get { Refresh(); return swallowedCount > 0; } }

        public static bool GetKeyDown(InputName inputName)
        {
            return Read(inputName, KeyDown);
        }

        public static bool GetKey(InputName inputName)
        {
            return Read(inputName, Key);
        }

        public static bool GetKeyUp(InputName inputName)
        {
            return Read(inputName, KeyUp);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Mouse reads are masked in the same way as bound keys.
            return Input.GetMouseButtonDown(button) && !IsSwallowed(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButton(int button)
        {
            return Input.GetMouseButton(button) && !IsSwallowed(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Input.GetMouseButtonUp(button) && !IsSwallowed(KeyCode.Mouse0 + button);
        }

        // Reads the input's primary, secondary and controller keys, the
        // controller one only while a controller is enabled.
        private static bool Read(InputName inputName, Func<KeyCode, bool> read)
        {
            // The controller key is read before controllerEnabled is checked, but it only counts
            // while a controller is enabled.
            return ReadKey(GameInput.GetKeyCode(inputName, false, false), read)
                || ReadKey(GameInput.GetKeyCode(inputName, true, false), read)
                || (ReadKey(GameInput.GetKeyCode(inputName, false, true), read)
                    && GameInput.controllerEnabled);
        }

        private static bool ReadKey(KeyCode key, Func<KeyCode, bool> read)
        {
            return read(key) && !IsSwallowed(key);
        }

        private static bool IsSwallowed(KeyCode key)
        {
            Refresh();
            // Any key outside Mouse0 to Mouse6 gives an index outside 0 to 6 and is never
            // swallowed.
            var button = (int)key - (int)KeyCode.Mouse0;
            return button >= 0 && button < MouseButtonCount && Swallowed[button];
        }

        private static void Refresh()
        {
            var frame = Time.frameCount;
            if (frame == refreshedFrame) return;
            refreshedFrame = frame;

            // Presses are caught for a short while after focus returns.
            var cleared = Time.realtimeSinceStartup - focusTime > FocusClickWindow
                || !FixGuard.IsOn(ModConfig.FixFocusClick);

            // Nothing to do once no clicks are held and the window has passed.
            if (swallowedCount == 0 && cleared) return;

            // A swallowed button is only ever released here, and a new press is only caught here
            // while the window is still open.
            for (var button = 0; button < MouseButtonCount; button++)
            {
                var key = KeyCode.Mouse0 + button;
                if (Swallowed[button])
                {
                    // Forget a held click once the player lets it go.
                    if (!Input.GetKey(key) && !Input.GetKeyUp(key))
                    {
                        Swallowed[button] = false;
                        swallowedCount--;
                    }
                }
                else if (!cleared && Input.GetKeyDown(key))
                {
                    Swallow(button);
                }
            }
        }

        private static void Swallow(int button)
        {
            // Skipping a button that is already swallowed keeps swallowedCount equal to the number
            // of true flags. Nothing is swallowed while the option is off.
            if (Swallowed[button] || !FixGuard.IsOn(ModConfig.FixFocusClick)) return;
            Swallowed[button] = true;
            swallowedCount++;
        }
    }
}
