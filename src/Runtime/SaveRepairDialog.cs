/*
 * Builds a paused, modal report of a save repair out of copies of the start menu's settings panel,
 * and lifts the pause again when a button is pressed or the dialog is destroyed. Open finds the
 * StartMenu and lets Templates.Find check that every expected piece exists. It then makes an
 * inactive holder on the menu's layer and has Build copy the parchment, banner, body text and
 * three buttons into one panel. Build shrinks the title and body to fit, drops the buttons under
 * the body, cuts the parchment short under them and moves the holder in front of the camera or
 * mirror. The static instance marks the one open dialog, and Pause stores the time scale and mouse
 * look state that Resume later puts back.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime
{
    //The save repair report shown on the game's own parchment panels, with the game's own buttons
    //below the body text. It stays up, with the game paused, until one of its buttons is pressed.
    //
    //The parchment, banner, text and button are copied from the start menu's settings panel into
    //one panel of our own, which is then fitted to the wording and placed in front of the player.
    internal sealed class SaveRepairDialog : MonoBehaviour
    {
        /// <summary>
        /// Holds the settings panel and the four children that Build copies; only Find can make
        /// one, so a non-null Templates means every piece passed its checks.
        /// </summary>
        private sealed class Templates
        {
            private Templates(Transform settings, GameObject parchment, GameObject banner, GameObject text, GameObject button)
            {
                Settings = settings;
                Parchment = parchment;
                Banner = banner;
                Text = text;
                Button = button;
            }

            public Transform Settings { get; }
            public GameObject Parchment { get; }
            public GameObject Banner { get; }
            public GameObject Text { get; }
            public GameObject Button { get; }

            //The parchment pieces and placement of the game's settings menu panel, or null if that
            //menu does not look the way this expects, in which case the dialog is not built.
            public static Templates Find(StartMenu menu)
            {
                // A null menu skips the field read, so settingsUI is only read from a menu that
                // exists.
                GameObject settingsUi = menu != null ? SettingsUi(menu) : null;
                if (settingsUi == null)
                {
                    return null;
                }

                Transform parchment = settingsUi.transform.Find("bg");
                Transform banner = settingsUi.transform.Find("bg (1)");
                Transform text = settingsUi.transform.Find("text (1)");
                Transform button = settingsUi.transform.Find("button back");
                // Each check covers something read later without a null check: the parchment's
                // Renderer in ShrinkParchment, the banner's and text's TextMesh in Build, the
                // StartMenuButton that AddButton swaps out and the child named "text" that becomes
                // the label.
                if (parchment == null || banner == null || text == null || button == null ||
                    parchment.GetComponent<Renderer>() == null ||
                    banner.GetComponentInChildren<TextMesh>(true) == null ||
                    text.GetComponent<TextMesh>() == null ||
                    button.GetComponentInChildren<StartMenuButton>(true) == null ||
                    button.Find("text") == null)
                {
                    return null;
                }

                return new Templates(settingsUi.transform, parchment.gameObject, banner.gameObject, text.gameObject,
                    button.gameObject);
            }
        }

        /// <summary>
        /// Reads the start menu's private settingsUI field through Harmony; Templates.Find looks
        /// inside that object.
        /// </summary>
        private static readonly AccessTools.FieldRef<StartMenu, GameObject> SettingsUi =
            AccessTools.FieldRefAccess<StartMenu, GameObject>("settingsUI");

        /// <summary>
        /// Characters per body line; summary entries are wrapped at BodyWidth - 2 so the "- " or "
        /// " prefix still keeps each line at 52.
        /// </summary>
        private const int BodyWidth = 52;

        /// <summary>
        /// The body's starting scale; Fit may then only shrink it further.
        /// </summary>
        private const float BodyScale = 0.013f;

        private const float BodyLineSpacing = 0.8f;

        //Where the body starts and the lowest it may reach, so it never runs over the buttons or
        //off the parchment.
        private const float BodyTop = 2.02f;
        /// <summary>
        /// With BodyTop this gives Fit a height of 2.02 + 0.74 = 2.76 panel units for the body.
        /// </summary>
        private const float BodyBottom = -0.74f;

        //The widths, in panel units, the body and the title are fit into.
        private const float BodyMaxWidth = 2.1f;

        /// <summary>
        /// The title is given no height limit, so only this width can shrink it.
        /// </summary>
        private const float TitleMaxWidth = 1.4f;
        /// <summary>
        /// The gap between the body's lowest point and the buttons' y.
        /// </summary>
        private const float ButtonsBelowBody = 0.2f;

        //How much the parchment hangs below the buttons.
        private const float ParchmentBelowButtons = 0.19f;

        /// <summary>
        /// The three buttons sit at x = -0.68, 0 and 0.68.
        /// </summary>
        private const float ButtonSpacing = 0.68f;

        /// <summary>
        /// Stretches only the x scale of each pressable part, not its height.
        /// </summary>
        private const float ButtonWidening = 1.4f;
        /// <summary>
        /// The label's scale before FitLabel shrinks it to the button.
        /// </summary>
        private const float ButtonTextScale = 0.011f;
        /// <summary>
        /// The share of the button's size a label may fill: a button 0.6 wide leaves 0.51 for its
        /// text.
        /// </summary>
        private const float ButtonTextRoom = 0.85f;

        //How far below the camera the dialog sits outside VR look, and how far in front of the player.
        private const float MenuDrop = 1.1f;
        private const float MenuDistance = 1.3f;
        private const string Title = "Save repair";

        private const string Intro = "ZenraVo removed missing or broken data from the save so it could load.";
        private const string Advice = "If you expected this, press continue. If not, don't save the game, " +
                                      "we recommend checking the mods for updates and the BepInEx log, or reporting the " +
                                      "problem to the mod authors.";

        /// <summary>
        /// The open dialog, or null; while it is set, Open returns true without building another.
        /// </summary>
        private static SaveRepairDialog instance;

        /// <summary>
        /// Kept so Resume can run its end-of-frame coroutine on the menu once this object is going
        /// away.
        /// </summary>
        private StartMenu menu;
        /// <summary>
        /// Guards Resume so it undoes the pause only once, though Close and OnDestroy both call it.
        /// </summary>
        private bool paused;
        private float pausedTimeScale;
        private bool lookWasEnabled;

        public static bool IsOpen => instance != null;

        //False if the game's menu could not be copied for this, in which case the caller shows the
        //notification instead.
        public static bool Open(SaveRepairReport report)
        {
            // Already open counts as shown, so the caller does not add a notification as well.
            if (instance != null)
            {
                return true;
            }

            StartMenu menu = FindObjectOfType<StartMenu>();
            Templates templates = Templates.Find(menu);
            // Checked here because PlaceInFrontOfPlayer uses the mirror or Camera.main without a
            // null check.
            if (templates == null || !CanSeePlayer())
            {
                Plugin.Log.LogWarning("Could not build the save repair dialog from the game's menu, " +
                                      "the game may have updated. Showing a notification instead.");
                return false;
            }

            GameObject holder = new GameObject("ZenraVo save repair dialog");
            // Inactive while building, so the copied StartMenuButtons are removed before any of
            // the copies come alive.
            holder.SetActive(false);
            //The menu's layer, so the camera that draws the menu draws the copies too.
            holder.layer = templates.Settings.gameObject.layer;
            SaveRepairDialog dialog = holder.AddComponent<SaveRepairDialog>();
            dialog.menu = menu;
            try
            {
                // instance and the pause are set only after Build succeeds, so a failure leaves
                // nothing but the holder to undo.
                dialog.Build(report, templates);
            }
            catch (Exception exception)
            {
                Destroy(holder);
                Plugin.Log.LogError("Could not build the save repair dialog, showing a notification " +
                                    "instead: " + exception);
                return false;
            }

            instance = dialog;
            dialog.Pause();
            return true;
        }

        //The mirror the player sees when VR look is on, the camera otherwise.
        private static bool CanSeePlayer()
        {
            if (!Settings.VRLookEnabled)
            {
                return Camera.main != null;
            }

            return Refs.observerMirror != null;
        }

        private void Build(SaveRepairReport report, Templates templates)
        {
            //The holder takes the start menu's world scale, so the copied panels come out at the
            //menu's size.
            transform.localScale = menu.transform.lossyScale;

            // The panel takes the settings panel's place within the menu, and copies made with
            // worldPositionStays false keep the local positions they had there.
            Transform panel = new GameObject("panel") { layer = gameObject.layer }.transform;
            panel.SetParent(transform, false);
            panel.localPosition = templates.Settings.localPosition;
            panel.localRotation = templates.Settings.localRotation;
            panel.localScale = templates.Settings.localScale;

            Transform parchment = Instantiate(templates.Parchment, panel, false).transform;
            TextMesh title = Instantiate(templates.Banner, panel, false).GetComponentInChildren<TextMesh>(true);
            TextMesh body = Instantiate(templates.Text, panel, false).GetComponent<TextMesh>();
            List<GameObject> buttons = new List<GameObject>();
            // From left to right: continue, suppress saving, quit.
            buttons.Add(AddButton(templates.Button, panel, -ButtonSpacing, "continue",
                () => Continue()));
            buttons.Add(AddButton(templates.Button, panel, 0.0f, "suppress saving\nand continue",
                () => SuppressAndContinue()));
            buttons.Add(AddButton(templates.Button, panel, ButtonSpacing, "quit without\nsaving",
                () => Quit()));

            // Activated now, after the buttons are swapped and before anything is measured, since
            // every size below comes from renderer bounds.
            gameObject.SetActive(true);

            title.text = Title;
            Fit(title, panel, TitleMaxWidth, float.MaxValue);

            WriteBody(body, report);
            Fit(body, panel, BodyMaxWidth, BodyTop - BodyBottom);

            //The buttons go just under the body.
            float bottom = PanelBounds(body.GetComponent<Renderer>(), panel).min.y - ButtonsBelowBody;
            // Only y changes, so the x spacing set in AddButton stays.
            foreach (GameObject button in buttons)
            {
                Vector3 at = button.transform.localPosition;
                button.transform.localPosition = new Vector3(at.x, bottom, at.z);
                FitLabel(button, panel);
            }

            // The parchment ends ParchmentBelowButtons under the buttons' centre line, in panel
            // units.
            ShrinkParchment(parchment, panel, bottom - ParchmentBelowButtons);
            PlaceInFrontOfPlayer();
        }

        //A copy of the game's button at x, its press handled by pressed, widened, and its text set to
        //label; any other text in it is hidden.
        private static GameObject AddButton(GameObject template, Transform panel, float x, string label,
            Action pressed)
        {
            // The copy keeps the template's y and z for now; Build later moves y under the body.
            GameObject button = Instantiate(template, panel, false);
            Vector3 taken = template.transform.localPosition;
            button.transform.localPosition = new Vector3(x, taken.y, taken.z);

            foreach (StartMenuButton component in button.GetComponentsInChildren<StartMenuButton>(true))
            {
                GameObject holder = component.gameObject;
                // DestroyImmediate, not Destroy, so the game's button is gone at once and only
                // SaveRepairButton answers presses on that object.
                DestroyImmediate(component);
                holder.AddComponent<SaveRepairButton>().Pressed = pressed;
                Vector3 at = holder.transform.localScale;
                holder.transform.localScale = new Vector3(at.x * ButtonWidening, at.y, at.z);
            }

            foreach (TextMesh text in button.GetComponentsInChildren<TextMesh>(true))
            {
                // Only the child named "text" keeps its text; any other text in the copy is
                // hidden.
                if (text.name != "text")
                {
                    text.gameObject.SetActive(false);
                    continue;
                }

                text.text = label;
                text.transform.localScale = Vector3.one * ButtonTextScale;
                // The label is centred on the local x and y of the pressable part, keeping its own
                // depth.
                Transform at = button.GetComponentInChildren<SaveRepairButton>(true).transform;
                text.transform.localPosition = new Vector3(at.localPosition.x, at.localPosition.y,
                    text.transform.localPosition.z);
            }

            return button;
        }

        private static void WriteBody(TextMesh body, SaveRepairReport report)
        {
            body.transform.localPosition = new Vector3(0.0f, BodyTop, body.transform.localPosition.z);
            body.transform.localScale = Vector3.one * BodyScale;
            // Anchored at its upper centre on BodyTop, so when Fit shrinks the scale the top edge
            // stays at BodyTop and the text pulls up from below.
            body.anchor = TextAnchor.UpperCenter;
            body.alignment = TextAlignment.Left;
            body.lineSpacing = BodyLineSpacing;
            body.text = BodyText(report);
        }

        //The body's wording, wrapped to BodyWidth columns.
        private static string BodyText(SaveRepairReport report)
        {
            List<string> lines = new List<string>();
            lines.AddRange(SaveRepairText.Wrap(Intro, BodyWidth));
            // Blank lines split the intro, the entries, the advice and the log note into
            // paragraphs.
            lines.Add(string.Empty);
            foreach (string entry in SaveRepairText.Summary(report))
            {
                List<string> wrapped = SaveRepairText.Wrap(entry, BodyWidth - 2);
                for (int i = 0; i < wrapped.Count; i++)
                {
                    // The first line of an entry gets "- " and later lines two spaces, so wrapped
                    // text lines up under the entry's first word.
                    lines.Add((i == 0 ? "- " : "  ") + wrapped[i]);
                }
            }

            lines.Add(string.Empty);
            lines.AddRange(SaveRepairText.Wrap(Advice, BodyWidth));
            lines.Add(string.Empty);

            string log = SaveRepairText.LogPath();
            // With no log path, a general pointer to the BepInEx log is shown instead.
            if (log != null)
            {
                lines.Add("More details in the log:");
                lines.AddRange(SaveRepairText.Wrap(log, BodyWidth));
            }
            else
            {
                lines.Add("More details in the BepInEx log.");
            }

            return string.Join("\n", lines.ToArray());
        }

        //The button's active texts shrunk to fit inside its button, never grown.
        private static void FitLabel(GameObject button, Transform panel)
        {
            // The room comes from the pressable part's bounds, so it already includes
            // ButtonWidening.
            Vector3 room = PanelBounds(
                    button.GetComponentInChildren<SaveRepairButton>(true).GetComponent<Renderer>(), panel).size *
                           ButtonTextRoom;
            // Only active texts, so the ones AddButton hid are not fitted.
            foreach (TextMesh label in button.GetComponentsInChildren<TextMesh>(false))
            {
                Fit(label, panel, room.x, room.y);
            }
        }

        //A text shrunk to fit within width and height in panel units, never grown.
        private static void Fit(TextMesh text, Transform panel, float width, float height)
        {
            Vector3 size = PanelBounds(text.GetComponent<Renderer>(), panel).size;
            // An empty or unmeasurable text is left alone, which also avoids dividing by zero.
            if (size.x <= 0.0f || size.y <= 0.0f)
            {
                return;
            }

            // Takes the tightest of the two limits, capped at 1: a body 2.6 wide and 3.0 tall gets
            // min(1, 2.1/2.6, 2.76/3.0) = min(1, 0.81, 0.92) = 0.81.
            float scale = Mathf.Min(1.0f, width / size.x, height / size.y);
            text.transform.localScale *= scale;
        }

        //The parchment cut short at bottom, keeping its top where it was, and the panel moved down by
        //half of what was cut so it stays centred.
        private static void ShrinkParchment(Transform parchment, Transform panel, float bottom)
        {
            Bounds bounds = PanelBounds(parchment.GetComponent<Renderer>(), panel);
            float top = bounds.max.y;
            // For example, a parchment from 2.5 down to -1.5 (height 4.0) with bottom at -1.0
            // gives factor 3.5 / 4.0 = 0.875.
            float factor = (top - bottom) / bounds.size.y;
            // A factor of 1 or more means the buttons already fit; the parchment is never
            // stretched.
            if (factor >= 1.0f)
            {
                return;
            }

            Vector3 at = parchment.localPosition;
            Vector3 scale = parchment.localScale;
            // Scaling about the pivot moves the top by factor times its distance from the pivot,
            // so the pivot is moved to keep the top in place: a pivot at 0.5 goes to 2.5 - 0.875 *
            // 2.0 = 0.75.
            parchment.localPosition = new Vector3(at.x, top - factor * (top - at.y), at.z);
            parchment.localScale = new Vector3(scale.x, scale.y * factor, scale.z);
            // With the numbers above, the panel moves down (1 - 0.875) * 4.0 / 2 = 0.25.
            panel.localPosition += Vector3.down * ((1.0f - factor) * bounds.size.y / 2.0f);
        }

        //The bounds of renderer's picture in a panel's own units.
        private static Bounds PanelBounds(Renderer renderer, Transform panel)
        {
            Bounds bounds = renderer.bounds;
            // InverseTransformVector can return negative parts under a rotated or mirrored panel,
            // so they are made positive below.
            Vector3 size = panel.InverseTransformVector(bounds.size);
            return new Bounds(panel.InverseTransformPoint(bounds.center),
                new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
        }

        private void PlaceInFrontOfPlayer()
        {
            Transform player = Settings.VRLookEnabled
                ? Refs.observerMirror.transform
                : Camera.main.transform;
            // Takes on the player's position and facing, then moves along its own axes: down 1.1
            // (outside VR look only) and forward 1.3.
            transform.position = player.position;
            transform.rotation = player.rotation;
            if (!Settings.VRLookEnabled)
            {
                transform.Translate(Vector3.down * MenuDrop, Space.Self);
            }

            transform.Translate(Vector3.forward * MenuDistance, Space.Self);
            // Pushes the moved transforms to physics now, so physics queries find the buttons
            // where they are drawn even though time scale zero stops the fixed updates.
            Physics.SyncTransforms();
        }

        //The inventory and needs screens hidden, the mission list's menu off, the world paused and
        //the mouse free.
        private void Pause()
        {
            if (CrateInventoryUI.instance != null)
            {
                CrateInventoryUI.instance.HideInventory(true);
            }

            if (MissionListUI.instance != null)
            {
                MissionListUI.instance.SetMenuActive(false);
            }

            if (PlayerNeedsUI.instance != null)
            {
                PlayerNeedsUI.instance.CloseNeedsUI();
            }

            paused = true;
            // Saved before zeroing so Resume can put back whatever scale was in use, not just 1.
            pausedTimeScale = Time.timeScale;
            Time.timeScale = 0.0f;
            // Read before mouse look is turned off, so Resume can restore it as it was.
            lookWasEnabled = MouseLook.MouseLookIsEnabled();
            MouseLook.ToggleMouseLookAndCursor(false);
            // Set while the dialog is up; Resume clears it.
            GameState.wasInSettingsMenu = true;
            if (UISoundPlayer.instance != null)
            {
                UISoundPlayer.instance.PlayUISound(UISounds.misc_open, 0.75f, 1f);
            }

            Plugin.Log.LogInfo("Showing what loading removed from the save; the game is paused.");
        }

        private void Continue()
        {
            Plugin.Log.LogInfo("The player continued after the save repair.");
            Close();
        }

        private void SuppressAndContinue()
        {
            SaveSuppression.TurnOn();
            Close();
        }

        private void Quit()
        {
            Plugin.Log.LogInfo("The player quit without saving after the save repair.");
            // Saving is suppressed before the quit is requested.
            SaveSuppression.TurnOn();
            Application.Quit();
        }

        private void Close()
        {
            Resume();
            // Cleared at once, since Destroy only takes effect later in the frame; IsOpen turns
            // false at once.
            instance = null;
            Destroy(gameObject);
        }

        private void Resume()
        {
            if (!paused)
            {
                return;
            }

            paused = false;
            Time.timeScale = pausedTimeScale;
            // The cursor and look are switched back on, then look is set to what it was before the
            // pause.
            MouseLook.ToggleMouseLookAndCursor(true);
            MouseLook.ToggleMouseLook(lookWasEnabled);
            if (menu != null && menu.isActiveAndEnabled)
            {
                // Run on the menu, because a coroutine on this dialog would stop when its object
                // is destroyed.
                menu.StartCoroutine(ClearSettingsFlag());
            }
            else
            {
                GameState.wasInSettingsMenu = false;
            }
        }

        //Cleared at the end of the frame rather than right away.
        private static IEnumerator ClearSettingsFlag()
        {
            // WaitForEndOfFrame is not held back by a zero time scale.
            yield return new WaitForEndOfFrame();
            GameState.wasInSettingsMenu = false;
        }

        private void OnDestroy()
        {
            // Covers destruction that did not come through Close; the instance check keeps a newer
            // dialog registered.
            Resume();
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
