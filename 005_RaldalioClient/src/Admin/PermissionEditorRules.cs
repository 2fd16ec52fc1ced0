using Raldalio.Application.DTOs.Roles;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Client.Admin;

/// <summary>
/// The rules behind the permission editor: how a bundle's contents read as Full or part of it,
/// what ticking it does, and the names of positions and bands.
///
/// Keeping the wording and the logic here puts the language in one place and lets a test reach
/// it without a rendered component.
/// </summary>
public static class PermissionEditorRules
{
    /// <summary>Left-list keys for the two row families, so a position and a band cannot collide.</summary>
    public const string PositionPrefix = "pos:", BandPrefix = "band:";

    /// <summary>The bundle that holds whatever no named bundle did.</summary>
    public const string EveryArea = "Every area", EveryAreaKey = "*";

    // ─── copy and merge ─────────────────────────────────────────────────────────────────

    /// <summary>The card's own name, and its tooltip heading.</summary>
    public const string CopyTitle = "Replace every permission here with theirs", MergeTitle = "Keep these and add any of theirs";

    /// <summary>The tooltip's heading, what the two buttons do in full.</summary>
    public const string CopyMergeAbout = "What Copy theirs and Merge in theirs do";

    /// <summary>A row that ticks no permission at all, so Copy theirs could reach it and change nothing.</summary>
    public const string NoPermission = "No permission";

    /// <summary>The line of a permission the grid just gained, in copy and merge.</summary>
    public const string NewLine = "New permission. Only administrators hold it until you give it to a position.";

    /// <summary>A permission's own default, which is to give it to nobody new rather than to hold it themselves.</summary>
    public const string KeepLabel = "Keep it with administrators only", KeepAsItIsLabel = "Keep as it is";

    /// <summary>The low-band warning's body.</summary>
    public const string LowBandWhy = "These bands hold support workers, contractors and clients, so check each permission is meant for everyone in them.";

    /// <summary>The warning's buttons.</summary>
    public const string LowBandConfirm = "Give it to them", LowBandCancel = "Go back";

    // ─── shared phrases ─────────────────────────────────────────────────────────────────

    /// <summary>A search that matched no key, kept apart from one cleared by the level buttons.</summary>
    public const string NoKeyMatch = "No permission matches the search.";

    /// <summary>The permission card when the level buttons have cleared away what matched the search above.</summary>
    public const string NoMatch = "No permission matches what is applied above.";

    /// <summary>A permission row that has no description.</summary>
    public const string Undescribed = "This permission has no description yet.";

    /// <summary>What a bundle is and when it reads as Full.</summary>
    public const string BundleTip = "Raldalio groups permissions into bundles by job. A bundle is Full when this position holds every permission in it.";

    /// <summary>What an empty editor explains.</summary>
    public const string EmptyTitle = "This position holds no permissions", EmptyBody = "Anybody in it can sign in and do nothing else.";

    // ─── the left list ──────────────────────────────────────────────────────────────────

    /// <summary>Positions and bands share one list, told apart by a prefix rather than a second enum.</summary>
    public static string PositionId(int roleId) => PositionPrefix + roleId;
    /// <summary>One row per level, keyed apart from a position so the two cannot collide.</summary>
    public static string BandId(string authorityLevel) => BandPrefix + authorityLevel;

    /// <summary>Reads a bundle's contents against the keys a subject holds.</summary>
    public static BundleState StateOf(BundleDto bundle, IReadOnlySet<string> keys)
    {
        var total = bundle.PermissionKeys.Count;
        // Missing keeps the bundle's own order, which is the order AlsoAdds later prints them in.
        var missing = bundle.PermissionKeys.Where(k => !keys.Contains(k)).ToList();
        var held = total - missing.Count;
        // An empty bundle reads as None, never Full, so ticking it unions nothing and changes
        // nothing. Otherwise, holding 3 of 5 keys gives Some with Held 3, Total 5 and the two
        // absent keys in Missing.
        var hold = total == 0 || held == 0 ? BundleHold.None : held == total ? BundleHold.Full : BundleHold.Some;
        return new(bundle, hold, held, total, missing);
    }

    /// <summary>Full or partly, for the line beside a bundle's Full count. <see cref="BundleHold.None"/> has none.</summary>
    public static string Glyph(BundleHold hold) => hold switch { BundleHold.Some => "–", BundleHold.Full => "✓", _ => string.Empty };

