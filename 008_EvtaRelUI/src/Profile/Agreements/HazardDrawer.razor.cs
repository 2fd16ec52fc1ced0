using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core.Plan;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>
/// The hazard assessment — doing one, reading the last, confirming the last
/// is still accurate — in one drawer.
///
/// It is a drawer, not a dialog: you do not leave the client, and the card
/// it came from stays under you.
/// </summary>
public partial class HazardDrawer : ComponentBase, IDisposable
{
    private HazardOpen? _open;
    private HazardAssessmentDto? _data;
    private string? _failure;
    private string? _problem;
    private bool _tick;
    private bool _busy;
    private IReadOnlyList<string>? _riskWords;
    private IReadOnlyList<DsSegment.Option>? _riskOptions;
    private IDisposable? _tracked;

    /// <summary>The rule for a question this category does not ask.</summary>
    private const string HazardSkippedLine = "Not asked: all support is in the community.";

    private Dictionary<int, Draft> _answers = [];

    private static readonly IReadOnlyList<DsSegment.Option> YesNo =
    [
        new("yes", "Yes"),
        new("no",  "No"),
    ];

    /// <summary>The risk words as options — built again only when the words change.</summary>
    private IReadOnlyList<DsSegment.Option> RiskOptions(IReadOnlyList<string> words)
    {
        // The risk options are compared by reference, not by content, so the same word list from
        // one load reuses the built options on every render, and a new load builds them again.
        if (!ReferenceEquals(words, _riskWords))
        {
            _riskWords   = words;
            _riskOptions = words.Select(w => new DsSegment.Option(w, w)).ToList();
        }

        return _riskOptions!;
    }

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => HoldsTyping ? "Hazard assessment" : null,
            Lifetime?.Closed ?? CancellationToken.None);

    public void Dispose() => _tracked?.Dispose();

    /// <summary>Whether any question has been touched.</summary>
    private bool HoldsTyping =>
        Doing && _answers.Values.Any(d => d.Answer is not null
                                          || d.Risk.Length > 0
                                          || d.Details.Length > 0
                                          || d.Mitigation.Length > 0);

    private bool Doing => _open?.Mode == HazardMode.Do;

    private bool IsConfirm => _open?.Mode == HazardMode.Confirm;

    private bool IsRead => _open?.Mode == HazardMode.Read;

    /// <summary>The drawer's title — a new one when doing, the plain one otherwise.</summary>
    private string Title => Doing ? "New hazard assessment" : "Hazard assessment";

    /// <summary>
    /// The count line — where every such line lives: Core, beside the rule that
    /// writes the number.
    /// </summary>
    private static string HazardSummary(int n) =>
        HazardAssessmentRules.Summary(n);

    public async Task OpenAsync(HazardOpen open)
    {
        _open     = open;
        _data     = null;
        _failure  = null;
        _problem  = null;
        _tick     = false;
        // Everything from the last opening is cleared and rendered before the fetch, so the drawer
        // shows loading, not the previous client's answers.
        _answers  = [];

        StateHasChanged();

        try
        {
            _data = await Api.GetHazardAssessmentAsync(open.ClientId);

            // Every question gets a draft up front, which is what lets Answer and Complete index
            // by QuestionId without a missing-key check.
            _answers = _data.Sections
                .SelectMany(s => s.Questions)
                .ToDictionary(q => q.QuestionId, _ => new Draft());
        }
        catch (Exception x)
        {
            _failure = x.ToUserMessage();
        }

        StateHasChanged();
    }

    private void Close()
    {
        _open = null;
        StateHasChanged();
    }

    /// <summary>The answer for a question — a draft when doing, the record when not.</summary>
    private bool? AnswerOf(HazardQuestionDto q) =>
        Doing ? (_answers.GetValueOrDefault(q.QuestionId)?.Answer) : q.Answer;

    /// <summary>Picking an answer clears the error the last save left behind.</summary>
    private void Answer(HazardQuestionDto q, bool yes)
    {
        _answers[q.QuestionId].Answer = yes;
        _problem = null;
    }

    /// <summary>
    /// The categories an answer has skipped. Only the questions that decide
    /// the skip are still asked in a skipped category.
    /// </summary>
    private HashSet<int> Skipped
    {
        get
        {
            HashSet<int> skipped = [];

            if (_data is null)
            {
                return skipped;
            }

            foreach (HazardQuestionDto q in _data.Sections
                         .SelectMany(s => s.Questions)
                         .Where(q => q.Skips.Count > 0))
            {
                // A question whose answer equals its SkipsOn value skips every category in its
                // Skips list; a question not yet answered yields null and skips nothing.
                if (AnswerOf(q) == q.SkipsOn)
                {
                    skipped.UnionWith(q.Skips);
                }
            }

            return skipped;
        }
    }

    /// <summary>The questions this assessment asks, in order.</summary>
    private List<HazardQuestionDto> Asked => _data is null
        ? []
        : _data.Sections
            .SelectMany(s => s.Questions.Where(q => !Skipped.Contains(s.CategoryId) || q.Skips.Count > 0))
            .ToList();

    /// <summary>An answer that marks a hazard rates its risk and gives details.</summary>
    private bool Complete(HazardQuestionDto q) =>
        _answers[q.QuestionId] is { Answer: { } a } d
        && (a != q.HazardOn || (d.Risk.Length > 0 && d.Details.Trim().Length > 0));

    /// <summary>All of it answered — and, when confirming, ticked.</summary>
    private bool CanGo =>
        Doing ? Asked.All(Complete) : _tick;

    private string FootLine =>
        Doing
            ? $"{Asked.Count(Complete)} of {Asked.Count} answered"
            : IsConfirm ? "Confirming starts the 30 days again from today." : string.Empty;

    private async Task GoAsync()
    {
        // A second press while a save is in flight, or a press after the drawer closed, does
        // nothing.
        if (_open is not { } open || _busy)
        {
            return;
        }

        _busy    = true;
        _problem = null;

        try
        {
            // Only the questions still asked are sent; answers typed under a section that was
            // later skipped are left out, and Complete has already made sure every sent Answer has
            // a value.
            HazardWriteResultDto result = Doing
                ? await Api.SaveHazardAssessmentAsync(open.ClientId, new SaveHazardAssessmentRequest
                {
                    Answers = Asked.Select(q => new HazardAnswerRequest
                    {
                        QuestionId = q.QuestionId,
                        Answer     = _answers[q.QuestionId].Answer!.Value,
                        Risk       = _answers[q.QuestionId].Risk,
                        Details    = _answers[q.QuestionId].Details,
                        Mitigation = _answers[q.QuestionId].Mitigation,
                    }).ToList(),
                })
                : await Api.ConfirmHazardAssessmentAsync(open.ClientId);

            // A problem the server returns keeps the drawer open with what was typed; only a clean
            // result closes it and reports back through OnDone.
            if (result.Problem is { } error)
            {
                _problem = error;
                return;
            }

            // The drawer is closed before OnDone runs, so the client's page refreshes with the
            // drawer already gone.
            _open = null;
            if (open.OnDone is { } done)
            {
                await done();
            }
        }
        catch (Exception x)
        {
            _problem = x.ToUserMessage();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>What is typed for one question.</summary>
    private sealed class Draft
    {
        public bool? Answer     { get; set; }
        public string Risk      { get; set; } = string.Empty;
        public string Details   { get; set; } = string.Empty;
        public string Mitigation { get; set; } = string.Empty;
    }
}
