/*
 * Holds the state behind starting an induction for one user: the start date, the answers to each
 * question as sets of option keys, and one chosen staff id per kind of qualified person. Staff are
 * chosen one role at a time: Role marks the role whose search list is open, and Pick advances it
 * to the next role without a person. Missing and CanNext control when the finish button is
 * enabled. FinishAsync sends copies of the collected answers to the API and either completes the
 * workflow with the new induction id or shows a failure message.
 */
using Raldalio.Application.DTOs.Inductions;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile.Induction;

/// <summary>
/// Starting an induction: when it begins, what is asked, and qualified staff.
/// Every question must be answered and every kind of qualified person named
/// before the induction can be started.
/// </summary>
public sealed class InductionStartWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly InductionStartOptionsDto _options;

    /// <summary>
    /// Starts on the suggested date with the first role open for choosing, or with no open role
    /// when the options list no roles.
    /// </summary>
    public InductionStartWorkflow(IRaldalioApiClient api, int userId, string name,
        InductionStartOptionsDto options)
    {
        _api = api; _options = options;
        UserId = userId; PersonName = name; StartsOn = options.SuggestedStart;
        Subtitle = $"{options.WeekNames.Count} weeks, a week at a time";
        Role = options.Named.FirstOrDefault()?.Key;
    }

    public int UserId { get; }
    public string PersonName { get; }
    public override string Eyebrow => PersonName;
    public override string Title => "Start induction";
    public override IReadOnlyList<string> StepNames => new[] { Title };
    public override string FinishLabel => "Start";
    public override bool Wide => false;
    public override string Rule => "Nothing is sent until you start.";
    public DateTime StartsOn { get; private set; }

    /// <summary>
    /// Only the calendar day is kept, so a parsed value that includes a time still gives whole-day
    /// week offsets.
    /// </summary>
    public void SetStartsOn(DateTime day) { StartsOn = day.Date; Notify(); }

    // ---- choices the person answers ------------------------------------
    readonly Dictionary<string, HashSet<string>> _choices = new();

    /// <summary>
    /// Entries in _choices are created lazily by Toggle, so a question that was never touched has
    /// no entry at all.
    /// </summary>
    public IReadOnlyList<InductionChoiceDto> Choices => _options.Choices;

    public bool Picked(string field, string option)
        => _choices.TryGetValue(field, out var a) && a.Contains(option);

    public void Toggle(InductionChoiceDto field, string option)
    {
        if (!_choices.TryGetValue(field.Key, out var set)) set = _choices[field.Key] = new();
        // A single-choice question is emptied before toggling, so clicking its picked option
        // leaves that option picked again; for example, {a} clicked on a becomes {} and then {a},
        // and clicking b gives {b}.
        if (!field.Several) set.Clear();
        if (!set.Remove(option)) set.Add(option);
        Notify();
    }

    // ---- qualified staff, one at a time --------------------------------
    readonly Dictionary<string, int> _named = new();

    public IReadOnlyList<InductionNamedOptionDto> Named => _options.Named;
    public string? Role { get; private set; }

    /// <summary>Which kind of qualified person is being chosen now.</summary>
    public void ChooseFor(string role) { Role = role; Search = ""; Notify(); }

    /// <summary>
    /// Returns null when no one is named for the role, or when the stored id is no longer among the
    /// offered people.
    /// </summary>
    public InductionCandidateDto? NamedFor(string role)
        => _named.TryGetValue(role, out var id)
            ? _options.People.FirstOrDefault(p => p.Id == id) : null;

    /// <summary>
    /// Overwrites any earlier person for the current role, then opens the first role in list order
    /// that is still unnamed; when every role is named, Role becomes null and no list is shown.
    /// </summary>
    public void Pick(InductionCandidateDto person)
    {
        if (Role is null) return;
        _named[Role] = person.Id;
        // Move on to the next kind still unanswered, or finish this one.
        Role = _options.Named.FirstOrDefault(n => !_named.ContainsKey(n.Key))?.Key;
        Search = "";
        Notify();
    }

    public string? PeopleNote => _options.PeopleNote;

    public string Search { get; private set; } = "";
    public void SetSearch(string text) { Search = text; Notify(); }

    /// <summary>
    /// A search that is empty or only whitespace matches everyone, and at most Shown people are
    /// returned.
    /// </summary>
    public IReadOnlyList<InductionCandidateDto> Matching
        => _options.People
            .Where(p => Search.Trim().Length == 0
                || Matches(Search, p.Name, p.Meta))
            .Take(Shown).ToList();

    /// <summary>
    /// Counts all matches using the same filter as Matching; for example, 20 matches with Shown at
    /// 8 gives "12 more. Search to find them.", and 8 or fewer gives null.
    /// </summary>
    public string? MoreLine
    {
        get
        {
            var all = _options.People.Count(p =>
                Search.Trim().Length == 0 || Matches(Search, p.Name, p.Meta));
            return all <= Shown ? null : $"{all - Shown} more. Search to find them.";
        }
    }
    public const int Shown = 8;

    /// <summary>What starting the programme commits to: the weeks, set going.</summary>
    public IEnumerable<string> WeekLines =>
        _options.WeekNames.Select((n, i) =>
            $"Week {i + 1} · {n} opens {StartsOn.AddDays(i * Math.Max(1, _options.EveryDays)):ddd d MMM}");

    /// <summary>The first thing still to be answered or named, or null when
    /// nothing is missing.</summary>
    public string? Missing
    {
        // Questions are checked before roles, so no role is reported while any question is
        // unanswered; a question whose set was toggled back to empty counts as unanswered.
        get
        {
            var choice = Choices.FirstOrDefault(c =>
                !_choices.TryGetValue(c.Key, out var got) || got.Count == 0);
            if (choice is not null) return "Answer " + choice.Label + ".";

            var named = Named.FirstOrDefault(n => !_named.ContainsKey(n.Key));
            if (named is null) return null;
            return "Choose the " + named.Label.ToLowerInvariant() + ".";
        }
    }

    /// <summary>True once anything has been answered or named.</summary>
    public override bool IsDirty
        => _choices.Values.Any(s => s.Count > 0) || _named.Count > 0;

    public override string DiscardLine => "No induction is started.";
    /// <summary>
    /// Starting needs every question answered, every role named, and no request already running.
    /// </summary>
    public override bool CanNext => Missing is null && !IsBusy;

    // -------------------------------------------------------------------

    protected override async Task FinishAsync()
    {
        // The request gets new collections, so later toggles cannot change what is sent; each
        // answer set becomes a list.
        InductionMoveResultDto? result = null;
        // When RunAsync reports false, the method returns without setting Failure itself.
        if (!await RunAsync(async () =>
            result = await _api.StartInductionAsync(new StartInductionRequest(UserId, StartsOn,
                new Dictionary<string, int>(_named),
                _choices.ToDictionary(k => k.Key, k => k.Value.ToList())))))
            return;

        // Only a result with Ok set completes the workflow; a null result or one with Ok false
        // shows the server's message, or a default line when there is none.
        if (result is { Ok: true }) Done(result.InductionId);
        else
        {
            Failure = result?.Message ?? "The induction was not started.";
            Notify();
        }
    }
}