    /// <summary>The header's word for a bundle's state.</summary>
    public static string StateLabel(BundleState s) => s.Hold switch { BundleHold.Some => $"{s.Held} of {s.Total}", BundleHold.Full => "Full", _ => string.Empty };

    /// <summary>
    /// Ticking a full bundle takes it out; ticking one not held (<see cref="BundleHold.None"/>) or
    /// one the subject only partly holds both give everything, so nothing is left out by a click.
    /// </summary>
    public static HashSet<string> Tick(BundleState s, IReadOnlySet<string> keys)
    {
        // This works on a copy, so the caller's set is left as it was until it takes the returned
        // one. The copy compares keys ordinally, whatever comparer the incoming set used.
        var after = new HashSet<string>(keys, StringComparer.Ordinal);
        // Only Full removes. Some and None both add, so a partly held bundle always becomes whole
        // on a click rather than emptied.
        if (s.Hold == BundleHold.Full) after.ExceptWith(s.Bundle.PermissionKeys);
        else after.UnionWith(s.Bundle.PermissionKeys);
        return after;
    }

    /// <summary>
    /// Adds what each newly arrived permission requires to a set of ticked keys.
    /// <c>added</c> is what just arrived.
    /// </summary>
    public static HashSet<string> WithRequired(HashSet<string> keys, IEnumerable<string> added, Func<string, IReadOnlyList<string>> requires)
    {
        // The added keys are snapshotted first, because the loop adds to keys. Passing keys itself
        // as added would otherwise modify a HashSet while enumerating it, which throws.
        foreach (var p in added.ToList())
        {
            // A null answer from requires counts as no requirements. Only the direct requirements
            // of each added key are added; what those keys require is not followed further. Keys
            // already present are a no-op on the set.
            foreach (var r in requires(p) ?? Array.Empty<string>()) keys.Add(r);
        }
        // The same set that came in is returned, now mutated, not a new one.
        return keys;
    }

    /// <summary>What a ticked bundle automatically brought in, where the subject did not already hold it.</summary>
    public static string? AlsoAdds(IReadOnlyList<string> missing)
        => missing.Count == 0 ? null : "Also adds " + string.Join(", ", missing);

    /// <summary>Names what a tick <em>would</em> do, before deciding to.</summary>
    public static string TickLabel(BundleState s) => (s.Hold == BundleHold.Full ? "Remove every permission in " : "Add every permission in ") + s.Bundle.Name;

    /// <summary>Three names or fewer read in full, more become a count.</summary>
    public static string NamesLine(IReadOnlyList<string> names)
        => names.Count <= 3 ? string.Join(", ", names) : $"{string.Join(", ", names.Take(3))} and {names.Count - 3} more";

    /// <summary>The count under a position's name, both counts or only what they have.</summary>
    public static string BundleLine(int full, int some) => $"{full} full" + (some > 0 ? $" · {some} partly held" : string.Empty);
    /// <summary>The count of permissions held together with the bundle counts.</summary>
    public static string PermLine(int held, int total, int full, int some)
        => $"{held} of {total} permissions · {full} {(full == 1 ? "bundle" : "bundles")} full" + (some > 0 ? $" · {some} partly held" : string.Empty);

    // ─── the right side ─────────────────────────────────────────────────────────────────

    /// <summary>One line under a position's name. A band has no people of its own; what it holds new positions at is the whole of it.</summary>
    public static string HeadLine(int held, int total, bool isBand, string bandLabel, int people)
        => $"{held:N0} of {total:N0} held · " + (isBand ? $"given to a new {bandLabel} position" : PeopleCount(people));

    /// <summary>Rank and band together, used above the grid.</summary>
    public static string RankLine(string bandLabel, int rank) => $"{bandLabel} · Rank {rank:N0}";

    /// <summary>The first line of a permission's caption.</summary>
    public static string HeldLine(bool held, string subject, bool isBand, string bandLabel)
        => isBand
            ? (held ? $"In the {bandLabel} defaults" : $"Not in the {bandLabel} defaults")
            : (held ? $"Held by {subject}" : $"Not held by {subject}");

    /// <summary>
    /// <see cref="HeldLine"/> while the switch is still unsaved, which it says as what the next save
    /// changes rather than as a standing fact. Agreeing with what is saved says nothing changed.
    /// </summary>
    public static string OpenLine(bool held, bool was, string subject, bool isBand, string bandLabel)
        => held == was ? HeldLine(held, subject, isBand, bandLabel) : $"{subject} · {(held ? "Added" : "Removed")}, not saved yet";

