using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Export;
using Raldalio.Core.Comms;

namespace Raldalio.Client.Comms;

/// <param name="Serial">Moves every time the group is saved. A late answer from before the save will not greet the new page.</param>
/// <param name="GroupId">Where the group came from, so backing out returns you there. <c>null</c> means back to the groups list.</param>
public sealed record CommsGroupOpen(int Serial, int? GroupId);

/// <summary>One question a saved group can ask.</summary>
/// <param name="Values">This person's answers.</param>
public sealed record CommsGroupField(
    string Key,
    string Label,
    string Section,
    string Note,
    Func<CommsPersonDto, IReadOnlyList<string>> Values,
    Func<CommsPersonDto, int?>? Number = null,
    bool Inherited = false,
    bool Location = false)
{
    /// <summary>
    /// A field with a Number reader is asked by Min and Max rather than by picked values.
    /// </summary>
    public bool IsRange => Number is not null;
}

/// <param name="Why">Why they are here.</param>
/// <param name="ByHand">Put here or left out by hand.</param>
public sealed record CommsGroupMember(CommsPersonDto Person, string Why, bool ByHand);

/// <summary>A value set in a rule row's box, with the same names the main screen answers to.</summary>
public sealed record CommsGroupValue(string Value, int Count, IReadOnlyList<string> Words);

/// <summary>
/// The tab's half-finished view of a group: the rules as the person has typed them.
/// </summary>
public sealed class CommsGroupDraft
{
    public int? Id { get; set; }
    public string Name { get; set; } = "";
    public bool Shared { get; set; }
    public string Match { get; set; } = "all";
    public List<CommsGroupRuleDto> Rules { get; set; } = [];
    public string Family { get; set; } = "none";
    public HashSet<(int PersonId, int ContactId)> Added { get; set; } = [];
    public HashSet<(int PersonId, int ContactId)> LeftOut { get; set; } = [];
    public string Owner { get; set; } = "";
    public bool IsMine { get; set; } = true;
    public DateTime? ChangedAt { get; set; }

    /// <summary>
    /// What was searched for when these rules were made in the main screen. <c>null</c> when there was none.
    /// </summary>
    public string? DroppedSearch { get; set; }
    public bool IsNew => Id is null;

    public static CommsGroupDraft New(string owner) => new() { Owner = owner, IsMine = true };

    public static CommsGroupDraft From(CommsGroupDto group)
    {
        var draft = new CommsGroupDraft
        {
            Id = group.Id,
            Name = group.Name,
            Shared = group.IsShared,
            Owner = group.MadeBy,
            IsMine = group.IsMine,
            ChangedAt = group.ChangedAt,
            Added = group.Added.Select(p => (p.PersonId, p.ContactId)).ToHashSet(),
            LeftOut = group.LeftOut.Select(p => (p.PersonId, p.ContactId)).ToHashSet()
        };
        if (group.Rules is { } rules)
        {
            // Anything other than "any" is read as "all", so an unknown or missing match word asks
            // for every rule to hold.
            draft.Match = rules.Match == "any" ? "any" : "all";
            // Only "primary" and "all" are kept; any other family word falls back to "none".
            draft.Family = rules.Family is "primary" or "all" ? rules.Family : "none";
            draft.Rules = [.. rules.Rules.Select(Copy)];
        }
        else if (group.Kind == CommsGroupKind.Filter && group.Filter is { } filter)
        {
            // A group made in the main screen is turned into rules; what was typed in Search comes along.
            draft.Rules = CommsGroupEngine.FromFilter(filter);
            // Blank or whitespace-only Search text becomes null, so a draft only carries a dropped
            // search when something real was typed.
            draft.DroppedSearch = string.IsNullOrWhiteSpace(filter.Query) ? null : filter.Query.Trim();
        }
        return draft;
    }

    /// <summary>
    /// Rules, Added and LeftOut are new collections, so the clone can be edited without touching
    /// this draft.
    /// </summary>
    public CommsGroupDraft Clone() => new()
    {
        Id = Id,
        Name = Name,
        Shared = Shared,
        Match = Match,
        Family = Family,
        Rules = [.. Rules.Select(Copy)],
        Added = [.. Added],
        LeftOut = [.. LeftOut],
        Owner = Owner,
        IsMine = IsMine,
        ChangedAt = ChangedAt,
        DroppedSearch = DroppedSearch
    };

    /// <summary>
    /// Whether two drafts say the same thing.
    /// </summary>
    public bool SameAs(CommsGroupDraft other) => Name == other.Name
        && Shared == other.Shared
        && Match == other.Match
        && Family == other.Family
        && Rules.Count == other.Rules.Count
        && Rules.Zip(other.Rules).All(p =>
            p.First.Field == p.Second.Field
            && p.First.Op == p.Second.Op
            && p.First.Min == p.Second.Min
            && p.First.Max == p.Second.Max
            && p.First.Values.SequenceEqual(p.Second.Values, StringComparer.Ordinal))
        && Added.SetEquals(other.Added)
        && LeftOut.SetEquals(other.LeftOut);

    public CommsGroupRulesDto ToRules() => new()
    {
        Match = Match,
        Family = Family,
        Rules = [.. Rules.Select(Copy)]
    };

    /// <summary>
    /// Every copy goes through here, so an Op other than "not" always comes out as "is", and Values
    /// get a fresh list so edits to one draft never reach another.
    /// </summary>
    private static CommsGroupRuleDto Copy(CommsGroupRuleDto r) => new()
    {
        Field = r.Field,
        Op = r.Op == "not" ? "not" : "is",
        Values = [.. r.Values],
        Min = r.Min,
        Max = r.Max
    };
}

public static class CommsExport
{
    public const string NotReadyLine = "That tab has not finished loading, so there is nothing to write yet.";

    public static string Title(string tab) => $"Communications, {CommsCentreRules.ListWord(tab)}";

    public static string NothingLine(string tab) =>
        $"Nothing to export. The {CommsCentreRules.ListWord(tab)} list is showing no rows.";

    /// <summary>
    /// Drops every column whose header is blank.
    /// </summary>
    public static CsvExport WithoutUnheaded(CsvExport file)
    {
        var keep = Enumerable.Range(0, file.Header.Count)
            .Where(i => !string.IsNullOrWhiteSpace(file.Header[i]))
            .ToList();
        // When every header has text, the same file comes back unchanged rather than a copy.
        if (keep.Count == file.Header.Count) return file;
        return file with
        {
            Header = keep.Select(i => file.Header[i]).ToList(),
            Rows = file.Rows.Select(r => (IReadOnlyList<string>)keep.Where(i => i < r.Count).Select(i => r[i]).ToList()).ToList()
        };
    }

    public static string DoneLine(string fileName, int rows) =>
        $"{fileName}: {rows.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} {(rows == 1 ? "row" : "rows")}, written and opened.";
}
