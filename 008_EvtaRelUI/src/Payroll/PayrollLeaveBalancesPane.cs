/*
 * Shows every staff member's leave balances in a grid, with two other views: one person's
 * statement and the recalculated balances. On start it registers with a cascading freshness
 * tracker, asks the API for the current user's permissions to decide whether Adjust is offered,
 * then fetches the balances through Kept.RunAsync. Each arrival of data replaces _data, looks up
 * the open person again and, on the first arrival only, opens the person named by OpenStaffId.
 * Rendering picks a view from _hidden, _view and _open, in that order. An adjustment made in the
 * statement is written back into the grid's row.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payroll;

/// <summary>The leave balances of every staff member as a grid, with each person's statement
/// opened from it and a view of the balances recalculated.</summary>
public class PayrollLeaveBalancesPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private KeptLoad? _kept;
    /// <summary>
    /// Created on first use from the injected provider, so Provider is already set when it is
    /// built.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// May be absent; the pane then registers nothing and is refreshed only by its own calls to
    /// LoadAsync.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Read once, when the first data arrives; changing it later has no effect because _openedAsked
    /// is already true.
    /// </summary>
    [Parameter] public int? OpenStaffId { get; set; }

    /// <summary>
    /// Keys of the view tabs. Only Recalculated is tested when rendering, so any other value of
    /// _view shows the grid or a statement.
    /// </summary>
    private const string Balances = "balances";
    private const string Recalculated = "recalculated";
    private static readonly IReadOnlyList<DsSegmentScope.Segment> ViewTabs =
    [
        new(Balances,     "Balances"),
        new(Recalculated, "Recalculated"),
    ];

    /// <summary>
    /// "name" matches the Key of the name column in _columns.
    /// </summary>
    private static readonly GridSort _initialSort = new("name", false);

    /// <summary>
    /// Set from the start so the first render shows the loading state. LoadAsync clears it in its
    /// finally block and only recreates it if it is null.
    /// </summary>
    private GridLoading _loading = new("Working out the leave balances");
    /// <summary>
    /// Registration handle from the freshness tracker, released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private LeaveBalancesDto? _data;
    /// <summary>
    /// Message shown through FailureContent; null means the last load did not fail.
    /// </summary>
    private string? _failure;
    private string _view = Balances;
    /// <summary>
    /// Set by LoadAsync on a 403 or 404 answer, and replaces the whole pane with an explanation.
    /// </summary>
    private bool _hidden;
    /// <summary>
    /// Person whose statement is showing; null shows the grid.
    /// </summary>
    private LeaveBalanceStaffDto? _open;
    /// <summary>
    /// Stops OpenStaffId from reopening its person on later reloads after the user has gone Back.
    /// </summary>
    private bool _openedAsked;

    // Adjust needs payroll's own permission to change leave balances; administrators have it anyway.
    private bool _canAdjust;

    /// <summary>
    /// Empty until data arrives, so the grid always gets a list.
    /// </summary>
    private IReadOnlyList<LeaveBalanceStaffDto> Rows =>
        _data?.Staff ?? (IReadOnlyList<LeaveBalanceStaffDto>)[];

    /// <summary>How many people have something missing or odd in their balances.</summary>
    private static string ToCheckLine(LeaveBalancesDto d)
    {
        // Counts people with at least one gap. For example 3 gives "3 people missing or odd", 1
        // gives "1 person", and N0 writes 1200 as "1,200".
        var anomalies = d.Staff.Count(p => LeaveBalanceWords.Gaps(p).Count > 0);
        return anomalies == 0 ? "nothing missing or odd" : $"{anomalies:N0} {(anomalies == 1 ? "person" : "people")} missing or odd";
    }

    /// <summary>
    /// Built once per instance. The three leave-type columns come from Balance, so every column
    /// reads the same cards.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<LeaveBalanceStaffDto>> _columns =
    [
        new()
        {
            Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(200px,1fr)", Noun = "staff member",
            Value = r => r.Name, Sub = r => r.EmploymentStartDate is { } joined ? $"Started {LeaveBalanceWords.Day(joined)}" : "No start date recorded",
        },
        Balance(LeaveBalanceType.AL4W, "annual"),
        Balance(LeaveBalanceType.SICK, "sick"),
        Balance(LeaveBalanceType.ALTHOL, "alternative"),
        new()
        {
            Key = "week", Label = "Average week", Width = "140px", Align = "end", Mono = true, Tone = "muted", Noun = "average week",
            Value = r => $"{LeaveBalanceWords.Figure(r.AverageHours)} hours",
            Sub = r => r.IsSalary ? "Salaried" : "Worked hours",
            SortValue = r => r.AverageHours,
        },
        new()
        {
            Key = "check", FilterSection = "What", Label = "Missing or odd", Width = "minmax(200px,1fr)", Filter = true, Groupable = true,
            Noun = "what is missing or odd", Value = LeaveBalanceWords.GapsLine,
        },
    ];

    /// <summary>
    /// First throws if the person has no card of that type, so every staff row must carry a card
    /// for each of the three types used as columns.
    /// </summary>
    private static LeaveBalanceCardDto Card(LeaveBalanceStaffDto p, LeaveBalanceType type) => p.Cards.First(c => c.Type == type);

    /// <summary>One leave type as its own column — its balance and what left it short.</summary>
    private static GridColumn<LeaveBalanceStaffDto> Balance(LeaveBalanceType type, string key)
    {
        // Each delegate looks the card up again on every call, so a row swapped in by Adjusted is
        // read fresh. Sorting uses the card's Available figure.
        return new()
        {
            Key = key,
            Label = LeaveBalanceView.NameOf(type),
            Width = "160px",
            Align = "end",
            Mono = true,
            Noun = $"{LeaveBalanceView.NameOf(type).ToLowerInvariant()} available",
            Value = r => LeaveBalanceWords.Amount(type, Card(r, type).Available),
            Sub = r => LeaveBalanceWords.Under(Card(r, type)),
            SortValue = r => Card(r, type).Available,
            SortLabels = ("least first", "most first"),
        };
    }

    /// <summary>
    /// Registration comes first, and ??= keeps it to a single registration. A failed permission
    /// lookup leaves _canAdjust false, and the balances still load afterwards.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            var mine = await Api.GetCurrentUserPermissionsAsync();
            // Either being an administrator or holding this one permission enables Adjust.
            _canAdjust = mine.IsAdministrator || mine.HasPermission("PAYROLL_CHANGE_LEAVE_BALANCES");
        }
        catch
        {
            // Without the permissions the pane still shows, only without Adjust.
        }
        await LoadAsync();
    }

    /// <summary>
    /// Used by the freshness tracker and by the recalculated view after it is applied. InvokeAsync
    /// puts the re-render on the renderer's dispatcher, because the tracker may call back from
    /// elsewhere.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() { _freshnessSource?.Dispose(); }

    /// <summary>
    /// Clears the previous failure and restores the loading state, so Try again shows loading again
    /// instead of the old error.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        _loading ??= new GridLoading("Working out the leave balances");
        try
        {
            // Runs under the same key that the grid uses as its StateKey. The first callback takes
            // the data; the last one clears loading and re-renders.
            await Kept.RunAsync("payroll.leave-balances", () => Api.GetLeaveBalancesAsync(), data =>
            {
                _data = data;
                // The person on screen stays on screen, looked up again in the fresh list.
                if (_open is { } open)
                    _open = _data.Staff.FirstOrDefault(p => p.UserId == open.UserId);
                // The asked-for person opens once, on the first arrival only.
                if (!_openedAsked && OpenStaffId is { } asked)
                {
                    _openedAsked = true;
                    // If the asked-for id is not in the list, whoever is already open stays open.
                    _open = _data.Staff.FirstOrDefault(p => p.UserId == asked) ?? _open;
                }
                // Tells the freshness source the data is current.
                _freshnessSource?.Loaded();
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (ApiException e) when ((int)e.StatusCode is 403 or 404)
        {
            // Someone who cannot look at payroll is told so instead of seeing a grid.
            _hidden = true;
        }
        catch (Exception e)
        {
            // API errors show the server's message; anything else shows a message about the
            // connection.
            _failure = e is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        }
        finally
        {
            // Runs whether the load succeeded, failed or was refused.
            _loading = null;
        }
    }

    private void Open(LeaveBalanceStaffDto row) => _open = row;

    /// <summary>
    /// Replaces the row with the same UserId in place, so the grid shows the new figures without a
    /// reload. The person stays open even if no row matches.
    /// </summary>
    private void Adjusted(LeaveBalanceStaffDto person)
    {
        // The adjusted person replaces their row, so the grid shows the change at once.
        if (_data is { } data)
        {
            var i = data.Staff.FindIndex(p => p.UserId == person.UserId);
            if (i >= 0) data.Staff[i] = person;
        }
        _open = person;
    }

    /// <summary>
    /// Null when there is no failure, so the grid gets no failure content. Its sequence numbers
    /// 60–68 do not overlap those used in BuildRenderTree.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(60);
        builder.AddComponentParameter(61, nameof(DsStateInlineError.Title), "The leave balances did not load");
        builder.AddComponentParameter(62, nameof(DsStateInlineError.Message), _failure);
        // Try again reruns LoadAsync directly. The EventCallback re-renders once the load
        // finishes.
        builder.AddAttribute(63, nameof(DsStateInlineError.ChildContent), (RenderFragment)(b =>
        {
            b.OpenElement(64, "button"); b.AddAttribute(65, "class", "pctl"); b.AddAttribute(66, "type", "button");
            b.AddAttribute(67, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
            b.AddContent(68, "Try again"); b.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diffing can match elements
    /// between renders; each branch uses its own range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div"); __builder.AddAttribute(1, "class", "pay-pane");
        __builder.OpenElement(2, "div"); __builder.AddAttribute(3, "class", "pay-step-pane");

        if (_hidden)
        {
            // Someone without payroll access sees why, not a blank grid.
            __builder.OpenComponent<DsStateInlineError>(4);
            __builder.AddComponentParameter(5, nameof(DsStateInlineError.Title), "Leave balances are payroll's");
            __builder.AddComponentParameter(6, nameof(DsStateInlineError.Message), "They show to people who can view payroll.");
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<DsKindStrip>(7);
            __builder.AddComponentParameter(8, nameof(DsKindStrip.AriaLabel), "Leave balances");
            __builder.AddComponentParameter(9, nameof(DsKindStrip.Segments), ViewTabs);
            __builder.AddComponentParameter(10, nameof(DsKindStrip.Value), _view);
            // Switching tabs only sets _view; the EventCallback's re-render picks the new branch.
            __builder.AddComponentParameter(11, nameof(DsKindStrip.ValueChanged),
                EventCallback.Factory.Create<string>(this, k => _view = k));
            __builder.CloseComponent();

            if (_view == Recalculated)
            {
                // The balances recalculated; applying them refreshes this pane.
                __builder.OpenComponent<PayrollLeaveRecalculated>(12);
                // Applying the recalculation reloads the balances through the same path as a
                // freshness refresh.
                __builder.AddComponentParameter(13, nameof(PayrollLeaveRecalculated.OnApplied),
                    EventCallback.Factory.Create(this, RefreshForPillAsync));
                __builder.CloseComponent();
            }
            else if (_open is { } person && _data is { } today)
            {
                // Opened from the grid: the person's statement, below the kind strip, with its
                // own Back. The strip stays so nobody wonders which view they are standing in.
                __builder.OpenElement(14, "div"); __builder.AddAttribute(15, "class", "lbo");
                __builder.OpenElement(16, "div"); __builder.AddAttribute(17, "class", "lbo-head");
                __builder.OpenElement(18, "button");
                __builder.AddAttribute(19, "type", "button");
                __builder.AddAttribute(20, "class", "pay-back");
                __builder.AddAttribute(21, "title", "Back to the leave balances (Alt+←)");
                __builder.AddAttribute(22, "aria-label", "Back to the leave balances");
                // Clearing _open returns to the grid on the next render.
                __builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _open = null));
                __builder.AddMarkupContent(24, "‹");
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\r\n                        ");
                __builder.OpenElement(26, "span"); __builder.AddAttribute(27, "class", "lbo-t");
                __builder.AddMarkupContent(28, "<span class=\"lbo-k\">Payroll · leave balances</span>");
                __builder.OpenElement(29, "h2"); __builder.AddAttribute(30, "class", "lbo-n"); __builder.AddContent(31, person.Name); __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(32, "\r\n                    ");
                __builder.OpenElement(33, "div"); __builder.AddAttribute(34, "class", "lbo-body");
                __builder.OpenComponent<LeaveBalanceStatement>(35);
                __builder.AddComponentParameter(36, nameof(LeaveBalanceStatement.Person), person);
                // Passes the date carried by the loaded data rather than the client's clock.
                __builder.AddComponentParameter(37, nameof(LeaveBalanceStatement.Today), today.Today);
                __builder.AddComponentParameter(38, nameof(LeaveBalanceStatement.CanAdjust), _canAdjust);
                __builder.AddComponentParameter(39, nameof(LeaveBalanceStatement.OnAdjusted), EventCallback.Factory.Create<LeaveBalanceStaffDto>(this, Adjusted));
                // Keyed by UserId, so opening a different person builds a new statement instead of
                // reusing the previous one's state.
                __builder.SetKey(person.UserId);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(40, "div"); __builder.AddAttribute(41, "class", "pay-grid");

                __builder.OpenComponent<DsDataGrid<LeaveBalanceStaffDto>>(42);
                // Same key as the load in LoadAsync.
                __builder.AddComponentParameter(43, nameof(DsDataGrid<LeaveBalanceStaffDto>.StateKey), "payroll.leave-balances");
                __builder.AddComponentParameter(44, nameof(DsDataGrid<LeaveBalanceStaffDto>.Updating), Kept.Updating);
                __builder.AddComponentParameter(45, nameof(DsDataGrid<LeaveBalanceStaffDto>.Title), "Leave balances");
                // The note counting people with gaps appears only once data exists.
                __builder.AddComponentParameter(46, nameof(DsDataGrid<LeaveBalanceStaffDto>.TotalNote), _data is { } d ? ToCheckLine(d) : null);
                __builder.AddComponentParameter(47, nameof(DsDataGrid<LeaveBalanceStaffDto>.Columns), _columns);
                __builder.AddComponentParameter(48, nameof(DsDataGrid<LeaveBalanceStaffDto>.Rows), Rows);
                __builder.AddComponentParameter(49, nameof(DsDataGrid<LeaveBalanceStaffDto>.RowKey), (Func<LeaveBalanceStaffDto, object>)(r => r.UserId));
                __builder.AddComponentParameter(50, nameof(DsDataGrid<LeaveBalanceStaffDto>.SelectedKey), _open?.UserId);
                __builder.AddComponentParameter(51, nameof(DsDataGrid<LeaveBalanceStaffDto>.OnRowClick), EventCallback.Factory.Create<LeaveBalanceStaffDto>(this, Open));
                __builder.AddComponentParameter(52, nameof(DsDataGrid<LeaveBalanceStaffDto>.SearchPlaceholder), "Search a staff member");
                __builder.AddComponentParameter(53, nameof(DsDataGrid<LeaveBalanceStaffDto>.InitialSort), _initialSort);
                // Null after loading, which lets the grid show its rows or its empty state.
                __builder.AddComponentParameter(54, nameof(DsDataGrid<LeaveBalanceStaffDto>.Loading), _loading);
                __builder.AddComponentParameter(55, nameof(DsDataGrid<LeaveBalanceStaffDto>.Failure), FailureContent);
                __builder.AddComponentParameter(56, nameof(DsDataGrid<LeaveBalanceStaffDto>.CountNoun), new GridCountNoun("staff member", "staff members"));
                __builder.AddComponentParameter(57, nameof(DsDataGrid<LeaveBalanceStaffDto>.Note), "Available is the entitled balance and the accrued balance above the two units held back. Annual leave counts in weeks and the others in days. Open a row for the person's cards, each balance's history from its opening balance, and Adjust.");
                __builder.AddComponentParameter(58, nameof(DsDataGrid<LeaveBalanceStaffDto>.EmptyTitle), "Nobody to show");
                __builder.AddComponentParameter(59, nameof(DsDataGrid<LeaveBalanceStaffDto>.EmptyNote), "Nobody is employed on the first day of the fortnight that ended most recently.");

                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }
}