    /// <summary>The switch's own label, so a screen reader announces the decision and what it holds now.</summary>
    public static string SwitchLine(bool held, bool was, bool isBand, bool canEdit)
    {
        // Four cases from saved versus current. Both true or both false is a standing fact. True
        // over a saved false is an unsaved add, and the remaining case is an unsaved removal.
        string state = held switch
        {
            true when was => !isBand ? "Holds it" : "Given to a new position",
            false when !was => !isBand ? "Does not hold it" : "Not given to a new position",
            true => !isBand ? "Does not hold it yet; it is added when you save" : "Not given yet; it is added when you save",
            _ => !isBand ? "Holds it now; it goes when you save" : "Given now; it goes when you save",
        };
        // A read-only subject keeps its state wording, with the reason appended after a separator.
        return canEdit ? state : $"{state} · {ReadOnlyNote(isBand)}";
    }

    /// <summary>What grant a row's switch means.</summary>
    public static string SwitchLabel(string subject, bool isBand, string permission)
        => isBand
            ? $"{subject} give {permission}"
            : $"{subject} holds {permission}";

    /// <summary>
    /// The tooltip under Copy theirs and Merge in theirs, saying what each does and that both cover
    /// every area, not only the rows showing.
    /// </summary>
    public static string CopyMergeTip(bool isBand, string from, bool fromIsBand, string fromBandLabel) =>
        $"Copy theirs replaces {(isBand ? "these defaults" : "what this position holds")} with {(fromIsBand ? $"the {fromBandLabel} defaults" : $"what {from} holds")}. " +
        $"Merge in theirs keeps {(isBand ? "these defaults" : "what this position holds")} and adds {(fromIsBand ? $"the {fromBandLabel} defaults" : $"what {from} holds")}. " +
        "Both cover every area, not only the rows showing, and nothing is saved until you press Save permissions.";

    /// <summary>The footer under the left list, which also explains read-only rows when there are any.</summary>
    public static string PickFoot(bool bands, bool someReadOnly)
    {
        // This sentence is always shown. The read-only explanation is only put in front of it when
        // some row is read-only.
        var kept = $"Ticks you have not saved stay with their {(bands ? "band" : "position")} while you move between them.";
        // The wording follows the list: bands are read-only at or above the viewer's band, and
        // positions at the viewer's rank or above.
        return someReadOnly ? $"{(bands ? "A band at or above yours opens to read and compare. " : "A position at your rank or above opens to read and compare. ")}{kept}" : kept;
    }

    /// <summary>The index one below or one above, wrapping at the ends like the header buttons do.</summary>
    public static int StepTo(int count, int at, int by) => count <= 0 ? 0 : ((at + by) % count + count) % count;

    /// <summary>The line under a position's name, its helper text when it has one.</summary>
    public static string? PickNote(bool isBand, int people, bool unsaved) => (isBand ? null : PeopleCount(people)) switch
    {
        null when unsaved => "Not saved",
        null => null,
        var n when unsaved => n + " · not saved",
        var n => n,
    };

    /// <summary>A count of permissions, singular or not.</summary>
    public static string Permissions(int n) => n == 1 ? "1 permission" : $"{n:N0} permissions";

    /// <summary>
    /// A subject's summary line, such as <c>Adds 14 permissions. Applies to all 4 people in this position.</c>,
    /// followed by the other subjects still waiting to be saved.
    /// </summary>
    public static string DiffLine(string subject, int added, int removed, bool isBand, string bandLabel, int people, IReadOnlyList<string> othersDirty)
    {
        // For example, 2 added and 1 removed on a position with 4 people reads "Adds 2 permissions
        // and removes 1 permission. Applies to all 4 people in this position." The second verb
        // drops to lower case when it follows the first. A position with 0 people ends at the bare
        // full stop.
        var head = added == 0 && removed == 0
            ? $"No changes to {subject}."
            : string.Join(" and "
                , new List<string> { added > 0 ? $"Adds {Permissions(added)}" : string.Empty, removed > 0 ? (added > 0 ? "removes " : "Removes ") + Permissions(removed) : string.Empty }
                      .Where(p => p.Length > 0))
              + (isBand
                  ? $". New {bandLabel} positions will start with these; existing positions do not change."
                  : people > 0 ? $". Applies to {(people == 1 ? "the 1 person" : $"all {people:N0} people")} in this position." : ".");
        // The note about other unsaved subjects is appended even when this subject has no changes.
        return head + OthersUnsaved(othersDirty);
    }

