using Raldalio.Application.DTOs.Roles;
using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Client.Admin;

/// <summary>
/// The editable copy of what opening a record section costs each position: open,
/// write a reason, or get an approved request. It also holds how far each section
/// opens without asking for a position's own people.
/// Cycling runs open -> reason -> request -> open.
///
/// Nothing is saved until the caller asks. <see cref="ToRequest"/> holds every value
/// and every scope that differs from what was read, and <see cref="Discard"/> puts
/// the draft back to what was read.
/// </summary>
public sealed class RecordAccessDraft
{
    /// <summary>Scopes, narrowest first.</summary>
    public static readonly IReadOnlyList<(OwnPeopleScope Value, string Name, string Text)> ScopeOptions =
    [
        (OwnPeopleScope.Subtree,  "Their teams",                "Anyone in a team they lead, or a team they are covering. Not the teams under it."),
        (OwnPeopleScope.BelowOwn, "Their teams and below",      "Their teams, plus every team under those, all the way down."),
        (OwnPeopleScope.Rank,     "Everyone they outrank",      "Anyone whose position ranks below theirs, whatever team they are in."),
    ];

    /// <summary>
    /// Throws if a scope is not in ScopeOptions; every value shown there has an entry.
    /// </summary>
    public static string ScopeName(OwnPeopleScope scope) => ScopeOptions.First(o => o.Value == scope).Name;
    public static string ScopeDescription(OwnPeopleScope scope) => ScopeOptions.First(o => o.Value == scope).Text;

    private readonly RecordAccessDto _saved;
    private readonly Dictionary<(int RoleId, string Key), RecordAccessValue> _base;
    private readonly Dictionary<(int RoleId, string Key), RecordAccessValue> _draft;

    private readonly Dictionary<string, OwnPeopleScope> _baseScopes;
    private readonly Dictionary<string, OwnPeopleScope> _scopes;

    public RecordAccessDraft(RecordAccessDto saved)
    {
        _saved = saved;

        // A pair with no entry is open.
        _base = [];
        foreach (var position in saved.Positions)
        {
            foreach (var key in position.Reason)
                _base[(position.RoleId, key)] = RecordAccessValue.Reason;
            // Request is written after Reason, so a key listed under both for one position ends up
            // as Request.
            foreach (var key in position.Request)
                _base[(position.RoleId, key)] = RecordAccessValue.Request;
        }
        // A copy, so Cycle and Set never touch _base, which stays the read values that Moved and
        // Discard compare against.
        _draft = new(_base);

        _baseScopes = saved.Sections.ToDictionary(s => s.Key, s => s.Scope);
        _scopes = new(_baseScopes);

        // Null when the client sends no sections, and then Selected is null too.
        SelectedKey = saved.Sections.FirstOrDefault()?.Key;
    }

    public IReadOnlyList<RecordSectionDto> Sections => _saved.Sections;
    public IReadOnlyList<PositionRecordAccessDto> Positions => _saved.Positions;

    /// <summary>A position without a section's permission has no line for it.</summary>
    public bool Holds(PositionRecordAccessDto p, string key) => p.Held.Contains(key);

    /// <summary>
    /// A pair with no entry reads as None, which is open.
    /// </summary>
    public RecordAccessValue ValueOf(int roleId, string key) =>
        _draft.GetValueOrDefault((roleId, key), RecordAccessValue.None);

    private RecordAccessValue BaseOf(int roleId, string key) =>
        _base.GetValueOrDefault((roleId, key), RecordAccessValue.None);

    public bool Moved(int roleId, string key) => ValueOf(roleId, key) != BaseOf(roleId, key);

    /// <summary>Open, then reason, then request, then open again - the same control each time.</summary>
    public void Cycle(int roleId, string key)
    {
        var next = ValueOf(roleId, key) switch
        {
            RecordAccessValue.None => RecordAccessValue.Reason,
            RecordAccessValue.Reason => RecordAccessValue.Request,
            _ => RecordAccessValue.None,
        };

        // Removing rather than storing None keeps the rule that a pair with no entry is open, so
        // the draft and the base compare the same way.
        if (next == RecordAccessValue.None) _draft.Remove((roleId, key));
        else _draft[(roleId, key)] = next;
    }

    public void Set(int roleId, string key, RecordAccessValue value)
    {
        if (value == RecordAccessValue.None) _draft.Remove((roleId, key));
        else _draft[(roleId, key)] = value;
    }

    public static string Tone(RecordAccessValue value) => value switch
    {
        RecordAccessValue.Reason => "warn",
        RecordAccessValue.Request => "info",
        _ => "good",
    };

    /// <summary>How many positions ask each way for a section.</summary>
    public string AskWord(string key)
    {
        // Positions without the section's permission are left out, so a leftover value on a cell
        // they cannot see adds nothing to the count.
        var values = Positions.Where(p => Holds(p, key)).Select(p => ValueOf(p.RoleId, key)).ToList();
        return AskWords(values.Count(v => v == RecordAccessValue.Reason),
                        values.Count(v => v == RecordAccessValue.Request));
    }

    /// <summary>All the asking a position does for sections it holds.</summary>
    public string AskWord(PositionRecordAccessDto p)
    {
        // A section the position does not hold is skipped, as in the section count above.
        var values = Sections.Where(s => Holds(p, s.Key)).Select(s => ValueOf(p.RoleId, s.Key)).ToList();
        return AskWords(values.Count(v => v == RecordAccessValue.Reason),
                        values.Count(v => v == RecordAccessValue.Request));
    }

