using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Rail
{
    /// <summary>An account's own rail layout: read back from disk, kept sane, and completed against the
    /// modules the server grants now.</summary>
    public static class RailLayoutRules
    {
        /// <summary>
        /// A group beyond this count in a saved layout is broken up by Clean, and NewGroup refuses
        /// to make one.
        /// </summary>
        public const int MaxGroups = 12;
        public const int MaxNameLength = 30;
        public const int MaxEntries = 100;
        public const string GroupIdPrefix = "grp-";

        /// <summary>Modules that may not be taken into a group: the dashboard and the To Do List.</summary>
        public static readonly IReadOnlySet<string> NeverGrouped = new HashSet<string>(StringComparer.Ordinal)
        {
            "dashboard", "to-do-list"
        };

        public static bool CanGroup(string key) => !NeverGrouped.Contains(key);

        /// <summary>Null when the name is fit to keep.</summary>
        public static string? NameProblem(string? name)
        {
            var n = name?.Trim() ?? "";
            return n.Length == 0 ? "Give the group a name."
                : n.Length > MaxNameLength ? $"Keep the name to {MaxNameLength} characters."
                : null;
        }

        /// <summary>A group made here, as opposed to one the server has seeded.</summary>
        public static string NewGroupId() => GroupIdPrefix + Guid.NewGuid().ToString("N")[..10];

        /// <summary>A layout read back from disk, made sane: a module named twice keeps its first
        /// place; a module that may not be grouped is put back out loose; a group with no name, a
        /// wrong id, or one copying another's id, is broken up rather than refused, so what was
        /// hand-built still opens.</summary>
        public static RailLayout? Clean(RailLayout? layout)
        {
            if (layout?.Entries == null) return null;

            var seen = new HashSet<string>(StringComparer.Ordinal);
            var ids = new HashSet<string>(StringComparer.Ordinal);
            var entries = new List<RailEntry>();

            foreach (var e in layout.Entries)
            {
                // At most this many entries survive; anything further in a saved layout is dropped
                // rather than set loose.
                if (entries.Count >= MaxEntries) break;
                if (e == null) continue;

                if (!e.IsGroup)
                {
                    Ban(e.Key, seen, entries);
                    continue;
                }

                // Members are trimmed and blanks dropped before anything else, so " a" and "a"
                // count as the same module.
                var members = (e.Members ?? new List<string>())
                    .Select(m => m?.Trim()).Where(m => !string.IsNullOrEmpty(m)).Cast<string>().ToList();

                var name = e.Name?.Trim() ?? "";
                // An overlong name is cut rather than refused, and trimmed again so the cut never
                // leaves a trailing space.
                if (name.Length > MaxNameLength) name = name[..MaxNameLength].TrimEnd();
                var groupId = e.GroupId.Trim();

                // The id is added to the set only when the earlier tests pass, so a refused group
                // never holds an id that a later group could have used.
                if (name.Length <= 0 || !groupId.StartsWith(GroupIdPrefix, StringComparison.Ordinal)
                    || ids.Count >= MaxGroups || !ids.Add(groupId))
                {
                    foreach (var m in members) Ban(m, seen, entries);
                    continue;
                }

                var keep = new List<string>();
                var refused = new List<string>();
                foreach (var m in members)
                {
                    // A module already placed, loose or in an earlier group, stays where it first
                    // appeared; this later copy is dropped.
                    if (seen.Contains(m)) continue;               // already placed: the direct place stands
                    if (!CanGroup(m)) { refused.Add(m); continue; }
                    // The Add also guards against a module named twice inside the same group.
                    if (seen.Add(m)) keep.Add(m);
                }

                // A group left with no members gives back its id and its place under the cap, and
                // is not kept as an empty shell.
                if (keep.Count > 0) entries.Add(RailEntry.Group(groupId, name, keep));
                else ids.Remove(groupId);
                // Modules that may not be grouped are set loose only after the group itself, so
                // they land just after it.
                foreach (var m in refused) Ban(m, seen, entries);
            }

            return new RailLayout { Entries = entries };
        }

        private static void Ban(string? key, HashSet<string> seen, List<RailEntry> entries)
        {
            var alias = ToDoListRename.NewId(key?.Trim());
            // A loose key that looks like a group id, a blank key or one already placed is
            // dropped, so it can never be mistaken for a group.
            if (string.IsNullOrEmpty(alias) || alias.StartsWith(GroupIdPrefix, StringComparison.Ordinal)
                || !seen.Add(alias))
                return;
            entries.Add(RailEntry.Centre(alias));
        }

        /// <summary>What the editor opens with: a module in the built-in list that the saved layout
        /// does not yet place is slotted at the same point as in that list (just after the nearest
        /// module that is placed, or before the next one).</summary>
        public static RailLayout Complete(IReadOnlyList<string> builtIn, RailLayout? kept)
        {
            // Nothing saved, or nothing readable, gives the built-in order as it stands, with
            // repeats removed.
            var saved = Clean(kept);
            if (saved == null)
                return new RailLayout
                {
                    Entries = builtIn.Distinct(StringComparer.Ordinal).Select(RailEntry.Centre).ToList()
                };

            var entries = saved.Entries.ToList();

            // The module counts wherever the account has placed it, so it is never added twice.
            int Holder(string key) => entries.FindIndex(j => j.Key == key || (j.Members?.Contains(key) ?? false));

            for (var i = 0; i < builtIn.Count; i++)
            {
                var key = builtIn[i];
                if (Holder(key) >= 0) continue;

                var at = -1;
                // With built-in [a, b, c] and only c placed, b has no placed module before it, so
                // it goes in just before c.
                for (var j = i - 1; j >= 0 && at < 0; j--)
                {
                    var h = Holder(builtIn[j]);
                    if (h >= 0) at = h + 1;
                }
                if (at < 0)
                {
                    for (var j = i + 1; j < builtIn.Count && at < 0; j++)
                    {
                        var h = Holder(builtIn[j]);
                        if (h >= 0) at = h;
                    }
                }
                // A module with no placed neighbour in either direction goes at the end.
                entries.Insert(at < 0 ? entries.Count : at, RailEntry.Centre(key));
            }

            return new RailLayout { Entries = entries };
        }

        /// <summary>
        /// The rail as the account sees it: the saved order put right, restricted to what the server
        /// grants this account now (a module whose role was taken away fades out of its group rather
        /// than breaking it), with new grants filled in where the editor would put them, then the
        /// empty groups dropped.
        /// </summary>
        public static IReadOnlyList<RailSlot> Arrange(IReadOnlyList<string> available, RailLayout? kept)
        {
            var granted = new HashSet<string>(available, StringComparer.Ordinal);
            var slots = new List<RailSlot>();

            // Complete is given only what is granted, so a module that is no longer granted is
            // never added back; one still saved is filtered out below.
            foreach (var e in Complete(available, kept).Entries)
            {
                if (!e.IsGroup)
                {
                    if (granted.Contains(e.Key!)) slots.Add(new RailSlot(e.Key, null, null, Array.Empty<string>()));
                    continue;
                }
                var shown = e.Members!.Where(granted.Contains).ToList();
                // A group whose members have all lost their grant is hidden, but it stays in the
                // saved layout, so it comes back if a grant returns.
                if (shown.Count > 0) slots.Add(new RailSlot(null, e.GroupId, e.Name, shown));
            }
            return slots;
        }

        /// <summary>What one drop asks for: put a module into a particular group.</summary>
        public static RailLayout MoveToGroup(RailLayout layout, string key, string groupId)
        {
            // Unknown groups and modules that may not be grouped leave the layout as it was; the
            // FindIndex below relies on the group being there.
            if (!CanGroup(key) || !HasGroup(layout, groupId)) return layout;

            // Without may drop the group the module left if that group is now empty. When that
            // was the target, the module was its only member and the layout stays as it was.
            var entries = Without(layout, key);
            var at = entries.FindIndex(e => e.GroupId == groupId);
            if (at < 0) return layout;
            // The module goes at the end of the group.
            entries[at] = entries[at] with { Members = [.. entries[at].Members, key] };
            return new RailLayout { Entries = entries };
        }

        /// <summary>Start a new group holding one module, where the module stood, or just after the
        /// group it came from.</summary>
        public static RailLayout NewGroup(RailLayout layout, string key, string name, string groupId)
        {
            if (!CanGroup(key) || NameProblem(name) != null || GroupCount(layout) >= MaxGroups) return layout;

            var at = Index(layout, key);
            if (at < 0) return layout;

            var fromGroup = layout.Entries[at].IsGroup;
            var entries = Without(layout, key);
            // IndexIn gives the old group's new place, or at-1 when it emptied and went, so +1
            // lands the new group just after it or exactly where it stood.
            var index = fromGroup
                ? Math.Min(IndexIn(entries, layout.Entries[at].GroupId, at) + 1, entries.Count)
                : Math.Min(at, entries.Count);
            entries.Insert(index, RailEntry.Group(groupId, name.Trim(), [key]));
            return new RailLayout { Entries = entries };
        }

        /// <summary>What dragging one item onto another asks for: put it next to the other where that
        /// is a rail item, and into a group where it is a module.</summary>
        public static RailLayout Place(RailLayout layout, string id, string targetId)
        {
            if (id == targetId) return layout;

            // The target must sit on the rail itself; a module inside a group cannot be a target.
            var at = layout.Entries.FindIndex(e => e.Key == targetId || e.GroupId == targetId);
            if (at < 0) return layout;

            var idIsGroup = id.StartsWith(GroupIdPrefix, StringComparison.Ordinal);

            // A module dropped on a group joins it, unless it is already there.
            if (!idIsGroup && layout.Entries[at].IsGroup && CanGroup(id))
                return layout.Entries[at].Members.Contains(id) ? layout : MoveToGroup(layout, id, targetId);

            // An item on the rail itself is lifted straight out; a module inside a group is taken
            // out of that group first.
            RailEntry lifted;
            List<RailEntry> entries;
            var nowIndex = layout.Entries.FindIndex(e => e.Key == id || e.GroupId == id);
            if (nowIndex >= 0)
            {
                lifted = layout.Entries[nowIndex];
                entries = layout.Entries.ToList();
                entries.RemoveAt(nowIndex);
            }
            else
            {
                // A group id that is not on the rail, or a module found nowhere, is ignored.
                if (idIsGroup || Index(layout, id) < 0) return layout;
                lifted = RailEntry.Centre(id);
                entries = Without(layout, id);
            }

            var index = entries.FindIndex(e => e.Key == targetId || e.GroupId == targetId);
            if (index < 0) return layout;

            // Moving down the list (taken from at or above the target) goes in after the target,
            // and moving up goes in before it: dragging a onto c in [a, b, c] gives [b, c, a].
            entries.Insert(nowIndex >= 0 && nowIndex <= at ? index + 1 : index, lifted);
            return new RailLayout { Entries = entries };
        }

        /// <summary>How many groups the account has, for the cap on making more.</summary>
        public static int GroupCount(RailLayout layout)
            => layout.Entries.Count(e => e.IsGroup);

        /// <summary>Whether the layout still has a group of this id.</summary>
        private static bool HasGroup(RailLayout layout, string groupId)
            => layout.Entries.Any(e => e.GroupId == groupId);

        private static int Index(RailLayout layout, string key)
            => layout.Entries.FindIndex(e => e.Key == key || (e.Members?.Contains(key) ?? false));

        /// <summary>Where the group the module came from now sits, or just before where it stood when
        /// that group is gone.</summary>
        private static int IndexIn(List<RailEntry> entries, string groupId, int fallback)
        {
            var at = entries.FindIndex(e => e.GroupId == groupId);
            // When the group has emptied and gone, this is the slot before where it stood, so the
            // +1 in NewGroup gives back that slot itself.
            return at >= 0 ? at : fallback - 1;
        }

        /// <summary>The layout with a module taken out, off the centre list and out of any group; a
        /// group left empty goes.</summary>
        private static List<RailEntry> Without(RailLayout layout, string key)
        {
            var entries = new List<RailEntry>();
            foreach (var e in layout.Entries)
            {
                if (e.Key == key) continue;
                // A group is kept only while it has members; taking out its last module removes
                // it.
                if (e.IsGroup && e.Members.Contains(key))
                {
                    var members = e.Members.Where(m => m != key).ToList();
                    if (members.Count > 0) entries.Add(e with { Members = members });
                    continue;
                }
                entries.Add(e);
            }
            return entries;
        }

        /// <summary>Lift a module out of its group and put it on the centre list, just after that
        /// group.</summary>
        public static RailLayout TakeOut(RailLayout layout, string key)
        {
            var at = layout.Entries.FindIndex(e => e.IsGroup && e.Members.Contains(key));
            if (at < 0) return layout;

            var groupId = layout.Entries[at].GroupId;
            var entries = Without(layout, key);
            var gi = entries.FindIndex(e => e.GroupId == groupId);
            // When the group emptied and went, the module takes the group's old place, capped at
            // the list's end.
            entries.Insert(gi < 0 ? Math.Min(at, entries.Count) : gi + 1, RailEntry.Centre(key));
            return new RailLayout { Entries = entries };
        }

        /// <summary>Break a group up, leaving its modules on the centre list where it was.</summary>
        public static RailLayout Ungroup(RailLayout layout, string groupId)
        {
            var at = layout.Entries.FindIndex(e => e.GroupId == groupId);
            if (at < 0) return layout;

            var entries = layout.Entries.ToList();
            var members = entries[at].Members;
            entries.RemoveAt(at);
            // The members take the group's place in their own order.
            entries.InsertRange(at, members.Select(RailEntry.Centre));
            return new RailLayout { Entries = entries };
        }

        /// <summary>The group renamed, when the name is fit to keep.</summary>
        public static RailLayout Rename(RailLayout layout, string groupId, string name)
        {
            // Any name that NameProblem flags is refused whole; a good name is stored trimmed.
            if (NameProblem(name) != null) return layout;
            var entries = layout.Entries
                .Select(e => e.GroupId == groupId ? e with { Name = name.Trim() } : e)
                .ToList();
            return new RailLayout { Entries = entries };
        }

        /// <summary>Put an item at the very top of the rail. A module inside a group is taken out of
        /// it first.</summary>
        public static RailLayout PinToTop(RailLayout layout, string id)
        {
            var entries = layout.Entries.ToList();
            var at = entries.FindIndex(e => e.Key == id || e.GroupId == id);
            if (at < 0)
            {
                // A module inside a group is lifted out of the group (which goes if it empties)
                // and set loose at the top.
                if (Index(layout, id) < 0) return layout;
                entries = Without(layout, id);
                entries.Insert(0, RailEntry.Centre(id));
                return new RailLayout { Entries = entries };
            }

            var lifted = entries[at];
            entries.RemoveAt(at);
            entries.Insert(0, lifted);
            return new RailLayout { Entries = entries };
        }

        /// <summary>
        /// What moving a module up or down is asked to do: one step within its own group or on the
        /// centre list, judged among only the places it sits whose module may still be shown, so a
        /// shortcut never trades spots with something waiting to fade out of sight.
        /// </summary>
        public static RailLayout Move(RailLayout layout, string id, int by, IReadOnlySet<string> shown)
        {
            var entries = layout.Entries.ToList();

            // A module on the centre list.
            var at = entries.FindIndex(e => e.Key == id || e.GroupId == id);
            if (at >= 0)
            {
                var to = at + by;
                while (to >= 0 && to < entries.Count && !shown.Contains(entries[to].Key ?? entries[to].GroupId!)) to += by;
                // Nothing shown in that direction leaves the layout as it was.
                if (to < 0 || to >= entries.Count) return layout;
                (entries[to], entries[at]) = (entries[at], entries[to]);
                return new RailLayout { Entries = entries };
            }

            // A module inside a group.
            var gi = entries.FindIndex(e => e.IsGroup && e.Members!.Contains(id));
            if (gi < 0) return layout;
            var members = entries[gi].Members.ToList();
            var mi = members.IndexOf(id);
            var next = mi + by;
            while (next >= 0 && next < members.Count && !shown.Contains(members[next])) next += by;
            if (next < 0 || next >= members.Count) return layout;
            (members[next], members[mi]) = (members[mi], members[next]);
            entries[gi] = entries[gi] with { Members = members };
            return new RailLayout { Entries = entries };
        }
    }
}
