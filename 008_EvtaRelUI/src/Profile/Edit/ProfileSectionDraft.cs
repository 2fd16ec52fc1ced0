namespace EvtaRel.UI.Profile.Edit;

using System.Text;
using System.Text.Json;
using EvtaRel.UI.Services.Drafts;

/// <summary>
/// What an opened Edit dialog holds, written down: the records exactly as they
/// were, what the person had made of them, and the shape of the fields at the
/// time. The dialog writes it because it is the only thing that knows a list
/// apart from a bit of text; it comes back to that dialog to be put in place.
///
/// Format 1 stored the person's answers alone, with no base. A Format 1
/// bookmark is still read, for what it is worth, but without a base none of its
/// changed lines is put back silently.
/// </summary>
public sealed record ProfileSectionDraft
{
    /// <summary>What is written now. Format 1 held the answers alone; 2 has the base.</summary>
    public const int CurrentFormat = 2;

    /// <summary>The sections whose bookmarks are kept off the list.</summary>
    public static readonly IReadOnlyList<string> NeverListSections = new[] { "credVisa", "credLicence", "credPolice" };

    /// <summary>The scopes of those sections.</summary>
    private static readonly HashSet<string> NeverListScopes =
        new(NeverListSections.Select(s => "ProfileEdit:" + s));

    /// <summary>
    /// The address-book dialogues: a bank record is the same row as a payment or
    /// claim payee, so a bookmark beginning with any of these is one.
    /// </summary>
    private static readonly string[] BankScopePrefixes = { "ProfileEdit:payment:", "ProfileEdit:addclaim:", "ProfileEdit:claim:" };

    /// <summary>Joins a label and its value in a line of the shape.</summary>
    private const char EntryMark = '\t';

    /// <summary>The format the bookmark was written in.</summary>
    public int Format { get; init; } = CurrentFormat;

    /// <summary>The labels the fields painted when the bookmark was written.</summary>
    public string? Shape { get; init; }

    /// <summary>When the bookmark was written.</summary>
    public DateTime? HeldAtUtc { get; init; }

    /// <summary>The lines the bookmark holds.</summary>
    public List<HeldField> Fields { get; init; } = new();

    /// <summary>The lines that could not be put back.</summary>
    public List<HeldField> NotRestored { get; init; } = new();

    /// <summary>Anything else the dialog keeps with its bookmark.</summary>
    public Dictionary<string, string> Extras { get; init; } = new();

    /// <summary>Whether the scope is one a bank record is written from.</summary>
    public static bool HeldABankAccount(DraftScope scope) =>
        scope.ScopeType is "ProfileEdit:bank" or "ProfileEdit:depositrefund"
        || BankScopePrefixes.Any(prefix => scope.ScopeType.StartsWith(prefix, StringComparison.Ordinal));

    /// <summary>Whether the bookmark belongs to one of the sections kept off the list.</summary>
    public static bool HeldOnlyNeverList(DraftScope scope) => NeverListScopes.Contains(scope.ScopeType);

    // -- The shape: what the fields are --------------------------------------

    /// <summary>The labels the fields painted, one to a line, ending where they ended.</summary>
    public static string ShapeOf(IEnumerable<string> labels) => string.Join("\n", labels);

    /// <summary>The labels, each with its value where it has one.</summary>
    public static string ShapeOf(IEnumerable<(string Label, string? Value)> fields) =>
        // The tab is no part of a label or a value, so it keeps the two apart.
        ShapeOf(fields.Select(f => f.Value is null ? f.Label : $"{f.Label}{EntryMark}{f.Value}"));

