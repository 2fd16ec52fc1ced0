using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Puts a feedback answers file into production.
///
/// <para>The page lists the file's answers, each against the report it answers
/// (<see cref="FeedbackAnswersFile.Preview"/>), showing the report's stage now and the
/// stage the answer gives it. The answers ready to go are ticked at first; the ticked
/// ones are sent to the service in one request, and the service's result is handed on
/// through <see cref="OnApplied"/>.</para>
/// </summary>
public partial class FeedbackImportView
{
    /// <summary>The file the page opened on.</summary>
    [Parameter, EditorRequired] public FeedbackAnswersRead File { get; set; } = null!;

    /// <summary>The file's name, shown first in the subline.</summary>
    [Parameter, EditorRequired] public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// The reports the answers are previewed against; the preview finds a report by
    /// <see cref="FeedbackReportDto.Id"/> (<see cref="FeedbackAnswersFile.Preview"/>).
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<FeedbackReportDto> Reports { get; set; } = Array.Empty<FeedbackReportDto>();

    /// <summary>Back to the feedback list.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Raised with the service's result once the answers are applied.</summary>
    [Parameter] public EventCallback<ImportFeedbackAnswersResult> OnApplied { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private IReadOnlyList<FeedbackPreviewRow> _rows = Array.Empty<FeedbackPreviewRow>();
    /// <summary>
    /// These are the answer ids the user has ticked. The set is rebuilt by TickReady when a new
    /// file arrives.
    /// </summary>
    private readonly HashSet<int> _ticked = new();
    private FeedbackAnswersRead? _previewed;
    private bool _clearClosed = true;
    private bool _applying;
    private string? _failure;

    // ---------------- display -------------------------------------------

    /// <summary>
    /// Rebuilds the preview, and ticks the ready rows, only when a new file arrives.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Parameters are set again on every parent render, so the preview is rebuilt only when a
        // different File instance arrives. Rebuilding on each render would undo the user's ticks.
        if (ReferenceEquals(_previewed, File)) return;
        _previewed = File;
        _rows = FeedbackAnswersFile.Preview(File.Answers, Reports);
        TickReady();
    }

    /// <summary>
    /// The lines shown above the entries: the last apply's failure first, then the
    /// file's own problems.
    /// </summary>
    private List<string> Lines
    {
        get
        {
            var lines = new List<string>(File.Problems);
            // The apply failure goes above the file's own problems.
            if (_failure is { } failure) lines.Insert(0, failure);
            return lines;
        }
    }

    private string Subline
    {
        get
        {
            var parts = new List<string> { FileName, Count(_rows.Count, "answer") };
            Tally(FeedbackPreviewState.Ready, "ready");
            Tally(FeedbackPreviewState.Since, "answered since it was drafted");
            Tally(FeedbackPreviewState.Same, "already so");
            Tally(FeedbackPreviewState.Refused, "cannot be applied");
            // Unreadable entries are counted from File.Problems rather than from the rows.
            if (File.Problems.Count > 0) parts.Add($"{File.Problems.Count:N0} did not read");
            return string.Join(" · ", parts);

            void Tally(FeedbackPreviewState state, string words)
            {
                var n = _rows.Count(r => r.State == state);
                if (n > 0) parts.Add($"{n:N0} {words}");
            }
        }
    }

    /// <summary>
    /// The number is formatted with N0 for the current culture. For example, 1 gives "1 answer" and
    /// 1200 gives "1,200 answers" in English cultures.
    /// </summary>
    private static string Count(int n, string noun) => $"{n:N0} {noun}{(n == 1 ? "" : "s")}";

    private static string From(FeedbackReportDto report)
    {
        // When a report has no sender name, the sender id is shown instead, for example "User 42".
        var who = string.IsNullOrWhiteSpace(report.SentByName) ? $"User {report.SentById}" : report.SentByName;
        var kind = FeedbackText.KindLabel(report.Kind);
        return $"{kind} from {who} · {FeedbackText.AppName(report.Product)}{(report.ClearedAt is null ? "" : " · cleared from the list")}";
    }

    /// <summary>
    /// Ready and any other state map to "ready".
    /// </summary>
    private static string StateKey(FeedbackPreviewState state) => state switch
    {
        FeedbackPreviewState.Since => "since",
        FeedbackPreviewState.Same => "same",
        FeedbackPreviewState.Refused => "refused",
        _ => "ready",
    };

    // ---------------- the work-list -------------------------------------

    private void Tick(FeedbackPreviewRow row, bool ticked)
    {
        // Untickable rows ignore checkbox changes, so their ids never enter the set this way.
        if (!row.Tickable) return;
        if (ticked) _ticked.Add(row.Answer.Id); else _ticked.Remove(row.Answer.Id);
    }

    /// <summary>Unticks every answer.</summary>
    private void TickNone() => _ticked.Clear();

    /// <summary>
    /// Ticks only the answers the preview ticks at first.
    /// </summary>
    private void TickReady()
    {
        _ticked.Clear();
        foreach (var row in _rows.Where(r => r.TickedAtFirst)) _ticked.Add(row.Answer.Id);
    }

    private string ApplyLabel => _applying ? "Applying…" : $"Apply {Count(_ticked.Count, "answer")}";

    // ---------------- apply ---------------------------------------------

    private async Task ApplyAsync()
    {
        // This blocks a second request while one is in flight, and an apply with nothing ticked.
        if (_applying || _ticked.Count == 0) return;
        _applying = true;
        // A failure from the last attempt is dropped before retrying so that it does not linger.
        _failure = null;
        // This renders the busy label and disabled controls before the request starts.
        StateHasChanged();
        try
        {
            var request = new ImportFeedbackAnswersRequest
            {
                Answers = _rows.Where(r => r.Tickable && _ticked.Contains(r.Answer.Id))
                               .Select(r => r.ToRequest()).ToList(),
                ClearClosed = _clearClosed,
            };
            var result = await Api.ImportFeedbackAnswersAsync(request);
            // OnApplied is raised only on success. On failure the rows and ticks stay as they
            // were, so the user can retry.
            await OnApplied.InvokeAsync(result);
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A 404 means the service cannot import answers yet.
            _failure = "Nothing was applied. Your organisation's Raldalio is not ready to "
                     + "import answers yet: it needs the update that brings it.";
        }
        catch (Exception ex)
        {
            _failure = "Nothing was applied. " + ex.ToUserMessage();
        }
        finally
        {
            // This runs on every outcome, so the controls always come back after success or
            // failure.
            _applying = false;
            StateHasChanged();
        }
    }
}
