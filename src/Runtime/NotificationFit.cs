/*
 * Shrinks and rewraps notification text so it fits a box about four lines high. Show first
 * displays the first choice as usual and then picks a layout: each choice is wrapped to a width
 * taken from a yardstick string, tried at scales from 1 down to 0.63, and then at wider widths if
 * it still does not fit. The chosen lines, letter size and spacing are written onto the UI's
 * TextMesh, and the mesh is moved down when the block is taller than the room above its middle.
 * BeforeNotification must run before Show: it records the mesh's original letters once and undoes
 * the previous Show, and until it has run, Show leaves the text unfitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Size and placement of notification text, shrunk and rewrapped to fit.
    /// </summary>
    static class NotificationFit
    {
        /// <summary>
        /// Fits is whether the wrapped lines, at Scale, are no taller than LinesThatFit.
        /// </summary>
        private sealed class Fitting
        {
            public Fitting(List<string> lines, float scale, bool fits)
            {
                Lines = lines;
                Scale = scale;
                Fits = fits;
            }

            public List<string> Lines { get; }

            public float Scale { get; }

            public bool Fits { get; }
        }

        /// <summary>
        /// This reads the private text field of NotificationUi by name.
        /// </summary>
        private static readonly AccessTools.FieldRef<NotificationUi, TextMesh> NotificationText =
            AccessTools.FieldRefAccess<NotificationUi, TextMesh>("text");

        /// <summary>
        /// The line width limits are shares of this text's width.
        /// </summary>
        private const string Yardstick = "Failed to sell - crate/barrel not full";

        /// <summary>
        /// The default wrap width, as a share of the yardstick's width. Widen tries larger shares
        /// up to WidestShare in ShareStep increments.
        /// </summary>
        private const float YardstickShare = 0.86f;

        private const float WidestShare = 0.95f;

        private const float ShareStep = 0.01f;

        /// <summary>
        /// The height limit in line units, compared with lines * LineSpacing * scale. For example,
        /// 5 lines at scale 0.85 come to 3.825 and fit, while 5 lines at scale 0.9 come to 4.05 and
        /// do not.
        /// </summary>
        private const float LinesThatFit = 4.04f;

        /// <summary>
        /// The half-height of the block beyond which Show moves the text down.
        /// </summary>
        private const float LinesAboveMiddle = 1.95f;

        /// <summary>
        /// A multiplier on the mesh's original line spacing; Height uses the same value.
        /// </summary>
        private const float LineSpacing = 0.9f;

        private const float SmallestScale = 0.63f;

        private const float ScaleStep = 0.05f;

        /// <summary>
        /// Stays false until BeforeNotification has read the mesh.
        /// </summary>
        private static bool hasLetters;

        /// <summary>
        /// The mesh's own letter size and spacing, restored before the next notification.
        /// </summary>
        private static float letterSize;

        private static float letterSpacing;

        /// <summary>
        /// The mesh that Show last changed, and its position before any move, so that
        /// BeforeNotification can restore both.
        /// </summary>
        private static TextMesh shrunk;

        private static Vector3 shrunkPosition;

        public static void Show(IList<IList<string>> choices, float seconds)
        {
            NotificationUi ui = NotificationUi.instance;
            if (ui == null || choices.Count == 0)
            {
                return;
            }

            // The game's own ShowNotification runs first with the first choice; the fitted text
            // then overwrites its text.
            ui.ShowNotification(string.Join("\n", new List<string>(choices[0]).ToArray()), seconds);

            TextMesh text = NotificationText(ui);
            if (text == null || text.font == null || !hasLetters)
            {
                return;
            }

            Fitting fitting = Choose(text, choices);
            text.text = string.Join("\n", fitting.Lines.ToArray());
            // Scale is applied to the stored original size, so repeated calls do not compound the
            // shrinking.
            text.characterSize = letterSize * fitting.Scale;
            text.lineSpacing = letterSpacing * LineSpacing;
            shrunk = text;
            shrunkPosition = text.transform.localPosition;

            // For example, 7 lines at scale 0.63 give a height of 3.969 and a half of 1.9845, so
            // the text moves down 0.0345 line heights.
            float above = Height(fitting.Lines.Count, fitting.Scale) / 2f - LinesAboveMiddle;
            if (above > 0f)
            {
                text.transform.localPosition += Vector3.down * (above * LineHeight(text));
            }
        }

        /// <summary>
        /// Records the mesh's own letters once, and undoes what the last Show changed.
        /// </summary>
        public static void BeforeNotification(NotificationUi ui)
        {
            TextMesh text = NotificationText(ui);
            if (text == null)
            {
                return;
            }
            if (!hasLetters)
            {
                letterSize = text.characterSize;
                letterSpacing = text.lineSpacing;
                hasLetters = true;
            }
            // The mesh is restored only if it is the one Show changed, and shrunk is cleared so
            // that it is restored only once.
            if (shrunk == text)
            {
                text.characterSize = letterSize;
                text.lineSpacing = letterSpacing;
                text.transform.localPosition = shrunkPosition;
                shrunk = null;
            }
        }

        /// <summary>
        /// The first choice shrunk; failing that, each further choice shrunk and then widened.
        /// </summary>
        private static Fitting Choose(TextMesh text, IList<IList<string>> choices)
        {
            Fitting fitting = Shrink(text, choices[0]);
            // With a single choice, the loop starts at 0 and only widens that choice. With more
            // choices, choice 0 has already been shrunk, so the loop starts at 1 and choice 0 is
            // never widened. The loop stops at the first fit; if nothing fits, the last widened
            // layout is returned.
            for (int choice = choices.Count == 1 ? 0 : 1; !fitting.Fits && choice < choices.Count; choice++)
            {
                if (choice > 0)
                {
                    fitting = Shrink(text, choices[choice]);
                    if (fitting.Fits)
                    {
                        break;
                    }
                }

                // Widen starts from this choice's smallest-scale layout.
                fitting = Widen(text, choices[choice], fitting);
            }

            return fitting;
        }

        /// <summary>
        /// The biggest scale that fits, or the smallest one.
        /// </summary>
        private static Fitting Shrink(TextMesh text, IList<string> lines)
        {
            Fitting fitting = null;
            foreach (float scale in Scales())
            {
                // The loop stops at the first scale that fits. Otherwise it ends on the
                // SmallestScale layout, since Scales yields that last, so the result is never
                // null.
                fitting = Layout(text, lines, scale, YardstickShare);
                if (fitting.Fits)
                {
                    break;
                }
            }

            return fitting;
        }

        private static Fitting Widen(TextMesh text, IList<string> lines, Fitting narrowest)
        {
            Fitting fitting = narrowest;
            // Tries shares from 0.87 to 0.95; the extra half step lets float drift still reach
            // 0.95. Every share is tried at SmallestScale.
            for (float share = YardstickShare + ShareStep; share <= WidestShare + ShareStep / 2f; share += ShareStep)
            {
                Fitting wider = Layout(text, lines, SmallestScale, share);
                if (wider.Fits)
                {
                    return wider;
                }

                // Only strictly fewer lines replace the current layout, so a tie keeps the
                // narrower one.
                if (wider.Lines.Count < fitting.Lines.Count)
                {
                    fitting = wider;
                }
            }

            return fitting;
        }

        /// <summary>
        /// From 1 down in steps, then the smallest scale.
        /// </summary>
        private static IEnumerable<float> Scales()
        {
            // Yields 1, 0.95, and so on down to 0.65, then 0.63. The 0.005 margin absorbs float
            // drift.
            for (float scale = 1f; scale > SmallestScale + 0.005f; scale -= ScaleStep)
            {
                yield return scale;
            }

            yield return SmallestScale;
        }

        private static Fitting Layout(TextMesh text, IList<string> lines, float scale, float share)
        {
            // Dividing by scale makes the limit larger as the letters shrink, because widths are
            // measured in unscaled advances. At scale 0.8, for example, the limit is 1.25 times
            // larger.
            List<string> wrapped = Wrap(text, lines, Width(text, Yardstick) * share / scale);
            return new Fitting(wrapped, scale, Height(wrapped.Count, scale) <= LinesThatFit);
        }

        private static float Height(int lines, float scale)
        {
            return lines * LineSpacing * scale;
        }

        /// <summary>
        /// The height one more line adds, measured on a probe mesh with the text's font and letters.
        /// </summary>
        private static float LineHeight(TextMesh text)
        {
            // The difference between the heights of "A" and "A\nA", measured with the original
            // letters and scaled by the mesh's local y scale. The probe is destroyed even if
            // measuring throws.
            GameObject probe = new GameObject("ZenraVo text probe");
            try
            {
                Renderer renderer = probe.AddComponent<MeshRenderer>();
                TextMesh mesh = probe.AddComponent<TextMesh>();
                mesh.font = text.font;
                mesh.fontSize = text.fontSize;
                mesh.fontStyle = text.fontStyle;
                mesh.characterSize = letterSize;
                mesh.lineSpacing = letterSpacing;
                mesh.anchor = TextAnchor.MiddleCenter;

                mesh.text = "A";
                float height = renderer.bounds.size.y;
                mesh.text = "A\nA";
                return Mathf.Max(0f, renderer.bounds.size.y - height)
                    * text.transform.localScale.y;
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(probe);
            }
        }

        /// <summary>
        /// Wraps at spaces; a word wider than the limit stays on its own line.
        /// </summary>
        private static List<string> Wrap(TextMesh text, IList<string> lines, float limit)
        {
            List<string> wrapped = new List<string>();
            StringBuilder current = new StringBuilder();
            foreach (string line in lines)
            {
                foreach (string word in line.Split(' '))
                {
                    // Words are joined with single spaces. Consecutive spaces produce empty words,
                    // which are kept.
                    string candidate = current.Length == 0 ? word : current + " " + word;
                    // The first word on a line is always accepted, which is why an over-wide word
                    // stands alone.
                    if (current.Length > 0 && Width(text, candidate) > limit)
                    {
                        wrapped.Add(current.ToString());
                        current.Length = 0;
                        current.Append(word);
                        continue;
                    }

                    current.Length = 0;
                    current.Append(candidate);
                }

                // Each input line closes its own wrapped line, so the original line breaks are
                // kept. An empty input line gives an empty wrapped line.
                wrapped.Add(current.ToString());
                current.Length = 0;
            }

            return wrapped;
        }

        /// <summary>
        /// The sum of the characters' advances.
        /// </summary>
        private static float Width(TextMesh text, string line)
        {
            Font font = text.font;
            // Characters are requested first so that GetCharacterInfo can find them; any character
            // still missing adds no width.
            font.RequestCharactersInTexture(line, text.fontSize, text.fontStyle);

            float width = 0f;
            foreach (char letter in line)
            {
                CharacterInfo character;
                if (font.GetCharacterInfo(letter, out character, text.fontSize, text.fontStyle))
                {
                    width += character.advance;
                }
            }

            return width;
        }
    }
}