    private static string AskWords(int reasons, int requests)
    {
        List<string> parts = [];
        if (reasons > 0) parts.Add(reasons == 1 ? "1 reason" : $"{reasons} reasons");
        if (requests > 0) parts.Add(requests == 1 ? "1 request" : $"{requests} requests");
        // With nothing to count the word is "Open", e.g. 2 reasons and 1 request gives "2 reasons
        // · 1 request".
        return parts.Count > 0 ? string.Join(" · ", parts) : "Open";
    }

    // --- the section being read ---

    /// <summary>The first section until another is chosen; null when there are none.</summary>
    public string? SelectedKey { get; private set; }

    public void Select(string key) => SelectedKey = key;

    public RecordSectionDto? Selected => Sections.FirstOrDefault(s => s.Key == SelectedKey);

    // --- scope, per section ---

    /// <summary>The client lists every section, so one it forgot must not open everyone.</summary>
    public OwnPeopleScope ScopeOf(string key) => _scopes.GetValueOrDefault(key, OwnPeopleScope.BelowOwn);

    /// <summary>
    /// A key that is not among Sections is stored but never reaches Rescoped, so it is never saved.
    /// </summary>
    public void SetScope(string key, OwnPeopleScope scope) => _scopes[key] = scope;

    private IEnumerable<RecordSectionDto> Rescoped =>
        Sections.Where(s => ScopeOf(s.Key) != _baseScopes.GetValueOrDefault(s.Key, OwnPeopleScope.BelowOwn));

    public void Discard()
    {
        _draft.Clear();
        // Copied back entry by entry into the same dictionary rather than replaced, since the
        // fields are readonly.
        foreach (var (key, value) in _base)
            _draft[key] = value;
        _scopes.Clear();
        foreach (var (key, value) in _baseScopes)
            _scopes[key] = value;
    }

    /// <summary>Every value that differs from what was read - the one list, whatever the mix of ways it moves.</summary>
    public IReadOnlyList<RecordAccessChange> Changes => Sections
        .SelectMany(s => Positions, (s, p) => (s, p))
        .Where(a => Moved(a.p.RoleId, a.s.Key))
        .Select(a => (a, v: ValueOf(a.p.RoleId, a.s.Key)))
        .Select(a => new RecordAccessChange
        {
            RoleId = a.a.p.RoleId,
            SectionKey = a.a.s.Key,
            Value = a.v,
            NeedsReason = a.v == RecordAccessValue.Reason,
        })
        .ToList();


    /// <summary>Values plus scope.</summary>
    private int ChangeTotal => Changes.Count + Rescoped.Count();
    /// <summary>
    /// True when a value or a scope differs from what was read; putting a cell back to its read
    /// value clears it without a Discard.
    /// </summary>
    public bool IsDirty => ChangeTotal > 0;

    /// <summary>Every value and every scope that differs from what was read.</summary>
    public UpdateRecordAccessRequest ToRequest() => new()
    {
        Changes = [.. Changes],
        Scopes = [.. Rescoped.Select(s => new SectionScopeChange { SectionKey = s.Key, Scope = ScopeOf(s.Key) })],
    };

    public string CountLine
    {
        get
        {
            // Counts every section, held or not, and only reasons, so a position that asks only
            // for requests is not in this figure.
            var ask = Positions.Count(p => Sections.Any(s => ValueOf(p.RoleId, s.Key) == RecordAccessValue.Reason));
            // For 4 sections and 1 position that asks among 3 this reads "4 sections · 1 of 3
            // positions ask for a reason".
            return $"{Sections.Count} sections · {ask} of {Positions.Count} {(Positions.Count == 1 ? "position asks" : "positions ask")} for a reason";
        }
    }

    public string ChangeCount => ChangeTotal == 1 ? "1 change" : $"{ChangeTotal} changes";

    public string ChangeLine
    {
        get
        {
            // Throws if two positions share a RoleId or two sections share a Key.
            var names = Positions.ToDictionary(p => p.RoleId, p => p.RoleName);
            var labels = Sections.ToDictionary(s => s.Key, s => s.Label);
            IEnumerable<string> lines = [
                .. Changes.Select(c => $"{names[c.RoleId]} {labels[c.SectionKey]} {Words(c.Effective)}"),
                .. Rescoped.Select(s => $"{s.Label}: opens without asking for {ScopeName(ScopeOf(s.Key)).ToLowerInvariant()}"),
            ];
            // With no changes this is just ".", so it is meant to be read only when IsDirty.
            return string.Join("; ", lines) + ".";
        }
    }

    public static string Words(RecordAccessValue value) => value switch
    {
        RecordAccessValue.Reason => "needs a reason",
        RecordAccessValue.Request => "needs an approved request",
        _ => "opens in full",
    };

    public static string Label(RecordAccessValue value) => value switch
    {
        RecordAccessValue.Reason => "Reason",
        RecordAccessValue.Request => "Request",
        _ => "Open",
    };

    /// <summary>The hover text a cell shows.</summary>
    public string Title(PositionRecordAccessDto p, RecordSectionDto s)
    {
        // A cell for a section the position does not hold still shows its value, with the missing
        // permission added after it.
        var held = Holds(p, s.Key) ? string.Empty : $". This position does not hold the permission for {s.Label}";
        return $"{p.RoleName} · {s.Label}: {Words(ValueOf(p.RoleId, s.Key))}{held}";
    }

    /// <summary>The panel the section reads from, or null when it is "Tab".</summary>
    public static string? Where(RecordSectionDto s) => s.Where == "Tab" ? null : s.Where;

    /// <summary>
    /// The sections under their own centre, in the order the client gives - grouped
    /// in the view rather than in the data, which is one flat list.
    /// </summary>
    public IReadOnlyList<(string Centre, IReadOnlyList<RecordSectionDto> Sections)> Groups => Sections
        .GroupBy(s => s.Centre)
        .Select(g => (g.Key, (IReadOnlyList<RecordSectionDto>)g.ToList()))
        .ToList();
}
