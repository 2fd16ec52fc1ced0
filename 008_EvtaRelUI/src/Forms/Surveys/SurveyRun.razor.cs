using Raldalio.Application.DTOs.Forms;
using EvtaRel.UI.Services.Editors;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Forms.Surveys;

/// <summary>
/// Answers a survey you were sent. A dialog, on the same footing as every other dialog, so the
/// things the shell already does for a dialog are here for a survey too.
///
/// One question is on screen at a time. Nobody is being asked everything at once, and how long a
/// thing will take is the first thing they see.
/// </summary>
public partial class SurveyRun : ComponentBase, IDisposable
{
    /// <summary>What is being asked, everything about the reply that is not the replies themselves.</summary>
    [Parameter, EditorRequired] public SurveyInviteDto Invite { get; set; } = null!;

    /// <summary>
    /// Postpones it. The host checks whether it is still answerable and says so when it is not,
    /// which comes back as a message rather than an exception so that the dialog stays up and says
    /// it.
    /// </summary>
    [Parameter] public Func<Task<string?>>? OnLater { get; set; }

    /// <summary>
    /// Sends the reply. The host reports a reason to show, and that comes back rather than
    /// thrown, so that a reply which fell outside its window is seen as what it is and the
    /// dialog stays open with what was typed still in it.
    /// </summary>
    [Parameter] public Func<AnswerSurveyRequest, Task<string?>>? OnSend { get; set; }

    /// <summary>Closes you out.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Whether this runs as a route rather than as an overlay; the page is the window.</summary>
    [Parameter] public bool Inline { get; set; }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Parameter] public string Tenant { get; set; } = "us";

    private enum Step { Invite, Question, Name, Done, Later }

    private Step _step = Step.Invite;
    private int _at;

    /// <summary>What was answered, by question key.</summary>
    private readonly Dictionary<string, string> _answers = new();

    private bool? _gaveName;
    private bool _busy;
    private string? _failure;

    /// <summary>The two ways to put a name to an answer, and the line naming each.</summary>
    private static readonly IReadOnlyList<(bool Name, string Label, string Sub)> NameOptions = new[]
    {
        (true,  "Yes, add my name", "Your name goes with your answers."),
        (false, "No, keep it anonymous", "Nobody can see which answers are yours.")
    };

    private bool _focus = true;
    private ElementReference _title;
    private IDisposable? _tracked;

    /// <summary>
    /// Only a send-capable dialog on a question or the name step with at least one non-blank answer
    /// reports unsaved work; a whitespace-only answer does not count.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => OnSend is not null && _step is Step.Question or Step.Name && _answers.Values.Any(a => !string.IsNullOrWhiteSpace(a))
                ? "Survey answers"
                : null,
            Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus moves once per step change, because Go sets the flag and this clears it before
        // awaiting, so later renders leave focus where the user put it.
        if (!_focus) return;
        _focus = false;
        try { await _title.FocusAsync(); }
        catch (Exception) { /* a render moved it; the heading still speaks on navigation */ }
    }

    private void Go(Step step, int at = 0)
    {
        _step = step;
        _at = at;
        // Moving to any step clears a reported failure, so an old reason never shows on a new
        // screen.
        _failure = null;
        _focus = true;
    }

    private List<SurveyQuestionDto> Asked =>
        SurveyQuestionDto.Asked(Invite.Questions, _answers);

    private void Start() => Go(Step.Question, 0);

    /// <summary>
    /// Back from the first question stays on it.
    /// </summary>
    private void Back() => Go(Step.Question, Math.Max(0, _at - 1));

    private async Task NextAsync()
    {
        // The asked list is rebuilt from the current answers, so a changed answer can change which
        // questions follow; _at indexes that fresh list.
        var q = Asked[_at];

        // An open question that was left empty is kept as an empty answer, so that it counts as
        // seen.
        if (q.IsText) _answers.TryAdd(q.Key, "");

        // The count is read after the empty answer is recorded, so a text answer that alters what
        // is asked is already reflected.
        if (_at < Asked.Count - 1) { Go(Step.Question, _at + 1); return; }

        // Only anonymous surveys ask whether to add a name; for any other privacy _gaveName stays
        // null when sent.
        if (Invite.Privacy == SurveyPrivacy.Anonymous) { Go(Step.Name); return; }

        await SendAsync();
    }

    private async Task SendAsync()
    {
        _busy = true;
        _failure = null;
        try
        {
            var reason = OnSend is null ? null : await OnSend(new AnswerSurveyRequest
            {
                Answers = AskedAnswers(),
                GaveName = _gaveName
            });
            // A null reason means it went through; otherwise the step and every typed answer stay
            // as they were.
            if (reason is null) Go(Step.Done);
            else _failure = reason;
        }
        finally
        {
            // Cleared even when OnSend throws, so the send button is never left disabled; the
            // exception still propagates.
            _busy = false;
        }
    }

    // Answers to questions that are no longer asked stay held, but only what is still asked is
    // sent.
    private Dictionary<string, string> AskedAnswers() =>
        Asked.Where(x => _answers.ContainsKey(x.Key))
            .ToDictionary(x => x.Key, x => _answers[x.Key]);

    private async Task LaterAsync()
    {
        // With no host handler, putting it off always succeeds.
        var reason = OnLater is null ? null : await OnLater();
        if (reason is null) Go(Step.Later);
        else _failure = reason;
    }

    /// <summary>
    /// Escape leaves, as it does for every dialog here. On the ending steps it simply closes;
    /// elsewhere it puts the survey off, as <see cref="LaterAsync"/> does.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Escape") return;
        // On the ending steps there is nothing to postpone, so Escape only closes.
        if (_step is Step.Done or Step.Later) await OnClose.InvokeAsync();
        else await LaterAsync();
    }
}