    /// <summary>Each line with its place among the lines sharing its label -- Address's three Line 1s.</summary>
    public static IReadOnlyList<FieldAt> Places(IEnumerable<string> labels)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        var placed = new List<FieldAt>();
        foreach (var label in labels)
        {
            // Places count from 1 per label: labels A, B, A give (A,1), (B,1), (A,2).
            var at = counts.TryGetValue(label, out var seen) ? seen + 1 : 1;
            counts[label] = at;
            placed.Add(new FieldAt(label, at));
        }
        return placed;
    }

    /// <summary>
    /// Reads what was stored: format 2 is the records themselves, and a bookmark
    /// made before it was format 1, read for what it is worth. Anything else -- a
    /// shape this build knows nothing of -- reads as nothing at all.
    /// </summary>
    public static ProfileSectionDraft? Read(JsonElement stored)
    {
        if (stored.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        // Only an object with a numeric Format and a Fields array is taken for the current
        // records; any other object falls through to the old {label: value} reading.
        if (stored.TryGetProperty("Format", out var format)
            && format.ValueKind == JsonValueKind.Number
            && stored.TryGetProperty("Fields", out var fields)
            && fields.ValueKind == JsonValueKind.Array)
        {
            try
            {
                var read = stored.Deserialize<ProfileSectionDraft>();
                return read is null
                    ? null
                    // Lines without a label, a value or a place are dropped.
                    : read with { Fields = Written(read.Fields).ToList(), NotRestored = Written(read.NotRestored).ToList() };
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // The old shape is a {label: value} object; the values are its content,
        // and there is no base to be had.
        var written = new List<HeldField>();
        foreach (var entry in stored.EnumerateObject())
        {
            // One non-string value means this is no old bookmark, so the whole thing reads as
            // nothing rather than in part.
            if (entry.Value.ValueKind != JsonValueKind.String)
            {
                return null;
            }
            // Old lines are all put at place 1 with no base, so Plan never restores a changed one
            // silently.
            written.Add(new HeldField(entry.Name, 1, null, entry.Value.GetString() ?? string.Empty));
        }
        return new ProfileSectionDraft { Format = 1, Fields = written };
    }

    /// <summary>
    /// Whether a bookmark's stored form could have been put in place without
    /// anyone clicking, going only by what it holds: the old shape held no base,
    /// so the difference between what it was given and was in place cannot be
    /// worked out for it.
    /// </summary>
    public static bool GivesBack(JsonElement stored)
    {
        var read = Read(stored);
        // A format 2 bookmark whose lines all lack a base gives nothing back either; one line with
        // a base is enough.
        return read is not null && read.Format == CurrentFormat && read.Fields.Any(f => f.Base is not null);
    }

    /// <summary>The lines that have a label, a value and a place.</summary>
    private static IEnumerable<HeldField> Written(IEnumerable<HeldField> fields) =>
        (fields ?? Array.Empty<HeldField>()).Where(f => f is not null && f.Label is not null && f.Current is not null && f.At > 0);

    // -- The plan: what writes what on this shape ----------------------------

    /// <summary>What becomes of each of the bookmark's lines on the shape the dialogue has this time.</summary>
    public DraftRestorePlan Plan(IReadOnlyList<(FieldAt At, string Value)> opened, string shape)
    {
        // What the dialogue put into each place on this visit, and how often a
        // label came out at all -- which is what tells a repeated group from one
        // that goes missing now.
        var openedAt = new Dictionary<FieldAt, string>();
        var openedCount = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var (at, value) in opened)
        {
            // A place opened twice keeps its last value.
            openedAt[at] = value;
            openedCount[at.Label] = openedCount.GetValueOrDefault(at.Label) + 1;
        }
        var (heldCount, heldRepeats) = LabelsOf(Shape);
        var (nowCount, nowRepeats) = LabelsOf(shape);
        // A missing stored shape never matches, so a bookmark without one restores no repeated
        // line.
        var sameShape = Shape is not null && Shape == shape;

        var restorable = new List<HeldField>();
        var moved = new List<DraftMove>();
        var notRestored = new List<HeldField>();
        foreach (var field in Fields)
        {
            // A label counts as repeated if the line is not its first, if it opened more than once
            // now or was written more than once then, or if either shape carries it with a value,
            // which marks rows of a group.
            var ambiguous = field.At > 1
                || openedCount.GetValueOrDefault(field.Label) > 1
                || heldCount.GetValueOrDefault(field.Label) > 1
                || heldRepeats.Contains(field.Label)
                || nowRepeats.Contains(field.Label);
            // A line is held back when its place is not on the dialogue this time, or when its
            // label repeats and the shape has changed, since the nth Line 1 may then be a
            // different record. With the same shape, places still pair up one to one.
            if (!openedAt.TryGetValue(new FieldAt(field.Label, field.At), out var value) || (ambiguous && !sameShape))
            {
                notRestored.Add(field);
                continue;
            }
            // Already what it was put in as: there is nothing to write.
            if (field.Current == value)
            {
                continue;
            }
            if (field.Base is null)
            {
                // There is no telling what was given from what was chosen, so
                // the line is not put back silently.
                notRestored.Add(field);
            }
            else if (field.Base == value)
            {
                // The field still opens on what it held when the bookmark was
                // written, so the person's answer goes back over it.
                restorable.Add(field);
            }
            else if (ambiguous)
            {
                // Moved, but several lines share this label, so which one of
                // them holds the moved answer is not for a silent pairing.
                notRestored.Add(field);
            }
            else
            {
                // The field opened on something other than the base and the label is unique, so
                // the person's answer still goes back, with a record of base, new value and answer
                // for the dialogue to show.
                moved.Add(new DraftMove(field.Label, field.At, field.Base, value, field.Current));
                restorable.Add(field);
            }
        }
        return new DraftRestorePlan(restorable, moved, notRestored);
    }

    /// <summary>How many times each label is written, and which are written with a value.</summary>
    private static (Dictionary<string, int> Count, HashSet<string> Repeated) LabelsOf(string? shape)
    {
        var count = new Dictionary<string, int>(StringComparer.Ordinal);
        var repeats = new HashSet<string>(StringComparer.Ordinal);
        // Null or empty gives no counts, so nothing is taken as repeated from that side.
        if (string.IsNullOrEmpty(shape))
        {
            return (count, repeats);
        }
        foreach (var line in shape.Split('\n'))
        {
            // A line is split at its first tab as the label; anything after a tab marks the label
            // as written with a value.
            var parts = line.Split(EntryMark);
            count[parts[0]] = count.GetValueOrDefault(parts[0]) + 1;
            if (parts.Length > 1)
            {
                repeats.Add(parts[0]);
            }
        }
        return (count, repeats);
    }
}
