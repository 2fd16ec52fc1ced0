using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Phone;

public partial class PfQuizRun
{
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();

    /// <summary>The person's quiz progress, or null where there is no record yet.</summary>
    [Parameter] public FormQuizStateDto? Quiz { get; set; }

    [Parameter] public int RecordId { get; set; }

    /// <summary>Tells the page the record has moved, so the summary shows the new state
    /// without a second trip to the server.</summary>
    [Parameter] public EventCallback<FormRecordDto> Moved { get; set; }

    /// <summary>Sends the record off for review once the quiz is passed. Supplied by the page.</summary>
    [Parameter] public EventCallback Send { get; set; }

    /// <summary>The design page's preview of this body, where there is one. A quiz in a
    /// preview has no record to mark: the page keeps its own copy of the quiz state and this
    /// run marks the choices into it, so the design page reads exactly as the record page does.</summary>
    [Parameter] public FormPreview? Preview { get; set; }

    /// <summary>The preview's quiz was marked in the run.</summary>
    [Parameter] public EventCallback<string> Marked { get; set; }

    private IReadOnlyList<FormFieldDef> Questions => FormQuiz.Questions(Body);

    /// <summary>Where the questions are being asked. Moving on is a plain move: stepping back
    /// does not unmark anything, so the questions already answered stay passed.</summary>
    private int _at = -1;

    private int _attempt;

    /// <summary>The choices made on the screen now, per question, until a check marks them.</summary>
    private readonly Dictionary<string, List<string>> _picks = new();

    /// <summary>The check did not pass, but a tried question sets its reading first, so the
    /// person sees why before they try again.</summary>
    private bool _wrong;

    private bool _busy;
    private bool _focus;
    private string? _failure;
    private ElementReference _title;
    /// <summary>
    /// A fresh id per instance keeps the aria label ids unique when more than one run is on a page.
    /// </summary>
    private readonly string _id = $"pf-qz-{Guid.NewGuid():N}";

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.IFileOpener FileOpener { get; set; } = null!;

    protected override void OnParametersSet()
    {
        // A fresh attempt puts the person back at the first question, and any half-checked
        // answers from the last one go.
        if (Quiz is not null && Quiz.Attempts.Count != _attempt)
        {
            // The count of attempts is how a new attempt is spotted: a retake adds one, and the
            // next parameter set starts the run over.
            _attempt = Quiz.Attempts.Count;
            _at = -1;
            _picks.Clear();
            _wrong = false;
        }

        // Opening the run starts at the first question not yet passed, so going back in keeps
        // the questions that were already answered.
        if (_at < 0 && Quiz is not null)
        {
            // A question with no state on the record counts as not passed, so it is where the run
            // opens. When every question is passed, the tuple is default and its field is null, so
            // the run opens on the summary.
            var first = Questions.Select((f, i) => (f, i)).FirstOrDefault(x => StateOf(x.f)?.Passed != true);
            _at = first.f is null ? Questions.Count : first.i;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus only moves after a step change, not on every render, so typing or ticking keeps
        // focus where it is.
        if (!_focus) return;
        _focus = false;
        // A question is a wall of text until the person has seen it, so the step change puts
        // them back at the top of it rather than leaving them mid-page.
        try { await _title.FocusAsync(); }
        catch (Exception ex) when (ex is Microsoft.JSInterop.JSException or InvalidOperationException) { }
    }

    /// <summary>
    /// Every step change clears the held wrong answer, so moving away and back does not keep the
    /// reading forced open.
    /// </summary>
    private void Go(int at) { _at = at; _wrong = false; _focus = true; }
    private void Next() => Go(_at + 1);
    /// <summary>
    /// Back stops at the first question and never goes below zero.
    /// </summary>
    private void Back() => Go(Math.Max(0, _at - 1));

    /// <summary>
    /// Only absolute http and https addresses become links. Anything else returns null and no link
    /// is shown.
    /// </summary>
    private static string? Web(string? url)
        => Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp) ? u.ToString() : null;

    // ---------- One question

    private FormQuizQuestionDto? StateOf(FormFieldDef q)
        => Quiz?.Questions.FirstOrDefault(x => x.Key == q.Key);

    private List<string> Picks(FormFieldDef q)
        => _picks.TryGetValue(q.Key, out var picks) ? picks : [];

    private void Pick(FormFieldDef q, string key)
    {
        var picks = Picks(q);
        // With several allowed, a pick toggles the option in or out of a new list. With one
        // allowed, it replaces the list, so the last tap wins.
        _picks[q.Key] = q.Quiz.Several
            ? picks.Contains(key) ? picks.Where(k => k != key).ToList() : [.. picks, key]
            : [key];
    }

