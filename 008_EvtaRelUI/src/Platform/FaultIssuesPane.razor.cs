/*
 * Shows a provider's grouped exception issues in a data grid and lets a person review their
 * reports, mark them fixed in a version, or clear that mark. Each load goes through KeptLoad under
 * a key built from the source list, so it can be replayed from the cache or, when quiet, fetched
 * again without clearing the grid. A load runs on start, again with the loading state when the
 * selected source changes, and quietly when Refresh is bumped, the freshness tracker asks, or an
 * action succeeds. Every action goes through ActAsync, which allows one action at a time, leaves a
 * one-line note and re-reads the issues. The count line, grid note and OnCount pill are all
 * derived from the last loaded queue.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>The exceptions a provider's clients are hitting, grouped by what actually went wrong rather than by the request that happened to carry it.</summary>
/// <remarks>
/// Grouping also decides whether something is already fixed: the fix is recorded on the signature, so the next client to send it lands on the same issue again.
/// </remarks>
public class FaultIssuesPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts non-null so the grid's first render shows the loading state before OnInitializedAsync
    /// has fetched anything.
    /// </summary>
    private GridLoading? _loading = new("Grouping this provider's failures", null);
    private KeptLoad? _kept;
    /// <summary>
    /// The Refresh value the last load answered; OnParametersSetAsync compares against it to spot a
    /// bump.
    /// </summary>
    private int _refreshed;
    private FreshnessSource? _freshnessSource;

    private FaultIssueQueue? _queue;
    private string? _error;
    /// <summary>
    /// The Source.Key the last load was for, null until the first load; a different key means a
    /// full reload.
    /// </summary>
    private string? _loadedFor;
    private string _countLine = string.Empty;
    private string _note = string.Empty;

    private bool _busy;
    private string? _actionNote;
    private bool _actionFailed;

    /// <summary>
    /// The issue whose fix version is being asked for; being non-null is what opens the confirm
    /// dialog.
    /// </summary>
    private FaultIssue? _fixing;
    private string _fixVersion = string.Empty;

    private readonly IReadOnlyList<GridColumn<FaultIssue>> _columns =
    [
        new()
        {
            // Rows also use Signature as their key, so the issue column is the identity of each
            // row.
            Key = "issue", Label = "Issue", Width = "340px", Noun = "issue",
            Value = i => i.Signature,
            Sub = i => string.IsNullOrWhiteSpace(i.SampleMessage) ? null : $"e.g. {i.SampleMessage}",
        },
        new()
        {
            Key = "state", FilterSection = "Status", Label = "State", Width = "120px", Noun = "state",
            Value = IssueRules.State, Sub = IssueRules.StateSub,
            Filter = true, AllLabel = "Any state",
            SortValue = i => IssueRules.StateOrder(i),
            SortLabels = ("needs a look first", "done first"),
            Render = i => builder =>
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "adm-chips");
                // Only Back and New get a warning chip, so those two stand out; every other state
                // is plain text.
                if (IssueRules.State(i) is "Back" or "New")
                {
                    builder.OpenComponent<DsChip>(2);
                    builder.AddComponentParameter(3, "Label", IssueRules.State(i));
                    builder.AddComponentParameter(4, "Tone", "warn");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "tm-k");
                    builder.AddContent(7, IssueRules.State(i));
                    builder.CloseElement();
                }

                // The adm-chips span closes here, so the state detail is rendered beside the chip
                // span rather than inside it.
                builder.CloseElement();
                var detail = IssueRules.StateSub(i);
                if (detail is not null)
                {
                    builder.OpenElement(8, "span");
                    builder.AddAttribute(9, "class", "dsg-k");
                    builder.AddAttribute(10, "title", detail);
                    builder.AddContent(11, detail);
                    builder.CloseElement();
                }
            },
        },
        new()
        {
            Key = "events", Label = "Times fired", Width = "126px", Mono = true, Noun = "times fired",
            SortLabels = ("fewest first", "most first"),
            Sum = true, SumValue = i => i.Events, SumFormat = n => n.ToString("N0"), SumLabel = "fired",
            Value = IssueRules.Events, Sub = IssueRules.EventsSub,
            SortValue = i => i.Events,
        },
        new()
        {
            Key = "people", Label = "People", Width = "100px", Mono = true, Tone = "muted", Noun = "people",
            SortLabels = ("fewest first", "most first"),
            Value = IssueRules.People,
            SortValue = i => i.People,
        },
        new()
        {
            Key = "unreviewed", Label = "Unread", Width = "104px", Mono = true, Tone = "muted", Noun = "unread reports",
            SortLabels = ("fewest first", "most first"),
            Value = IssueRules.Unreviewed,
            SortValue = i => i.Unreviewed,
        },
        new()
        {
            Key = "area", FilterSection = "Where", Label = "Where", Width = "150px", Noun = "where",
            FilterKind = GridFilterKind.Picker,
            Value = i => IssueRules.Facet(i.Areas, "areas"),
            SortValue = i => IssueRules.Facet(i.Areas, "areas"),
        },
        new()
        {
            Key = "version", Label = "Version", Width = "132px", Mono = true, Tone = "muted", Noun = "version",
            Value = i => IssueRules.Facet(i.Versions, "versions"),
            SortValue = i => IssueRules.Facet(i.Versions, "versions"),
        },
        new()
        {
            Key = "lastseen", Label = "Last seen", Width = "150px", Tone = "muted", Noun = "last seen",
            SortLabels = ("oldest first", "newest first"),
            Value = i => IssueRules.Ago(i.LastSeen), Sub = IssueRules.FirstSeen,
            SortValue = i => i.LastSeen,
        },
    ];

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Created on first use from the service provider and reused for every load of this pane.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>Whose reports these are.</summary>
    [Parameter, EditorRequired] public FaultSelection Source { get; set; } = null!;

    /// <summary>Opens one report, for reading what a person described.</summary>
    [Parameter] public EventCallback<int> OnOpenReport { get; set; }

    /// <summary>How many issues the last load found, for the area's pill.</summary>
    /// <remarks>Null on a failed load.</remarks>
    [Parameter] public EventCallback<int?> OnCount { get; set; }

    /// <summary>Bumped whenever something elsewhere on the page changed what the last load would answer, which makes the next load fetch again instead of replaying the cache.</summary>
    [Parameter] public int Refresh { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre-pane fs");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fs-card");

        builder.OpenComponent<DsCardHead>(4);
        builder.AddComponentParameter(5, "Title", "Issues");
        builder.AddComponentParameter(6, "Hint", _countLine);
        builder.AddComponentParameter(7, "Class", "fs-head");
        builder.CloseComponent();

        // A failed load replaces the whole grid with the message and a retry button; action notes
        // are only shown when there is no load error.
        if (_error is { } error)
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "fq-partial");
            builder.AddAttribute(10, "role", "alert");
            builder.AddContent(11, error);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pgfail-actions");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "ds-btn-primary");
            // Retrying is a full load, so the grid shows its loading state again.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync()));
            builder.AddContent(18, "Try again");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            if (_actionNote is { } note)
            {
                builder.OpenElement(19, "p");
                builder.AddAttribute(20, "class", _actionFailed ? "fq-partial" : "fq-note");
                builder.AddAttribute(21, "role", _actionFailed ? "alert" : "status");
                builder.AddContent(22, note);
                builder.CloseElement();
            }

            // With no queue, after a failure or before the first load, the grid gets an empty list
            // rather than null.
            IReadOnlyList<FaultIssue> rows = _queue?.Issues ?? [];
            builder.OpenComponent<DsDataGrid<FaultIssue>>(23);
            builder.AddComponentParameter(24, "CopyRows", true);
            builder.AddComponentParameter(25, "StateKey", "platform.faults.issues");
            builder.AddComponentParameter(26, "Columns", _columns);
            builder.AddComponentParameter(27, "Rows", rows);
            builder.AddComponentParameter(28, "Title", "Issues");
            builder.AddComponentParameter(29, "RowKey", _key);
            builder.AddComponentParameter(30, "SearchPlaceholder", "Search an exception or a frame");
            // Opens sorted on the Times fired column, whose Key is "events".
            builder.AddComponentParameter(31, "InitialSort", _byEvents);
            builder.AddComponentParameter(32, "Loading", _loading);
            builder.AddComponentParameter(33, "Updating", Kept.Updating);
            builder.AddComponentParameter(34, "Note", _note);
            builder.AddComponentParameter(35, "OnRowClick", EventCallback.Factory.Create<FaultIssue>(this, OpenAsync));
            builder.AddComponentParameter(36, "RowActions", new Func<FaultIssue, IReadOnlyList<GridMenuItem>>(ActionsFor));
            builder.AddComponentParameter(37, "CountNoun", new GridCountNoun("issue", "issues"));
            builder.AddComponentParameter(38, "EmptyTitle", IssueRules.EmptyTitle(_queue));
            builder.AddComponentParameter(39, "EmptyNote", IssueRules.EmptyNote(_queue));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(40);
        // The dialog opens exactly when an issue is being fixed; cancelling or saving clears
        // _fixing and closes it.
        builder.AddComponentParameter(41, "Open", _fixing is not null);
        builder.AddComponentParameter(42, "Title", "Fixed in which version?");
        builder.AddComponentParameter(43, "Body", FixBody);
        builder.AddComponentParameter(44, "ConfirmLabel", _busy ? "Marking…" : "Mark fixed");
        builder.AddComponentParameter(45, "OnConfirm", EventCallback.Factory.Create(this, SaveFixAsync));
        // Cancel drops the issue only; _fixVersion is overwritten by the next AskFix.
        builder.AddComponentParameter(46, "OnCancel", EventCallback.Factory.Create(this, () => { _fixing = null; }));
        builder.AddComponentParameter(47, "ChildContent", new RenderFragment(content =>
        {
            content.AddMarkupContent(48, "<label class=\"ds-confirm-body\" for=\"fault-fix-version\">The first version with the fix in it</label>");
            content.OpenElement(49, "input");
            content.AddAttribute(50, "id", "fault-fix-version");
            content.AddAttribute(51, "class", "ds-input");
            content.AddAttribute(52, "maxlength", 50);
            content.AddAttribute(53, "spellcheck", "false");
            content.AddAttribute(54, "placeholder", "0.43.25");
            content.AddAttribute(55, "value", BindConverter.FormatValue(_fixVersion));
            // The oninput binder and SetUpdatesAttributeName together let _fixVersion follow each
            // keystroke without a re-render overwriting the text being typed.
            content.AddAttribute(56, "oninput", EventCallback.Factory.CreateBinder(this, value => { _fixVersion = value; }, _fixVersion));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    protected override async Task OnInitializedAsync()
    {
        // The ??= keeps registration to one; Dispose releases it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The null check leaves the first load to OnInitializedAsync; a new source key reloads
        // with the loading state, because the cached rows belong to other sources.
        if (_loadedFor is not null && _loadedFor != Source.Key)
        {
            await LoadAsync();
            return;
        }

        // An action elsewhere on the page can change whether an issue is new, fixed or back, so a bumped Refresh re-reads quietly instead of replaying the cached answer.
        if (_loadedFor is not null && _refreshed != Refresh)
        {
            await LoadAsync(quiet: true);
        }
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync(quiet: true);
        // The freshness tracker calls this from outside a render, so the re-render is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        await LoadAsync(quiet: false);
    }

    private async Task LoadAsync(bool quiet)
    {
        // A quiet load keeps _loading null so the current rows stay visible while fetching again.
        _error = null;
        if (!quiet)
        {
            _loading = new GridLoading("Grouping this provider's failures", null);
        }

        // Both markers are stored before the request, so a failed load still counts as done for
        // this source and Refresh value; OnParametersSetAsync will not retry it on every render,
        // and Try again is the way back.
        _loadedFor = Source.Key;
        _refreshed = Refresh;
        try
        {
            // The 30 in the key must stay equal to the 30 passed to GetFaultIssuesAsync below, or
            // the cache would replay answers to a different request.
            var key = KeptScreens.Key("platform.issues", 30, Source.Sources);
            if (quiet)
            {
                // Quiet loads drop the cached entry first so RunAsync has to fetch rather than
                // replay; with no cache available there is nothing to drop.
                Kept.Kept?.Invalidate(key);
            }

            await Kept.RunAsync(
                key,
                () => Api.GetFaultIssuesAsync(30, Source.Sources, 100),
                queue =>
                {
                    _queue = queue;
                    Restate();
                },
                () =>
                {
                    // This callback clears the loading state and re-renders from inside RunAsync,
                    // rather than waiting for the finally block below.
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception e)
        {
            // Server errors already carry a readable message; anything else is prefixed with what
            // failed. Clearing _queue makes the count line empty and OnCount receive null.
            _error = e is ApiException ? e.Message : $"The issues could not be read. {e.ToUserMessage()}";
            _queue = null;
        }
        finally
        {
            _loading = null;
        }

        if (_error is null)
        {
            // Only a successful load tells the freshness tracker the data is current.
            _freshnessSource?.Loaded();
        }

        // Runs on both paths so the count line and note match the queue, or are cleared when it
        // was dropped.
        Restate();
        if (OnCount.HasDelegate)
        {
            await OnCount.InvokeAsync(_queue?.Issues.Count);
        }
    }

    private Task OpenAsync(FaultIssue issue)
    {
        // Opens the issue's sample report; with no handler attached, a click does nothing.
        return OnOpenReport.HasDelegate ? OnOpenReport.InvokeAsync(issue.SampleId) : Task.CompletedTask;
    }

    private IReadOnlyList<GridMenuItem> ActionsFor(FaultIssue issue)
    {
        var items = new List<GridMenuItem>
        {
            new("Open the newest report", () => OpenAsync(issue)),
        };

        // The review entry only appears with unread reports; with 1 it reads "Mark its report
        // reviewed", with 3 "Mark all 3 reviewed".
        if (issue.Unreviewed > 0)
        {
            items.Add(new(issue.Unreviewed == 1
                ? "Mark its report reviewed"
                : $"Mark all {issue.Unreviewed:N0} reviewed", () => ReviewAsync(issue)));
        }

        // The same entry sets or changes the version; only an issue already marked fixed also
        // offers clearing it.
        items.Add(new(issue.FixedIn is null ? "Fixed in version…" : "Change the fixed-in version…",
            () => AskFix(issue)));

        if (issue.FixedIn is not null)
        {
            items.Add(new("Not fixed after all", () => ClearFixAsync(issue)));
        }

        return items;
    }

    private string FixBody
    {
        get
        {
            // With no issue being fixed the dialog is closed, so its body is empty.
            if (_fixing is not { } issue)
            {
                return string.Empty;
            }

            // With Unreviewed at 1 this adds " Its 1 unread report is marked reviewed."; at 0 it
            // adds nothing.
            var unread = issue.Unreviewed > 0
                ? $" Its {issue.Unreviewed:N0} unread {(issue.Unreviewed == 1 ? "report is" : "reports are")} marked reviewed."
                : string.Empty;
            return $"{issue.Signature}. A report from this version or a later one shows the issue as Back. Reports from older versions are expected until people update.{unread}";
        }
    }

    private void AskFix(FaultIssue issue)
    {
        _fixing = issue;
        // Prefills the input with a suggested version, then re-renders so the dialog opens with
        // it.
        _fixVersion = IssueRules.SuggestedFixVersion(issue);
        StateHasChanged();
    }

    private async Task ReviewAsync(FaultIssue issue)
    {
        // The server's answer goes through ReviewedLine to become the note shown above the grid.
        await ActAsync(
            async () => IssueRules.ReviewedLine(await Api.ReviewFaultIssueAsync(new FaultIssueReview(
                issue.Signature, issue.SampleId, Source.Sources))),
            "Its reports could not be marked reviewed.");
    }

    private async Task SaveFixAsync()
    {
        // Guards against a confirm with no issue or while another action is still running.
        if (_fixing is not { } issue || _busy)
        {
            return;
        }

        var version = _fixVersion.Trim();
        // An unparseable version stops here: _fixing is left set, so the dialog stays open for
        // another try, and the note explains the format.
        if (Raldalio.Core.Diagnostics.FaultFix.Parse(version) is null)
        {
            _actionNote = $"\"{version}\" is not a version. Write it as the app does, for example 0.43.25.";
            _actionFailed = true;
            return;
        }

        // The dialog closes before the request; the issue was captured in a local, so the call
        // below still has it.
        _fixing = null;
        await ActAsync(
            async () =>
            {
                var reviewed = await Api.SetFaultIssueFixAsync(new FaultIssueFix(
                    issue.Signature, version, issue.SampleId, Source.Sources));
                // The reviewed count is only appended when the server reports that some reports
                // were marked reviewed, e.g. 2 gives the fix line followed by ReviewedLine(2).
                return $"Marked fixed in {version}." + (reviewed > 0 ? $" {IssueRules.ReviewedLine(reviewed)}" : string.Empty);
            },
            "That could not be marked fixed.");
    }

    private async Task ClearFixAsync(FaultIssue issue)
    {
        await ActAsync(
            async () =>
            {
                // A null version is what clears the fix mark on the signature.
                await Api.SetFaultIssueFixAsync(new FaultIssueFix(issue.Signature, null, issue.SampleId, Source.Sources));
                return "No longer marked fixed.";
            },
            "That could not be changed.");
    }

    /// <summary>Every action answers the same way: what happened, and the issues re-read so the State column is the answer rather than a guess.</summary>
    private async Task ActAsync(Func<Task<string>> act, string failure)
    {
        // A second action while one is running is dropped without a note.
        if (_busy)
        {
            return;
        }

        _busy = true;
        _actionNote = null;
        _actionFailed = false;
        // Renders once before the request so the previous note disappears and the confirm label
        // can show "Marking…".
        await InvokeAsync(StateHasChanged);
        try
        {
            _actionNote = await act();
            // Only a successful action re-reads; if the re-read itself fails, LoadAsync catches it
            // and shows a load error rather than a failed action.
            await LoadAsync(quiet: true);
        }
        catch (Exception e)
        {
            // Failures keep the action's own wording in front, with the server message or a
            // readable version of any other exception after it.
            _actionNote = e is ApiException ? $"{failure} {e.Message}" : $"{failure} {e.ToUserMessage()}";
            _actionFailed = true;
        }
        finally
        {
            // Cleared in finally so a failed action does not block every later one.
            _busy = false;
        }

        await InvokeAsync(StateHasChanged);
    }

    private void Restate()
    {
        // With no queue both strings are emptied, so the grid head and note do not show numbers
        // from an earlier load.
        if (_queue is not { } queue)
        {
            _countLine = string.Empty;
            _note = string.Empty;
            return;
        }

        _countLine = IssueRules.CountLine(queue);
        _note = IssueRules.Note(queue);
    }

    /// <summary>
    /// Static and shared by every instance; the grid reads it as its initial sort.
    /// </summary>
    private static readonly GridSort _byEvents = new("events", true);
    /// <summary>
    /// Rows are keyed by Signature, so a re-read matches each issue to its existing row.
    /// </summary>
    private static readonly Func<FaultIssue, object> _key = i => i.Signature;
}
