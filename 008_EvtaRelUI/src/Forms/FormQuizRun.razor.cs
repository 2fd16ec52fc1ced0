using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Runs a form's quiz: one question at a time.
///
/// Through <c>Quiz</c> it answers against the server, where the answer is
/// marked. In the design room the page hands in a <see cref="Preview"/> and
/// nothing that is marked leaves the page. The verdict, the reading, the wrong
/// tries come back down; the answer the person has not given yet stays here in
/// `_picks` until they ask to check it.
/// </summary>
public partial class FormQuizRun : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IFileOpener FileOpener { get; set; } = default!;

    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();

    [Parameter] public FormQuizStateDto? Quiz { get; set; }

    [Parameter] public int RecordId { get; set; }

    [Parameter] public EventCallback<FormRecordDto> Moved { get; set; }

    [Parameter] public EventCallback Send { get; set; }

    /// <summary>The quiz held open in the design room.</summary>
    [Parameter] public FormPreview? Preview { get; set; }

    [Parameter] public EventCallback<string> Marked { get; set; }

    private IReadOnlyList<FormFieldDef> Questions => FormQuiz.Questions(Body);

    private async Task OpenDocumentAsync(Guid documentId)
    {
        try
        {
            var (bytes, name, mime) = await Api.DownloadDocumentAsync(documentId);
            await FileOpener.OpenAsync(name, mime, bytes);
        }
        catch (Exception ex)
        {
            _failure = "The document did not open: " + ex.ToUserMessage();
        }
    }

    /// <summary>Where you are in the quiz. Starts on the first that is not passed.</summary>
    private int _at = -1;

    /// <summary>Your unsent answers, by question. Back again and they are still here.</summary>
    private readonly Dictionary<string, List<string>> _picks = new();

    private int _attempt;

    /// <summary>The question you just missed, so the reading and the page to read it are on screen.</summary>
    private bool _wrong;

    private bool _busy;
    private string? _failure;

    protected override void OnParametersSet()
    {
        // A new attempt starts over, with nothing picked.
        if (Quiz is not null && Quiz.Attempts.Count != _attempt)
        {
            _attempt = Quiz.Attempts.Count;
            _at = -1;
            _picks.Clear();
            _wrong = false;
        }
        // Only a fresh start picks the position. Once it is set, new state from the server must
        // not move the person off the question they are looking at.
        if (_at >= 0 || Quiz is null) { return; }

        // Where you last left it. When there is nothing left, that is the score.
        var still = Questions.Select((f, i) => (f, i)).FirstOrDefault(x => StateOf(x.f) is not { Passed: true });
        // A default tuple has a null field, so no unpassed question puts the position one past the
        // end. The markup then shows the summary.
        _at = still.f is null ? Questions.Count : still.i;
    }

    /// <summary>A link a person may open. Anything else is dropped, even if the stored form names it.</summary>
    private static string? Web(string? url)
    {
        // Only absolute http and https addresses get through. Relative, malformed and other
        // schemes give null, and the markup then shows no link at all.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
        {
            return null;
        }
        return uri.ToString();
    }

    /// <summary>The state the server holds for a question. Null when there is no quiz state.</summary>
    private FormQuizQuestionDto? StateOf(FormFieldDef q) => Quiz?.Questions.FirstOrDefault(x => x.Key == q.Key);

    /// <summary>
    /// A question with nothing picked gets a new empty list that is not stored, so Pick always
    /// writes its result back.
    /// </summary>
    private List<string> Picks(FormFieldDef q) => _picks.TryGetValue(q.Key, out var p) ? p : [];

    private void Pick(FormFieldDef q, string key)
    {
        var picked = Picks(q);
        // With several answers a second tap takes the option out again. With one answer a tap
        // replaces the pick.
        _picks[q.Key] = q.Quiz.Several
            ? picked.Contains(key) ? picked.Where(k => k != key).ToList() : picked.Append(key).ToList()
            : [key];
    }

    /// <summary>
    /// How an option reads once a verdict is on the page. The verdict first, so a mark on its own does not
    /// have to be learned: a tick on what was chosen means nothing until you know whether it was right.
    /// </summary>
    private static string? Mark(FormQuizQuestionDto? st, string key, bool locked)
    {
        if (!locked || st is null) { return null; }
        // Correct answers are shown only after a miss. On a right answer the options read only
        // "Your answer".
        if (st.Correct?.Contains(key) == true && !st.Right) { return "Right answer"; }
        return st.Answer.Contains(key) ? "Your answer" : null;
    }

    /// <summary>How many times you have answered and been wrong, in this attempt.</summary>
    private static string WrongLine(FormQuizQuestionDto? st) => st?.Wrong.Count switch
    {
        null or 0 => "",
        1 => "1 wrong attempt",
        var n => n + " wrong attempts"
    };

    /// <summary>
    /// Marks the question against the server, or against the design room's own copy of the quiz.
    /// </summary>
    private async Task CheckAsync(FormFieldDef q)
    {
        // Taken before the call, since the state read after it is the new one. The difference
        // tells Settle whether this answer was the one marked wrong.
        var before = StateOf(q)?.Wrong.Count ?? 0;
        if (Preview is { } preview)
        {
            preview.Check(q.Key, Picks(q));
            // The preview changes its quiz in place. The page is told which question was marked
            // before the flag is settled from that same copy.
            await Marked.InvokeAsync(q.Key);
            Settle(q, before, preview.Quiz);
            return;
        }
        // Null means the call failed or was refused. The failure is already on screen, and the
        // flag is left as it was.
        var done = await RunAsync(() => Api.CheckFormQuizAsync(RecordId, q.Key, Picks(q)));
        if (done is not null)
        {
            Settle(q, before, done.Quiz);
        }
    }

    private void Settle(FormFieldDef q, int before, FormQuizStateDto? quiz)
    {
        // Only a question that asks for it is answered again; `_wrong` is how the card knows to keep
        // the reading on screen.
        var st = quiz?.Questions.FirstOrDefault(x => x.Key == q.Key);
        // Raised only when this check added a wrong try. Comparing with the count taken before the
        // call keeps an earlier miss, or a pass, from bringing the reading back. A question
        // without RetryWhenWrong waits on acknowledgement instead, so the flag stays off.
        _wrong = st is not null && !st.Passed && st.Wrong.Count > before && q.Quiz!.RetryWhenWrong;
    }

    // A question that is waiting on its reading is set aside by saying you have read it.
    private async Task AcknowledgeAsync(FormFieldDef q)
    {
        if (Preview is { } preview)
        {
            // The preview stamps the acknowledgement itself with the local clock, since no server
            // is there to do it.
            preview.Acknowledge(q.Key, NzClock.Now);
            await Marked.InvokeAsync(q.Key);
            return;
        }
        await RunAsync(() => Api.AcknowledgeFormQuizAsync(RecordId, q.Key));
    }

    private void AnswerAgain(FormFieldDef q)
    {
        _picks.Remove(q.Key);
        _wrong = false;
    }

    private void Next()
    {
        _at++;
        _wrong = false;
    }

    private async Task AgainAsync()
    {
        if (Preview is { } preview)
        {
            preview.TakeAgain();
            await Marked.InvokeAsync(Questions.FirstOrDefault()?.Key ?? "");
            return;
        }
        await RunAsync(() => Api.TakeFormQuizAgainAsync(RecordId));
    }

    /// <summary>Shared by the three quiz calls. They do not fail the way a form save does, so they report here.</summary>
    private async Task<FormRecordDto?> RunAsync(Func<Task<FormMoveResultDto>> call)
    {
        _busy = true;
        _failure = null;
        try
        {
            var result = await call();
            // A result that is Ok but carries no record counts as a failure too.
            if (result.Ok && result.Record is { } rec)
            {
                await Moved.InvokeAsync(rec);
                return rec;
            }
            _failure = result.Message ?? "That did not go through.";
        }
        catch (Exception ex)
        {
            // Only an ApiException's message is shown as it stands. Any other exception gets a
            // fixed line.
            _failure = ex is ApiException api ? api.Message : "The server did not answer. Nothing was marked.";
        }
        finally
        {
            // Cleared on every path, so the buttons come back even after an exception.
            _busy = false;
        }
        return null;
    }
}