    /// <summary>How an option reads once the answer is marked: the right answer, and the
    /// answer given when it was wrong.</summary>
    private static string? Mark(FormQuizQuestionDto? st, string key, bool locked)
    {
        if (!locked || st is null) return null;
        // The right answer is only flagged when the question was not got right, so a right answer
        // reads as "Your answer" alone.
        if (st.Correct?.Contains(key) == true && !st.Right) return "The right answer";
        if (st.Answer.Contains(key)) return "Your answer";
        return null;
    }

    private static string WrongLine(FormQuizQuestionDto? st) => st?.Wrong.Count switch
    {
        0 or null => string.Empty,
        1 => "1 wrong attempt",
        var n => $"{n} wrong attempts",
    };

    private async Task OpenDocumentAsync(Guid documentId)
    {
        try
        {
            var (bytes, name, type) = await Api.DownloadDocumentAsync(documentId);
            await FileOpener.OpenAsync(name, type, bytes);
        }
        catch (Exception ex) { _failure = $"The document did not open: {ex.ToClause()}"; }
    }

    /// <summary>Marks the ticked choices, keeping what has been checked on the record.</summary>
    private async Task CheckAsync(FormFieldDef q)
    {
        // The wrong count before the check is kept so Settle can tell whether this check added a
        // wrong mark. For example, 1 before and 2 after means this answer was wrong.
        var before = StateOf(q)?.Wrong.Count ?? 0;

        // A preview has no record to mark, so the page's own quiz state is marked instead: the
        // design page reads exactly as the record page does.
        if (Preview is { } preview)
        {
            preview.Check(q.Key, Picks(q));
            await Marked.InvokeAsync(q.Key);
            Settle(q, before, preview.Quiz);
            return;
        }

        var record = await RunAsync(() => Api.CheckFormQuizAsync(RecordId, q.Key, Picks(q)));
        if (record is not null) Settle(q, before, record.Quiz);
    }

    /// <summary>Whether the check passed, or a tried question failed: a wrong answer sets its
    /// reading and waits on Answer again, so the person reads it before they try again.</summary>
    private void Settle(FormFieldDef q, int before, FormQuizStateDto? quiz)
    {
        var state = quiz?.Questions.FirstOrDefault(x => x.Key == q.Key);
        // Only a wrong mark added by this check, on a question that allows a retry, holds the
        // person on the reading. A question answered once is held by WaitingOnAcknowledgement on
        // the state instead.
        _wrong = state is not null && !state.Passed && state.Wrong.Count > before && q.Quiz.RetryWhenWrong;
    }

    /// <summary>Confirms the reading of a question that is only answered once to move on.</summary>
    private async Task AcknowledgeAsync(FormFieldDef q)
    {
        // The preview is acknowledged with the current time from NzClock, as the record would be.
        if (Preview is { } preview) { preview.Acknowledge(q.Key, NzClock.Now); await Marked.InvokeAsync(q.Key); return; }
        await RunAsync(() => Api.AcknowledgeFormQuizAsync(RecordId, q.Key));
    }

    /// <summary>Clears the choices of a question answered wrong, so it can be answered again.</summary>
    private void AnswerAgain(FormFieldDef q)
    {
        _picks.Remove(q.Key);
        _wrong = false;
    }

    /// <summary>Starts the quiz again.</summary>
    private async Task AgainAsync()
    {
        if (Preview is { } preview)
        {
            preview.TakeAgain();
            // The page is told with the first question's key, or an empty key when the body has
            // none.
            await Marked.InvokeAsync(Questions.FirstOrDefault()?.Key ?? string.Empty);
            return;
        }
        await RunAsync(() => Api.TakeFormQuizAgainAsync(RecordId));
    }

    /// <summary>Runs a quiz move and puts the record the server returns back on the page.</summary>
    private async Task<FormRecordDto?> RunAsync(Func<Task<FormMoveResultDto>> call)
    {
        // Clearing the failure first means an old message never sits beside the result of a new
        // move.
        _busy = true; _failure = null;
        try
        {
            var result = await call();
            if (result.Ok && result.Record is { } record)
            {
                /// <summary>
                /// The page gets the record before it is returned, so the summary reads the new
                /// state without another trip to the server.
                /// </summary>
                await Moved.InvokeAsync(record);
                return record;
            }
            // A call that reports Ok but returns no record is also shown as a failure.
            _failure = result.Message ?? "That did not go through.";
        }
        catch (Exception ex) { _failure = $"Nothing was marked: {ex.ToClause()}"; }
        finally { _busy = false; }
        return null;
    }
}