    /// <summary>The sentence added to a confirm when other subjects are still unsaved, empty otherwise.</summary>
    public static string OthersUnsaved(IReadOnlyList<string> othersDirty)
        => othersDirty.Count == 0 ? string.Empty : " Unsaved changes on " + string.Join(", ", othersDirty) + " too.";

    /// <summary>The line under a read-only subject's name, said once rather than on every row.</summary>
    public static string ReadOnlyLine(string subject, bool isBand, string bandLabel, IReadOnlyList<string> othersDirty)
        => (isBand
            ? $"{bandLabel} defaults are at or above your band. You can compare and copy from them, not change them."
            : $"{subject} ranks above yours. You can compare and copy from it, not change it.")
          + OthersUnsaved(othersDirty);

    /// <summary>One cell of the compare grid.</summary>
    public static string CompareCell(bool has) => has ? "✓ Has it" : "— Not held";

    /// <summary>A level's display name.</summary>
    public static string BandLabel(string authorityLevel) => AuthorityOption.For(authorityLevel).Label;

    /// <summary>The band defaults for a position's level. Null when the list holds no band for the level.</summary>
    public static BandDefaultsDto? BandOf(PermissionSubjectDto position, IReadOnlyList<BandDefaultsDto> bands)
        => bands.FirstOrDefault(b => string.Equals(b.AuthorityLevel, position.AuthorityLevel, StringComparison.OrdinalIgnoreCase));

    /// <summary>Counts of each thing, one helper so the wording is not spelt three ways.</summary>
    public static string PositionCount(int n) => n switch { 1 => "1 position", 0 => "No position", _ => $"{n:N0} positions" };
    /// <summary>A count of people, singular or not.</summary>
    public static string PeopleCount(int n) => n == 1 ? "1 person" : $"{n:N0} people";
    /// <summary>A permission's caption, which names what holds it.</summary>
    public static string KeyCaption(int positions, int people) => positions == 0 ? "No position holds it" : $"Held by {PositionCount(positions)} · {PeopleCount(people)}";
    /// <summary>A count of bands.</summary>
    public static string BandCount(int n) => n switch { 1 => "1 band", 0 => "No band", _ => $"{n:N0} bands" };
    /// <summary>A permission's caption when its only holders are bands, one step removed from who uses it.</summary>
    public static string BandKeyCaption(int bands) => $"{BandCount(bands)} {(bands > 1 ? "give" : "gives")} it to a new position";

    /// <summary>A new permission's line naming how many positions and bands already hold it.</summary>
    public static string NewHeldLine(int positions, int bands = 0)
        => $"New permission. {positions switch { 0 => "No position holds it", 1 => "1 position holds it", _ => $"{positions:N0} positions hold it" }}"
           + (bands switch { 0 => string.Empty, 1 => $"{(positions == 0 ? ", but" : ", and")} the defaults of 1 band give it to new positions", _ => $"{(positions == 0 ? ", but" : ", and")} the defaults of {bands:N0} bands give it to new positions" })
           + ". Check who should hold it, or keep it as it is.";

    /// <summary>A permission's own default: kept with administrators when nothing holds it, kept as it is otherwise.</summary>
    public static string KeepFor(int holderPositions, int bands = 0)
        => holderPositions > 0 || bands > 0 ? KeepAsItIsLabel : KeepLabel;

    /// <summary>A new permission's dated tag.</summary>
    public static string NewTag(DateTime addedAt) => "New · " + NzStamp.ToStamp(addedAt, "d MMM");
    /// <summary>The left list's count of what is still undecided.</summary>
    public static string NewCount(int n) => $"{n} new";

    /// <summary>The phrase for a subject a switch may not change, by level or by rank.</summary>
    public static string ReadOnlyNote(bool isBand) => isBand ? "At or above your band" : "Ranks above yours";

    // ─── a switch, read back ────────────────────────────────────────────────────────────

    /// <summary>One subject a permission change reaches: a position with its people, or a band's defaults.</summary>
    public sealed record Touched(bool IsBand, string BandLabel, int People);

