/*
 * Shows one person's medication chart and lets the user act on it. OnParametersSetAsync loads the
 * chart through a kept load keyed by person, and the grid columns and cards render its medicines.
 * A medicine can be marked critical in place, or a side panel can be opened for either a medicine
 * review or a prescription line's second check; only one of the two is open at a time. Each save
 * sends the panel's request id, reloads the chart and shows a done message that clears itself. The
 * editor registry is asked whether unsaved panel work exists, the freshness tracker can trigger
 * reloads, and Dispose releases both and the message timer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Core.Medications;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A person's medications: the dose chart and the medicines list, with a side panel
/// that records a medicine's review or the second check of a prescription line.
/// </summary>
public partial class ProfileMedicationsTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Builds one segment option per distinct outcome value, with the enum name as its value and
    /// the label from MedicationRules.OutcomeWord; Distinct drops names that share a value.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> OutcomeOptions =
        Enum.GetValues<ReviewOutcome>().Distinct()
            .Select(o => new DsSegment.Option(o.ToString(), MedicationRules.OutcomeWord(o), null, null, false))
            .ToArray();

    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>Opened at its dose chart, or at medicines.</summary>
    [Parameter] public string Pane { get; set; }

    [CascadingParameter] public FreshnessTracker Freshness { get; set; }

    private FreshnessSource _freshnessSource;
    private KeptLoad _kept;
    /// <summary>
    /// Created from the service provider on first use and kept for the component's life.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Inject] private IRaldalioApiClient Api { get; set; }
    [Inject] private EditorRegistry Editors { get; set; }
    [Inject] private IServiceProvider Provider { get; set; }

    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // The callback names the unsaved work. A review counts only once its fingerprint differs
        // from the one taken when it opened; a second check counts once compared is ticked.
        // Otherwise it returns null.
        _tracked = Editors.Track(
            () => _review != null && ReviewTyping() != _reviewOpenedAs ? "Medicine review"
                : _check is not null && _compared ? "Second check" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }

    private IDisposable _tracked;

    /// <summary>
    /// The review's fingerprint when it was opened, so an untouched review holds nothing.
    /// </summary>
    private string _reviewOpenedAs = "";

    /// <summary>The review's fingerprint as it stands.</summary>
    private string ReviewTyping() => FormFingerprint.Of(new
    {
        By = _by ?? "",
        Notes = _notes ?? "",
        Outcome = _outcome,
        On = _on,
        Next = _next,
    });

    /// <summary>"medicines", or "chart" where the address says nothing.</summary>
    private string _pane = "chart";

    /// <summary>
    /// The client whose chart is held; zero until the first load.
    /// </summary>
    private int _loadedFor;

    protected override async Task OnParametersSetAsync()
    {
        // Registered once, so the tracker can call LoadAsync again later.
        _freshnessSource ??= Freshness?.Register(LoadAsync);
        // A re-render with the same ClientId, say 7, and a chart already held does no request. A
        // failed load leaves the chart null, so the next parameter set tries again. Pane is read
        // only below this line, so a changed Pane alone does not move the view.
        if (_loadedFor == ClientId && _chart != null) return;
        // A new client drops the old chart so it is never shown under the wrong person.
        if (_loadedFor != ClientId) _chart = null;
        _loadedFor = ClientId;
        _pane = Pane == "medicines" ? "medicines" : "chart";
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // A null reply becomes ChartRefused, so a refusal reads differently from a network or
            // server error.
            await Kept.RunAsync<ClientChartDto>(KeptKeys.Person(ClientId) + "medications",
                async () => await Api.GetMedicationChartAsync(ClientId) ?? throw new ChartRefused(),
                chart =>
                {
                    _chart = chart;
                    _failure = null;
                    _freshnessSource?.Loaded();
                },
                StateHasChanged,
                null);
        }
        catch (ChartRefused)
        {
            _chart = null;
            _failure = "This chart is not one you can open.";
        }
        catch (Exception ex)
        {
            // Unlike a refusal, other errors keep any chart already on screen.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Zero or a negative count gives null, so no badge is shown: 3 stays 3, 0 becomes null.
    /// </summary>
    private static int? Tally(int n) => n <= 0 ? null : n;

    /// <summary>
    /// Invariant year-month-day text sorts in day order as plain strings.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Anything not exactly in this form, such as a one-digit month, gives null.
    /// </summary>
    private static DateTime? Parse(string s) =>
        DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : null;

    private void ShowPane(string pane) => _pane = pane;

    private void ToggleEnded() => _endedOpen = !_endedOpen;

    private ClientChartDto _chart;
    private string _failure;
    private string _done;
    private string _problem;

    /// <summary>Who reviewed it; left empty, the review is the user's.</summary>
    private string _by;

    /// <summary>The reasoning the decision wants recorded with it, where it wants one.</summary>
    private string _notes;

    /// <summary>Whether inactive medicines are listed too; off until asked.</summary>
    private bool _endedOpen;

    private bool _saving;
    private bool _compared;

    /// <summary>Clears the done message after a while; a newer message cancels the older timer.</summary>
    private CancellationTokenSource _doneCts;

    /// <summary>
    /// Rebuilt on every read. Several lambdas read _chart.Today, so the grid needs a loaded chart.
    /// A missing next review sorts as "9999", after every real day. The review sort key is the
    /// state number followed by the day, so rows group by state first.
    /// </summary>
    private IReadOnlyList<GridColumn<ChartMedicineDto>> _columns => new[]
    {
        new GridColumn<ChartMedicineDto> { Key = "med", Label = "Medicine", Width = "minmax(200px,1.6fr)",
            Noun = "medicine", Groupable = false, Value = r => r.Name, Sub = MedicationChartRules.MedicineSub },
        new GridColumn<ChartMedicineDto> { Key = "sched", Label = "Default schedule", Width = "minmax(150px,1fr)",
            Tone = "muted", Noun = "schedule", Groupable = false, Value = MedicationChartRules.DefaultSchedule },
        new GridColumn<ChartMedicineDto> { Key = "next", Label = "Next review", Width = "minmax(120px,0.6fr)",
            Mono = true, Noun = "next review", Groupable = false,
            Value = r => r.NextReviewOn is { } d ? MedicationChartRules.Day(d) : "",
            SortValue = r => r.NextReviewOn is { } d ? Iso(d) : "9999" },
        new GridColumn<ChartMedicineDto>
        {
            Key = "review", FilterSection = "Status", Label = "Review", Width = "minmax(110px,0.5fr)",
            Filter = true, Groupable = true, Noun = "review state",
            Value = r => MedicationRules.ReviewStateWord(MedicationChartRules.ReviewState(r, _chart.Today)),
            SortValue = r => $"{(int)MedicationChartRules.ReviewState(r, _chart.Today)}"
                           + (r.NextReviewOn is { } d ? Iso(d) : "9999"),
            Render = r => ReviewCell(MedicationChartRules.ReviewState(r, _chart.Today)),
        },
        new GridColumn<ChartMedicineDto> { Key = "status", FilterSection = "Status", Label = "Status",
            Width = "minmax(100px,0.4fr)", Tone = "muted", Filter = true, Groupable = true, Noun = "status",
            Value = r => r.IsActive ? "Active" : "Inactive" },
        new GridColumn<ChartMedicineDto>
        {
            Key = "critical", FilterSection = "Status", Label = "Critical", Width = "minmax(110px,0.4fr)",
            Filter = true, Groupable = true, Noun = "critical",
            Value = r => r.IsCritical ? "Critical" : "Not critical",
            Render = CriticalCell,
        },
        GridColumn<ChartMedicineDto>.RecordId(r => r.Id, "ID", true),
    };

    /// <summary>
    /// Shared by every instance and judged against the machine's today, not the chart's. Overdue or
    /// unreviewed shows Due with a warning, Due shows Soon, and otherwise critical, stopped or no
    /// badge for an active medicine.
    /// </summary>
    private static readonly GridCards<ChartMedicineDto> _tiles = new()
    {
        Key = "ClientObservations",
        Title = m => m.Name, Sub = MedicationChartRules.MedicineSub,
        Status = r => MedicationChartRules.ReviewState(r, DateTime.Today) switch
        {
            MedicineReviewState.Overdue or MedicineReviewState.Unreviewed => ("Due", "warn"),
            MedicineReviewState.Due => ("Soon", null),
            _ => r.IsCritical ? ("Critical", "warn") : r.IsActive ? null : ("Stopped", "off"),
        },
        Labels = r => r.IsCritical ? new[] { "Critical" } : Array.Empty<string>(),
        Id = r => $"med-{r.Id}",
    };

    /// <summary>Which medicine is being changed just now — so its switch can wait.</summary>
    private int? _criticalBusy;

    private async Task MarkCriticalAsync(ChartMedicineDto m, bool on)
    {
        // Records which medicine's switch is waiting, and is cleared in finally on every path.
        _criticalBusy = m.Id;
        try
        {
            var result = await Api.MarkMedicineCriticalAsync(ClientId,
                m.Id, new MarkCriticalRequest { Critical = on });
            if (result.Problem is { } problem)
            {
                // A refusal is shown as the done message and the row keeps its old value.
                ShowDone(problem);
                return;
            }
            // Updates the row in place rather than reloading the chart.
            m.IsCritical = on;
            ShowDone(on ? $"{m.Name} marked critical" : $"{m.Name} no longer critical");
        }
        catch (Exception ex)
        {
            ShowDone(ex.ToUserMessage());
        }
        finally
        {
            _criticalBusy = null;
        }
    }

    // ---- the review, as a side panel ----

    private Raldalio.Application.DTOs.Medications.ChartMedicineDto _review;
    private ReviewOutcome _outcome = ReviewOutcome.Continue;
    private DateTime _on;
    private DateTime _next;

    /// <summary>
    /// Set afresh each time a panel opens, so every save from that panel carries the same id.
    /// </summary>
    private string _requestId;

    private void OpenReview(Raldalio.Application.DTOs.Medications.ChartMedicineDto m)
    {
        // Does nothing without review rights on the chart or for an inactive medicine.
        if (_chart is not { CanReview: true } || !m.IsActive) return;
        _review = m;
        _check = null;
        _by = null;
        _notes = null;
        _outcome = ReviewOutcome.Continue;
        _on = _chart.Today;
        // The review defaults to the chart's today and the default next review from that day.
        _next = MedicationChartRules.DefaultNextReview(_chart.Today);
        _problem = null;
        _requestId = Guid.NewGuid().ToString();
        // Taken after every field is reset, so an untouched review counts as no change.
        _reviewOpenedAs = ReviewTyping();
    }

    private async Task SaveReviewAsync()
    {
        // Ignored while a save is running, so a double click sends one request.
        if (_review is not { } m || _saving) return;
        _saving = true;
        _problem = null;
        try
        {
            var result = await Api.ReviewMedicineAsync(ClientId, m.Id,
                new ReviewMedicineRequest
                {
                    ReviewedBy = _by,
                    ReviewedOn = _on,
                    Outcome = _outcome,
                    NextReviewOn = _outcome != ReviewOutcome.Stop ? _next : null,
                    Notes = _notes,
                    ClientRequestId = _requestId,
                });
            if (!result.Ok)
            {
                // Prefers the server's problem, then its question, then a fixed message.
                _problem = result.Problem ?? result.Ask ?? "The review was not saved.";
                return;
            }
            ClosePanel();
            await LoadAsync();
            ShowDone("Review saved");
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Unreadable text is ignored and the last good day stays.
    /// </summary>
    private void SetOn(string value)
    {
        var on = Parse(value);
        if (on is null) return;
        // The next review follows the day reviewed while it is still the default.
        if (_next == MedicationChartRules.DefaultNextReview(_on))
            _next = MedicationChartRules.DefaultNextReview(on.Value);
        _on = on.Value;
        _problem = null;
    }

    /// <summary>
    /// An open review takes the title before a check.
    /// </summary>
    private string PanelTitle => _review is not null ? $"Review {_review.Name}"
        : _check is { } c ? c.Line.Name
        : "Medications";

    /// <summary>
    /// With neither panel open, SaveCheckAsync returns at its guard.
    /// </summary>
    private Task SavePanelAsync() => _review is not null ? SaveReviewAsync() : SaveCheckAsync();

    // ---- the second check of a prescription line ----

    private (Raldalio.Application.DTOs.Medications.ChartPrescriptionDto Rx,
             Raldalio.Application.DTOs.Medications.ChartLineDto Line)? _check;

    private void OpenCheck(Raldalio.Application.DTOs.Medications.ChartPrescriptionDto rx,
                           Raldalio.Application.DTOs.Medications.ChartLineDto line)
    {
        _check = (rx, line);
        _review = null;
        // Starts unticked, so an opened check holds no unsaved work until it is ticked.
        _compared = false;
        _problem = null;
        _requestId = Guid.NewGuid().ToString();
    }

    private async Task SaveCheckAsync()
    {
        if (_check is not { } check || _saving) return;
        _saving = true;
        _problem = null;
        try
        {
            var result = await Api.CheckMedicationLineAsync(ClientId, check.Line.Id,
                new CheckLineRequest { Compared = _compared, ClientRequestId = _requestId });
            if (!result.Ok)
            {
                _problem = result.Problem ?? "The check was not saved.";
                return;
            }
            ClosePanel();
            await LoadAsync();
            ShowDone("Line checked");
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Leaves the entered values in place; the next open resets them.
    /// </summary>
    private void ClosePanel()
    {
        _review = null;
        _check = null;
        _problem = null;
    }

    private void ShowDone(string words)
    {
        _done = words;
        // Cancels the older timer so it cannot clear this newer message early.
        _doneCts?.Cancel();
        _doneCts = new CancellationTokenSource();
        var token = _doneCts.Token;
        // The 4000 ms wait continues on the thread pool, so the re-render goes through
        // InvokeAsync.
        _ = Task.Delay(4000, token).ContinueWith(t =>
        {
            if (t.IsCanceled) return;
            _done = null;
            InvokeAsync(StateHasChanged);
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Stops the unsaved-work tracking, cancels a pending message timer and disposes the freshness
    /// registration.
    /// </summary>
    public void Dispose()
    {
        _tracked?.Dispose();
        _doneCts?.Cancel();
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// Marks a chart request that returned null, caught only in LoadAsync.
    /// </summary>
    private sealed class ChartRefused : Exception
    {
    }
}
