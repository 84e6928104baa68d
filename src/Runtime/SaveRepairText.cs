/*
 * Turns a SaveRepairReport into text in two forms: short lines for an on-screen notice, which
 * Summary builds and NoticeChoices offers in three ever denser layouts, and a nested, indented
 * report for the log, which Details and LateDetails build. Both forms share the counting and
 * labelling helpers at the end, so counts such as "1 item", "2 items" and "x2" read the same in
 * each. The log report is one string. Each of its lines begins through Line, which starts a new
 * line and indents two spaces per depth. AppendList packs its long lists to LogWidth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using ZenraVo.Configuration;

namespace ZenraVo.Runtime
{
    // Writes the summary of a save repair: a notice for the player and a fuller report for the log.
    internal static class SaveRepairText
    {
        /// <summary>
        /// One level of depth in the log report. AppendList also uses its length to take the indent
        /// off the line width.
        /// </summary>
        private const string Indent = "  ";
        /// <summary>
        /// The widest a packed list line in the log may be, indent included. A single entry longer
        /// than this still goes on a line by itself.
        /// </summary>
        private const int LogWidth = 110;

        // The folder named after the player in a pathname.
        private static readonly Regex UserFolder = new Regex(
            @"(?<=^(?:[a-z]:)?[\\/](?:var[\\/])?(?:users|home)[\\/])[^\\/]+",
            RegexOptions.IgnoreCase);
        private const string HiddenUser = "[user]";

        /// <summary>
        /// The summary lines with every repair and item count on lines of their own, without the
        /// ZenraVo heading that the notice adds.
        /// </summary>
        public static List<string> Summary(SaveRepairReport report)
        {
            return Summary(report, false, false);
        }

        // The notice's three layouts, to be tried in order, each packing more into a line.
        public static List<IList<string>> NoticeChoices(SaveRepairReport report)
        {
            // All three layouts hold the same facts. The second joins the duplicate and market
            // lines, and the third also folds the item lines into one count, so no later layout
            // has more lines than an earlier one.
            return new List<IList<string>>
            {
                NoticeLines(report, false, false),
                NoticeLines(report, true, false),
                NoticeLines(report, true, true),
            };
        }

        // The log's full path, with the user's folder name hidden.
        public static string LogPath()
        {
            // Gives null when the log file does not exist, so callers get either a full path or
            // nothing.
            string path = Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
            return File.Exists(path) ? HideUserName(Path.GetFullPath(path)) : null;
        }

        public static string HideUserName(string path)
        {
            // Replaces at most the first match, which the anchored pattern can only find at the
            // start of the path anyway.
            return UserFolder.Replace(path, HiddenUser, 1);
        }

        // Breaks the text into lines of at most the given width, where its words allow.
        public static List<string> Wrap(string text, int width)
        {
            // Each piece from Words keeps its trailing space or slash. A line is closed before a
            // piece that would pass the width, but never while it is empty, so a piece longer than
            // the width stands alone. With width 5, "ab cd ef" gives "ab ", then "cd " makes 6 > 5
            // so "ab" is emitted, then "ef" fits at 5, ending with "ab" and "cd ef"; TrimEnd drops
            // a trailing space but keeps a trailing slash.
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (string word in Words(text))
            {
                if (line.Length > 0 && line.Length + word.Length > width)
                {
                    lines.Add(line.ToString().TrimEnd());
                    line.Length = 0;
                }
                line.Append(word);
            }
            // Empty text yields no lines at all.
            if (line.Length > 0)
            {
                lines.Add(line.ToString().TrimEnd());
            }
            return lines;
        }

        // As the log says it, broken on \n rather than wordwrapped.
        public static string Details(SaveRepairReport report)
        {
            // The heading depends on HasLosses. Every entry below it starts through Line, so the
            // heading stays alone on the first line and the rest are indented beneath it.
            var text = new StringBuilder(
                report.HasLosses ? "Removed from the loaded save what the game no longer has:" : "Repaired the loaded save:");

            // Each boat is listed with its own items and the objects that report.OwnerOf ties to
            // it.
            foreach (RemovedBoat boat in report.Boats)
            {
                AppendBoat(text, boat, report);
            }

            if (report.Items.Count > 0)
            {
                // The heading sets the items apart from the boats only when boats were listed
                // above.
                Line(text, 1).Append(report.Boats.Count > 0 ? "Items not aboard a removed boat:" : "Items:");
                AppendByPlace(text, report.Items, report.Objects, "In the ", 2);
            }

            // LooseObjects is enumerated once into a list, so the count and the listing see the
            // same objects.
            List<RemovedObject> loose = report.LooseObjects.ToList();
            if (loose.Count > 0)
            {
                Line(text, 1).Append("Saved objects not part of a removed boat:");
                foreach (string kind in ObjectKinds(loose))
                {
                    Line(text, 2).Append(kind);
                }
            }

            if (report.Duplicates > 0)
            {
                Line(text, 1).Append("Removed ").Append(Count(report.Duplicates, "duplicated item"));
            }

            if (report.Markets > 0)
            {
                Line(text, 1).Append("Repaired ").Append(Count(report.Markets, "market"));
            }

            if (report.TakenOut.Count > 0)
            {
                Line(text, 1).Append("Took items out of crates missing from the save and left them where the crate was:");
                // Same grouping as for removed items, but each crate is headed "Out of the"
                // instead of "In the".
                AppendByPlace(text, report.TakenOut, report.Objects, "Out of the ", 2);
            }

            return text.ToString();
        }

        // A second report, for a boat or a house that loads its items once the save is loaded rather
        // than as the save loads.
        public static string LateDetails(SaveRepairReport report)
        {
            // Only items and duplicates appear here; boats, loose objects and markets belong to
            // Details. Places start at depth 1, directly under the heading.
            var text = new StringBuilder(
                "Removed when the items of a boat or a house loaded, after the save had loaded:");
            AppendByPlace(text, report.Items, report.Objects, "In the ", 1);
            if (report.Duplicates > 0)
            {
                Line(text, 1).Append("Removed ").Append(Count(report.Duplicates, "duplicated item"));
            }
            return text.ToString();
        }

        public static List<string> LateNotice(SaveRepairReport report, SaveableObject owner)
        {
            // One place phrase, that of the owner, is shared by both lines, so every item is
            // reported against the boat or house that loaded it.
            string place = SavePlaces.PlayerPlace(owner);
            var lines = new List<string> { "ZenraVo" };

            // Failed items come first. Each reason gets a line only if it has items, so the notice
            // may be the heading alone.
            AddLateLine(lines,
                report.Items.Where(item => item.LoadFailed).ToList(), place, "that failed to load");
            AddLateLine(lines,
                report.Items.Where(item => !item.LoadFailed).ToList(), place, "that the game no longer has");
            return lines;
        }

        private static void AddLateLine(
            List<string> lines,
            IList<SavedItem> items,
            string place,
            string reason)
        {
            if (items.Count == 0)
            {
                return;
            }
            // For example, 2 items that are all from mod M give "Removed 2 items from M", followed
            // by the place and the reason.
            lines.Add(string.Format("Removed {0}{1} {2} {3}",
                Count(items.Count, "item"), FromOneMod(items.Select(item => item.Mod)), place, reason));
        }

        private static void AppendByPlace(
            StringBuilder text,
            IEnumerable<SavedItem> items,
            IList<RemovedObject> removedObjects,
            string crateLead,
            int depth)
        {
            // Places are grouped by the text SavePlaces.Of gives them and ranked by Order. Places
            // of equal rank keep the order of their first items, as OrderBy is stable.
            foreach (var place in items
                .GroupBy(item => SavePlaces.Of(item, removedObjects))
                .OrderBy(Order))
            {
                Line(text, depth).Append(place.Key).Append(':');

                // Items lying loose in the place come before the crates, and each crate is then
                // listed with its own items.
                AppendItems(text, place.Where(item => item.Crate == null), depth + 1);
                foreach (var crate in place.Where(item => item.Crate != null).GroupBy(item => item.Crate)
                    .OrderBy(crate => crate.Key))
                {
                    Line(text, depth + 1).Append(crateLead).Append(crate.Key).Append(':');
                    AppendItems(text, crate, depth + 2);
                }
            }
        }

        private static List<string> NoticeLines(SaveRepairReport report, bool repairsInOneLine, bool itemsInOneLine)
        {
            List<string> lines = Summary(report, repairsInOneLine, itemsInOneLine);
            lines.Insert(0, "ZenraVo");
            return lines;
        }

        private static List<string> Summary(SaveRepairReport report, bool repairsInOneLine, bool itemsInOneLine)
        {
            var lines = new List<string>();
            if (report.Boats.Count > 0)
            {
                lines.Add(BoatsLine(report.Boats));
            }

            AddItemLines(lines, report.Items, itemsInOneLine);

            List<RemovedObject> looseObjects = report.LooseObjects.ToList();
            if (looseObjects.Count > 0)
            {
                lines.Add(ObjectsLine(looseObjects));
            }

            // Repair counts always come last, after what was removed.
            AddRepairLines(lines, report, repairsInOneLine);
            return lines;
        }

        private static void AddRepairLines(List<string> lines, SaveRepairReport report, bool inOneLine)
        {
            string duplicates = report.Duplicates > 0 ? "Removed " + Count(report.Duplicates, "duplicated item") : null;
            string markets = report.Markets > 0 ? "Repaired " + Count(report.Markets, "market") : null;

            // The two are joined only when both counts exist, as in "Removed 2 duplicated items,
            // repaired 1 market". With just one count the result is the same single line in either
            // layout.
            if (inOneLine && duplicates != null && markets != null)
            {
                lines.Add(duplicates + ", " + LowerFirst(markets));
                return;
            }
            if (duplicates != null)
            {
                lines.Add(duplicates);
            }
            if (markets != null)
            {
                lines.Add(markets);
            }
        }

        private static string BoatsLine(IList<RemovedBoat> boats)
        {
            int aboard = boats.Sum(boat => boat.Items.Count);
            // Items aboard are summed over all boats, so two boats with 3 and 1 items give " with
            // 4 items aboard".
            string items = aboard > 0 ? string.Format(" with {0} aboard", Count(aboard, "item")) : string.Empty;
            // A single boat is named with where it lay. Several boats are only counted, with a mod
            // named only when they all share one.
            if (boats.Count == 1)
            {
                RemovedBoat boat = boats[0];
                return string.Format("Removed {0} {1}{2}", BoatName(boat), LowerFirst(SavePlaces.NearOrAtSea(boat.Position)), items);
            }
            string mods = FromOneMod(boats.Select(boat => boat.Mod));
            return string.Format("Removed {0}{1}{2}", Count(boats.Count, "boat"), mods, items);
        }

        // Unnamed items that all come from one known mod get a line of their own.
        private static void AddItemLines(List<string> lines, IList<SavedItem> items, bool inOneLine)
        {
            if (items.Count == 0)
            {
                return;
            }
            // The distinct mods of the items that have no name; a null mod counts as one of them.
            var modsOfUnnamed = items.Where(item => item.Name == null).Select(item => item.Mod).Distinct().ToList();
            // The split below needs every unnamed item to come from one known mod. In the dense
            // layout, when mods differ or are unknown, or when no item is unnamed, all items go
            // into one count.
            if (inOneLine || modsOfUnnamed.Count != 1 || modsOfUnnamed[0] == null)
            {
                lines.Add("Removed " + Count(items.Count, "item"));
                return;
            }

            // unnamed holds the number of items whose Name is null. With 5 items of which 3 are
            // unnamed and from mod M, the lines are "Removed 3 items from M" and "Removed 2 other
            // items".
            int unnamed = items.Count(item => item.Name == null);
            lines.Add(string.Format("Removed {0} from {1}", Count(unnamed, "item"), modsOfUnnamed[0]));
            if (items.Count > unnamed)
            {
                lines.Add("Removed " + Count(items.Count - unnamed, "other item"));
            }
        }

        private static string ObjectsLine(List<RemovedObject> objects)
        {
            // An object with no origin adds a null mod, which stops FromOneMod from naming any
            // mod.
            IEnumerable<string> mods = objects.Select(removed => removed.Origin == null ? null : removed.Origin.Mod);
            return "Removed " + Count(objects.Count, "saved object") + FromOneMod(mods);
        }

        private static string FromOneMod(IEnumerable<string> mods)
        {
            // Names a mod only when there is exactly one distinct value and it is not null. An
            // empty sequence or mixed mods give an empty string.
            var distinct = mods.Distinct().ToList();
            return distinct.Count == 1 && distinct[0] != null ? " from " + distinct[0] : string.Empty;
        }

        private static void AppendBoat(StringBuilder text, RemovedBoat boat, SaveRepairReport report)
        {
            // The line reads like "The X from M (ownership, save index 7, near ...)". Items then
            // follow on the same line after " with N items aboard:".
            Line(text, 1).Append(Capitalised(BoatName(boat)))
                .AppendFormat(" ({0}, save index {1}, {2})", SavePlaces.Ownership(boat.Owned), boat.SaveIndex,
                    LowerFirst(SavePlaces.Near(boat.Position)));

            if (boat.Items.Count > 0)
            {
                text.Append(" with ").Append(Count(boat.Items.Count, "item")).Append(" aboard:");
                AppendItems(text, boat.Items, 2);
            }

            // The boat's objects are those that report.OwnerOf maps to it, split next by whether
            // their origin is known.
            List<RemovedObject> parts = report.Objects.Where(removed => report.OwnerOf(removed) == boat).ToList();
            // identified holds the parts whose Origin is set. Their names are counted, and their
            // save indexes go at the end of the list's last line.
            List<RemovedObject> identified = parts.Where(part => part.Origin != null).ToList();
            if (identified.Count > 0)
            {
                List<string> kinds = CountedLabels(
                    identified.Select(part => part.Origin.Name)).ToList();
                AppendList(text, "Its saved objects:", kinds, 2);
                text.Append(" (").Append(SaveIndexes(identified)).Append(')');
            }

            // Parts with no origin are only counted, hedged with "Probably", and listed by save
            // index.
            List<RemovedObject> unknown = parts.Where(part => part.Origin == null).ToList();
            if (unknown.Count > 0)
            {
                Line(text, 2).AppendFormat("Probably its saved objects: {0} of unknown origin ({1})",
                    Count(unknown.Count, "object"), SaveIndexes(unknown));
            }
        }

        // The named items packed to a line, then one line for each mod that registered any unnamed,
        // known mods by name first, an unknown mod last.
        private static void AppendItems(StringBuilder text, IEnumerable<SavedItem> items, int depth)
        {
            // Materialised once, since the items are walked twice below.
            List<SavedItem> all = items.ToList();
            List<string> named = CountedLabels(
                all.Where(item => item.Name != null).Select(NamedLabel)).ToList();
            if (named.Count > 0)
            {
                AppendList(text, string.Empty, named, depth);
            }

            // Ordering on key == null puts false before true, so known mods come first in name
            // order and the unknown mod comes last.
            foreach (var mod in all.Where(item => item.Name == null).GroupBy(item => item.Mod)
                .OrderBy(mod => mod.Key == null).ThenBy(mod => mod.Key))
            {
                // Unnamed items are told apart only by prefab index, shown as "#12" or "#12 x3".
                List<string> kinds = mod
                    .GroupBy(item => item.PrefabIndex).OrderBy(kind => kind.Key)
                    .Select(kind => Counted("#" + kind.Key, kind.Count())).ToList();
                string from = mod.Key != null ? "From " + mod.Key : "From an unknown mod";
                AppendList(text, from + ": items", kinds, depth);
            }
        }

        private static void AppendList(StringBuilder text, string head, IList<string> entries, int depth)
        {
            var line = new StringBuilder(head);
            // The first output line sits at depth and continuation lines at depth + 1. The width
            // limit shrinks by two characters for each level of indent.
            int last = depth;
            // False only before the first entry, so the head line always takes at least one entry,
            // however long that entry is.
            bool hasLabel = false;
            for (int i = 0; i < entries.Count; i++)
            {
                // Every entry but the last carries a comma, so a break always falls after a comma.
                // With head "Its saved objects:" and entries a and b, the line reads "Its saved
                // objects: a, b".
                string entry = i < entries.Count - 1 ? entries[i] + "," : entries[i];
                if (hasLabel && line.Length + 1 + entry.Length > LogWidth - last * Indent.Length)
                {
                    Line(text, last).Append(line);
                    line.Length = 0;
                    last = depth + 1;
                }
                if (line.Length > 0)
                {
                    line.Append(' ');
                }
                line.Append(entry);
                hasLabel = true;
            }
            // The last partial line is always written, so an empty list still leaves the head on a
            // line of its own.
            Line(text, last).Append(line);
        }

        private static StringBuilder Line(StringBuilder text, int depth)
        {
            // Starting with the line break rather than ending with one keeps the heading given to
            // the StringBuilder on the first line and leaves no trailing newline.
            text.AppendLine();
            for (int i = 0; i < depth; i++)
            {
                text.Append(Indent);
            }
            return text;
        }

        private static string NamedLabel(SavedItem item)
        {
            return item.LoadFailed ? item.Name + " (failed to load)" : item.Name;
        }

        // Saved objects grouped by name and mod, the known ones first, each with the indexes they
        // were stored as.
        private static IEnumerable<string> ObjectKinds(IEnumerable<RemovedObject> objects)
        {
            return objects
                .GroupBy(removed => removed.Origin == null ? null : removed.Origin.Name + "\n" + removed.Origin.Mod)
                .OrderBy(kind => kind.Key == null).ThenBy(kind => kind.Key)
                .Select(kind =>
                {
                    SavedObjectOrigin origin = kind.First().Origin;
                    string name = origin != null
                        ? Counted(origin.Name, kind.Count()) + " from " + origin.Mod
                        : Counted("unknown saved object", kind.Count());
                    return string.Format("{0} ({1})", name, SaveIndexes(kind));
                });
        }

        // Identical labels together as one counted.
        private static IEnumerable<string> CountedLabels(IEnumerable<string> labels)
        {
            // Labels are sorted, so Rope, Rope, Barrel gives "Barrel" and "Rope x2".
            return labels.GroupBy(label => label).OrderBy(kind => kind.Key)
                .Select(kind => Counted(kind.Key, kind.Count()));
        }

        private static string Counted(string label, int count)
        {
            // A count of one shows the bare label.
            return count > 1 ? string.Format("{0} x{1}", label, count) : label;
        }

        private static string SaveIndexes(IEnumerable<RemovedObject> objects)
        {
            // The indexes are sorted as numbers before they become text, so 10 follows 9.
            List<string> indexes = objects.Select(removed => removed.SaveIndex).OrderBy(index => index)
                .Select(index => index.ToString()).ToList();
            return (indexes.Count == 1 ? "save index " : "save indexes ") + string.Join(", ", indexes.ToArray());
        }

        // Places in the inventory first, then in saved objects, then the rest.
        private static int Order(IGrouping<string, SavedItem> place)
        {
            // The rank comes from the group's first item.
            switch (place.First().Place)
            {
                case SavedItemPlace.Inventory:
                    return 0;
                case SavedItemPlace.Object:
                    return 1;
                default:
                    return 2;
            }
        }

        private static string BoatName(RemovedBoat boat)
        {
            // A boat without a name gets a phrase with no mod, even when its mod is known.
            if (boat.Name == null)
            {
                return "an unknown boat";
            }
            return boat.Mod == null ? "the " + boat.Name : string.Format("the {0} from {1}", boat.Name, boat.Mod);
        }

        // Breaks the text only at a space or a path's slash, so a pathname is not broken mid-word
        // either. Keeps the break with the line it ends.
        private static IEnumerable<string> Words(string text)
        {
            int from = 0;
            // A piece ends right after each space, backslash or slash, and that character stays at
            // its end. So C:\Games\a b gives "C:\", "Games\", "a " and "b".
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                if (current == ' ' || current == '\\' || current == '/')
                {
                    yield return text.Substring(from, i - from + 1);
                    from = i + 1;
                }
            }
            // Text after the last break forms a final piece. Text that ends in a break leaves no
            // such piece.
            if (from < text.Length)
            {
                yield return text.Substring(from);
            }
        }

        private static string Count(int count, string noun)
        {
            // Only exactly one takes the singular, so a count of 0 gives "0 items".
            return string.Format("{0} {1}{2}", count, noun, count == 1 ? string.Empty : "s");
        }

        private static string Capitalised(string text)
        {
            // Uses the invariant culture, so the result does not depend on the player's locale.
            // Null and empty text pass through unchanged, here and in LowerFirst.
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        private static string LowerFirst(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }
    }
}