    /// <summary>
    /// A permission's summary line, such as <c>Gives it to 14 positions (40 people) and takes it from 2 positions (3 people).</c>
    /// </summary>
    public static string KeyDiffLine(string name, IReadOnlyList<Touched> gained, IReadOnlyList<Touched> lost, bool undecided, int heldBy = 0, int bands = 0)
    {
        // Builds one half of the sentence. Positions are summed into a count with their people,
        // while bands are listed by label, since a band has no people of its own.
        string Part(string verb, IReadOnlyList<Touched> list)
        {
            var parts = new List<string>();
            var positions = list.Where(t => !t.IsBand).ToList();
            var defaults = list.Where(t => t.IsBand).ToList();
            // For example, three positions with 10, 20 and 10 people give "3 positions (40
            // people)".
            if (positions.Count > 0) parts.Add($"{PositionCount(positions.Count)} ({PeopleCount(positions.Sum(t => t.People))})");
            if (defaults.Count > 0) parts.Add(string.Join(", ", defaults.Select(t => t.BandLabel)) + " defaults");
            // A list with neither kind yields an empty string, so the caller can drop that half.
            return parts.Count == 0 ? string.Empty : verb + " " + string.Join(" and ", parts);
        }

        // With no gain or loss, the line describes the permission instead. It is either a plain
        // no-change or, while it is still undecided, the new-permission wording.
        if (gained.Count + lost.Count == 0)
        {
            if (!undecided) return $"No changes to {name}.";
            // A new permission nobody holds gets the fixed line. Once any position or band holds
            // it, the line names how many.
            return heldBy <= 0 && bands <= 0 ? NewLine : NewHeldLine(heldBy, bands);
        }
        // The lower-case "takes it from" is only used when a gain part comes before it, so the
        // sentence starts with a capital either way.
        var sentence = new[] { Part("Gives it to", gained), Part(gained.Count > 0 ? "takes it from" : "Takes it from", lost) }
            .Where(p => p.Length > 0);
        // Empty halves were filtered out above, so a loss alone reads "Takes it from 2 positions
        // (3 people)."
        return string.Join(" and ", sentence) + ".";
    }

    // ─── low bands ──────────────────────────────────────────────────────────────────────

    /// <summary>One subject behind the low-band warning, with the names of who the grant reaches.</summary>
    public sealed record LowBandGrant(string Subject, bool IsBand, string BandLabel, IReadOnlyList<string> Names);

    /// <summary>Whether a level sits at the support worker band or below.</summary>
    public static bool IsLowBand(string authorityLevel)
        => Enum.TryParse<AuthorityLevel>(authorityLevel, true, out var a) && a <= AuthorityLevel.L4_SupportWorker;

    public static string LowBandTitle(IReadOnlyList<LowBandGrant> grants)
    {
        // Several grants can share a band, so labels are de-duplicated and the title names each
        // band once. Two grants in one band read "Give this to the X band?"
        var bands = grants.Select(g => g.BandLabel).Distinct(StringComparer.Ordinal).ToList();
        return bands.Count == 1 ? $"Give this to the {bands[0]} band?" : $"Give this to the {AndList(bands)} bands?";
    }

    /// <summary>What the warning says, naming who gets it.</summary>
    public static string LowBandBody(IReadOnlyList<LowBandGrant> grants)
    {
        // Each grant becomes one sentence, and these are joined by spaces before the shared
        // warning body.
        var lines = grants.Select(g =>
        {
            // A band grant is named by its defaults, since it reaches future positions rather than
            // a named one.
            var what = g.IsBand ? $"{g.BandLabel} defaults (every new {g.BandLabel} position)" : g.Subject;
            // More than five names shows the first five plus a count. For example, 8 names give
            // five names followed by "3 more", joined by AndList.
            var names = g.Names.Count <= 5 ? g.Names.ToList() : new List<string>(g.Names.Take(5)) { $"{g.Names.Count - 5} more" };
            return $"{what}: {AndList(names)}.";
        });
        return string.Join(" ", lines) + $" {LowBandWhy}";
    }

    /// <summary>
    /// Joins with commas and a final "and" with no comma before it: "a, b and c". Zero items give
    /// an empty string.
    /// </summary>
    static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => string.Empty,
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    /// <summary>The two bulk switches' own labels, which say what they would do.</summary>
    public static string BandTickLabel(bool allHold, string bandLabel, bool defaults) => (allHold ? "Take it from every " : "Give it to every ") + (defaults ? "band default" : $"{bandLabel} position");

}
