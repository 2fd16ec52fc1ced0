/*
 * Shows the organisation's offline-device register in a data grid and lets a decider act on each
 * device. LoadAsync fetches the DTOs, maps each to an OfflineComputerRow and keeps them all in
 * _all. ApplyFilter then copies the rows the switch allows into _rows for the grid. A load runs
 * when Version changes, on Refresh or Try again, when the freshness tracker asks, and after every
 * decision. Row buttons go through ActAsync, which either calls DecideAsync at once or opens the
 * DsConfirm dialogue, whose ConfirmAsync calls it with the trimmed reason. One shared _busy flag
 * keeps a second action, confirm or cancel out while a request is in flight.
 */
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Export;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>Settings › Organisation › Offline computers — every computer someone
/// ties to their login so they can work when the network cannot be used.
///
/// <para>This is the DECIDING console: an administrator or the organisation's
/// privacy officer approves, refuses, suspends, bars and puts back the devices a
/// staff member registers for themselves in <i>Settings › This computer</i>.</para>
///
/// <para>The grid is keyed on <see cref="OfflineComputerRow.Id"/>, which is what
/// the decide calls send.</para>
///
/// <para>Anyone else is refused with <c>NOT_A_DECIDER</c>, which is shown as its
/// own empty state rather than as a failure.</para>
/// </summary>
public class OfflineComputersView : ComponentBase, IDisposable
{
    /// <summary>
    /// Editors is only used in OnInitialized, to register a probe that reports an unsaved reason in
    /// the open dialogue.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Changing this makes the list reload.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Tells the host how many computers are waiting for a decision, or
    /// null when the list did not load.</summary>
    [Parameter] public EventCallback<int?> WaitingChanged { get; set; }

    /// <summary>
    /// Freshness may be absent, in which case no pill refresh is registered and the Loaded() call
    /// in LoadAsync is skipped.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Lifetime's Closed token bounds the unsaved-work registration; without a cascaded Lifetime,
    /// CancellationToken.None is passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// _all holds every row from the last load, hidden ones included, and feeds the toggle count,
    /// the waiting count and the empty note. _rows is the switch-filtered copy the grid and the
    /// export see.
    /// </summary>
    private List<OfflineComputerRow> _all = new();
    private List<OfflineComputerRow> _rows = new();

    /// <summary>The question being asked, held WITH its row rather than beside it:
    /// the action it will fire and the computer it fires it for are one fact, and
    /// <see cref="ConfirmAsync"/> takes both from here.</summary>
    private sealed record Ask(OfflineComputerAction Action, OfflineComputerRow Row);

    /// <summary>
    /// Starts at -1 so the first parameters pass loads for any Version the host passes other than
    /// -1. BuildExport also reads a negative value as nothing loaded yet.
    /// </summary>
    private int _loadedVersion = -1;
    /// <summary>
    /// Set only by a failed load; it drives FailureContent and makes WaitingChanged report null.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Holds the failure of an action carried out without the dialogue; failures inside the
    /// dialogue go to _askFailure instead.
    /// </summary>
    private string? _actionFailure;
    /// <summary>
    /// Success message, shown in the status paragraph above the grid until the next action clears
    /// it.
    /// </summary>
    private string? _done;

    /// <summary>Whether turned-off, refused and barred computers are listed. OFF by
    /// default.</summary>
    private bool _showStopped;

    /// <summary>
    /// Non-null only while a load runs with _all empty, so a reload over existing rows does not
    /// replace them with a loading state.
    /// </summary>
    private GridLoading? _loading;
    /// <summary>
    /// _switchedOff and _notADecider choose the empty-state text. Each successful or NOT_A_DECIDER
    /// load resets both, while a generic failure leaves them as they were.
    /// </summary>
    private bool _switchedOff;
    private bool _notADecider;
    /// <summary>
    /// A non-null _asking means the dialogue is open. _reason is the textarea's bound text, and
    /// _askFailure is shown inside the dialogue.
    /// </summary>
    private Ask? _asking;
    private string? _reason;
    private string? _askFailure;
    /// <summary>
    /// _busy makes ActAsync, ConfirmAsync and CancelAsk return early, puts the textarea into
    /// readonly, and changes the confirm label to "Working…".
    /// </summary>
    private bool _busy;
    /// <summary>
    /// _freshnessSource and _tracked are both taken in OnInitialized and released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;

    /// <summary>
    /// Sorts ascending on the status column, whose SortValue is OfflineComputerRules.StatusOrder;
    /// ascending is labelled "waiting first".
    /// </summary>
    private static readonly GridSort _initialSort = new("status", Descending: false);
    /// <summary>
    /// Starts empty and is filled once in OnInitialized, because Columns() builds lambdas that call
    /// back into this instance.
    /// </summary>
    private IReadOnlyList<GridColumn<OfflineComputerRow>> _columns = Array.Empty<GridColumn<OfflineComputerRow>>();

    /// <summary>What the empty state SAYS. The distinction matters: "nobody has
    /// registered a computer" and "offline sign-in is off" are not the same message,
    /// and a blank grid asserting either of them when the grid failed to load is
    /// inventing a fact.</summary>
    private string EmptyTitle
    {
        get
        {
            // Switch-off is tested first, so it wins even if _notADecider were also true.
            if (_switchedOff)
            {
                return "Offline sign-in is off for this organisation";
            }
            return _notADecider
                ? "Only an administrator or the privacy officer can see these"
                : "No computers registered";
        }
    }

    private string EmptyNote
    {
        get
        {
            if (_switchedOff)
            {
                return "No computer can be registered, and none is listed, until it is turned on in the Settings view.";
            }
            // Reached only when offline sign-in is on, so the decider message is never shown for a
            // switched-off organisation.
            if (_notADecider)
            {
                return "Only an administrator or the organisation's privacy officer can see and approve the computers registered for offline sign-in.";
            }
            // _all includes hidden rows, so when _all has rows and this note is asked for, the
            // switch is the thing hiding them.
            return _all.Count > 0
                ? "Every computer here is turned off or barred. Show them with the switch above."
                : "A computer appears here when somebody whose position has Sign in offline registers it in Settings › This computer.";
        }
    }

    /// <summary>The switch counts what is behind it, so hidden computers are never
    /// out of sight without saying so.</summary>
    private IReadOnlyList<GridToggle> Toggles => new GridToggle[]
    {
        new(
            Label: "Show turned off and barred",
            On: _showStopped,
            OnToggle: EventCallback.Factory.Create(this, ToggleStopped),
            Count: _all.Count(r => r.Hidden),
            Title: "Computers whose offline sign-in was turned off, refused, or barred"),
    };

    /// <summary>
    /// Stays null while no load has failed, so the grid gets no failure content. Try again calls
    /// LoadAsync directly, outside the Version gate.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : b =>
    {
        b.OpenComponent<DsStateInlineError>(0);
        b.AddComponentParameter(1, "Title", "The computers did not load");
        b.AddComponentParameter(2, "Message", _failure);
        b.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "button");
            content.AddAttribute(5, "class", "pctl");
            content.AddAttribute(6, "type", "button");
            content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(8, "Try again");
            content.CloseElement();
        }));
        b.CloseComponent();
    };

    /// <summary>
    /// Carries no retry button; the user repeats the action from the row.
    /// </summary>
    private RenderFragment? ActionFailureContent => _actionFailure is null ? null : b =>
    {
        b.OpenComponent<DsStateInlineError>(0);
        b.AddComponentParameter(1, "Title", "Nothing was changed");
        b.AddComponentParameter(2, "Message", _actionFailure);
        b.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The role=status paragraph stays in the tree even when _done is null, so a later message
        // lands in an element assistive technology is already watching.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-gridslot");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "ofl-done");
        builder.AddAttribute(4, "role", "status");
        builder.AddContent(5, _done);
        builder.CloseElement();

        builder.OpenComponent<DsDataGrid<OfflineComputerRow>>(6);
        builder.AddComponentParameter(7, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(8, "StateKey", "admin.offline.computers");
        builder.AddComponentParameter(9, "Columns", _columns);
        builder.AddComponentParameter(10, "Rows", (IReadOnlyList<OfflineComputerRow>)_rows);
        builder.AddComponentParameter(11, "Title", "Computers");
        // Rows are keyed on the device Id, which is also what DecideAsync sends to the API.
        builder.AddComponentParameter(12, "RowKey", new Func<OfflineComputerRow, object>(r => r.Id));
        builder.AddComponentParameter(13, "SearchPlaceholder", "Search person or computer");
        builder.AddComponentParameter(14, "InitialSort", _initialSort);
        builder.AddComponentParameter(15, "Loading", _loading);
        builder.AddComponentParameter(16, "Failure", FailureContent);
        builder.AddComponentParameter(17, "ActionFailure", ActionFailureContent);
        builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("computer", "computers"));
        builder.AddComponentParameter(19, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(20, "EmptyNote", EmptyNote);
        // The note explaining "Usable until" is shown only when at least one row is visible.
        builder.AddComponentParameter(21, "FootNote", _rows.Count > 0
            ? "Usable until: the copy opens offline with the PIN until then, and moves forward each time the computer reaches Raldalio."
            : null);
        builder.AddComponentParameter(22, "BarToggles", Toggles);
        builder.AddAttribute(23, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(24, "button");
            actions.AddAttribute(25, "type", "button");
            actions.AddAttribute(26, "class", "tm-btn");
            actions.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            actions.AddContent(28, "Refresh");
            actions.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Read once so every dialogue parameter below comes from the same question.
        var ask = _asking;
        builder.OpenComponent<DsConfirm>(29);
        // The dialogue is always rendered and toggled through Open; while closed, its title, body
        // and label are empty strings.
        builder.AddComponentParameter(30, "Open", ask is not null);
        builder.AddComponentParameter(31, "Title", ask is not null ? OfflineComputerRules.AskTitle(ask.Action, ask.Row.Named) : string.Empty);
        builder.AddComponentParameter(32, "Body", ask is not null ? OfflineComputerRules.AskBody(ask.Action, ask.Row.Person, ask.Row.IsPhone) : string.Empty);
        builder.AddComponentParameter(33, "ConfirmLabel", _busy
            ? "Working…"
            : ask is not null ? OfflineComputerRules.AskLabel(ask.Action) : string.Empty);
        // Actions that OfflineComputerRules.Stops reports get the danger style, matching the row
        // button's data-t.
        builder.AddComponentParameter(34, "Danger", ask is not null && OfflineComputerRules.Stops(ask.Action));
        builder.AddComponentParameter(35, "OnConfirm", EventCallback.Factory.Create(this, ConfirmAsync));
        builder.AddComponentParameter(36, "OnCancel", EventCallback.Factory.Create(this, CancelAsk));
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenElement(38, "label");
            dialog.AddAttribute(39, "class", "tdl-reason");
            dialog.OpenElement(40, "span");
            dialog.AddAttribute(41, "class", "tdl-reason-label");
            dialog.AddContent(42, "Why? (optional)");
            dialog.CloseElement();
            dialog.OpenElement(43, "textarea");
            dialog.AddAttribute(44, "class", "tdl-reason-box");
            dialog.AddAttribute(45, "rows", "3");
            dialog.AddAttribute(46, "maxlength", OfflineComputerRules.ReasonMax);
            dialog.AddAttribute(47, "spellcheck", "true");
            dialog.AddAttribute(48, "lang", "en-NZ");
            dialog.AddAttribute(49, "readonly", _busy);
            dialog.AddAttribute(50, "value", BindConverter.FormatValue(_reason));
            // CreateBinder writes each keystroke into _reason. SetUpdatesAttributeName tells the
            // renderer that this handler updates "value", the standard two-way binding pair.
            dialog.AddAttribute(51, "oninput", EventCallback.Factory.CreateBinder(this, value => _reason = value, _reason));
            dialog.SetUpdatesAttributeName("value");
            dialog.CloseElement();
            dialog.CloseElement();
            // A dialogue-level failure is shown under the textarea as an alert, with the reason
            // text kept.
            var failure = _askFailure;
            if (failure is not null)
            {
                dialog.OpenElement(52, "p");
                dialog.AddAttribute(53, "class", "tdl-reason-fail");
                dialog.AddAttribute(54, "role", "alert");
                dialog.AddContent(55, failure);
                dialog.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Registers RefreshForPillAsync so the freshness tracker can ask for a reload.
        if (_freshnessSource is null)
        {
            _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        }
        // A reason typed into an open dialogue counts as unsaved work.
        _tracked = Editors.Track(() =>
        {
            // Returns null when there is nothing to lose, meaning no dialogue or a blank reason.
            // Otherwise it returns the dialogue title without its trailing question mark, to name
            // the unsaved work.
            var ask = _asking;
            return ask is null || string.IsNullOrWhiteSpace(_reason)
                ? null
                : OfflineComputerRules.AskTitle(ask.Action, ask.Row.Named).TrimEnd('?');
        }, Lifetime?.Closed ?? CancellationToken.None);
        // Columns are built once per instance.
        _columns = Columns();
    }

    private void CancelAsk()
    {
        // Cancel is ignored mid-request, so the dialogue stays open until ConfirmAsync either
        // closes it on success or shows the failure.
        if (_busy)
        {
            return;
        }
        _asking = null;
        _askFailure = null;
    }

    /// <summary>
    /// Releases the freshness registration and the unsaved-work probe taken in OnInitialized.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Called by the freshness tracker rather than by a UI event, so it must ask for a render
    /// itself through InvokeAsync(StateHasChanged).
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Gated on <see cref="Version"/>, so the grid's search box cannot
    /// reload us; the grid sorts and filters on what it already holds.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // Equal versions skip the load, so other parameter changes do not refetch.
        if (_loadedVersion == Version)
        {
            return;
        }
        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The loading state appears only when there is nothing already on screen to keep.
        if (_all.Count == 0)
        {
            _loading = new GridLoading("Loading the computers");
        }
        // The old failure is cleared before the request, so a retry that succeeds removes the
        // error.
        _failure = null;
        try
        {
            var devices = await Api.GetOfflineDevicesAsync();
            // Freshness is marked only when the fetch returned, not when it threw.
            _freshnessSource?.Loaded();
            // A null list from the API is read as offline sign-in being off; an empty list is read
            // as nobody registered.
            _switchedOff = devices is null;
            _notADecider = false;
            // Each DTO becomes a row through OfflineComputerRow.From; a null list yields an empty
            // _all.
            _all = (devices ?? Array.Empty<OfflineDeviceDto>()).Select(OfflineComputerRow.From).ToList();
        }
        catch (ApiException e) when (e.ErrorCode == "NOT_A_DECIDER")
        {
            // NOT a failure to be tried again or reported: this member has no entry
            // to this register, and that is told apart from switch-off.
            _switchedOff = false;
            _notADecider = true;
            _all = new List<OfflineComputerRow>();
        }
        catch (Exception e)
        {
            // On any other failure, _all keeps the rows from the previous load.
            _failure = e.ToUserMessage();
        }
        finally
        {
            // Runs on every outcome, so the loading state never outlives the request.
            _loading = null;
        }
        // Refiltering after every outcome keeps _rows consistent with the new _all and the current
        // switch.
        ApplyFilter();
        // The count is taken across _all, hidden rows included. Example: five rows, two Waiting,
        // with one of those hidden, reports 2. A NOT_A_DECIDER load reports 0 and a failed load
        // reports null.
        await WaitingChanged.InvokeAsync(_failure is null ? _all.Count(r => r.Waiting) : null);
    }

    private void ApplyFilter()
    {
        // Example: with the switch off and rows A (Hidden) and B, _rows is [B]; with the switch
        // on, it is [A, B].
        _rows = _all.Where(r => _showStopped || !r.Hidden).ToList();
    }

    private void ToggleStopped()
    {
        _showStopped = !_showStopped;
        ApplyFilter();
    }

    /// <summary>An action that needs consent opens the confirm dialogue first;
    /// any other is carried out at once.</summary>
    private async Task ActAsync(OfflineComputerRow row, OfflineComputerAction action)
    {
        if (_busy)
        {
            return;
        }
        // Earlier messages are cleared before any new action, whether or not it opens the
        // dialogue.
        _actionFailure = null;
        _done = null;
        // Whether consent is asked depends on both the action and the row's current status.
        if (OfflineComputerRules.Asks(action, row.Status))
        {
            _asking = new Ask(action, row);
            // A fresh question starts with an empty reason, so text from an earlier dialogue is
            // not carried over.
            _reason = null;
            _askFailure = null;
            return;
        }
        // An immediate action sends no reason.
        _busy = true;
        try
        {
            await DecideAsync(row, action, null);
        }
        catch (Exception e)
        {
            // The message is built from the action and the exception, and shown above the grid.
            _actionFailure = OfflineComputerRules.Failure(action, e);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task ConfirmAsync()
    {
        // Read once, so the row and action sent cannot differ from the ones the dialogue showed.
        var ask = _asking;
        if (ask is null || _busy)
        {
            return;
        }
        _busy = true;
        _askFailure = null;
        try
        {
            // Whitespace is no reason.
            var reason = string.IsNullOrWhiteSpace(_reason) ? null : _reason.Trim();
            await DecideAsync(ask.Row, ask.Action, reason);
            // The dialogue closes only after DecideAsync, including its reload, has returned.
            _asking = null;
        }
        catch (Exception e)
        {
            // ON the dialogue, and OPEN — so the reason already given need not be
            // typed again.
            _askFailure = OfflineComputerRules.Failure(ask.Action, e);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task DecideAsync(OfflineComputerRow row, OfflineComputerAction action, string? reason)
    {
        // Maps each action to one API call. Refuse and TurnOff both withdraw, and Approve sends no
        // reason even when one was typed.
        switch (action)
        {
            case OfflineComputerAction.Approve:
                await Api.ApproveOfflineDeviceAsync(row.Id);
                break;
            case OfflineComputerAction.Refuse:
            case OfflineComputerAction.TurnOff:
                await Api.WithdrawOfflineDeviceAsync(row.Id, reason);
                break;
            case OfflineComputerAction.Suspend:
                await Api.SuspendOfflineDeviceAsync(row.Id, reason);
                break;
            case OfflineComputerAction.LostOrStolen:
                // Lost or stolen bars the device with the lostOrStolen flag set.
                await Api.BarOfflineDeviceAsync(row.Id, reason, lostOrStolen: true);
                break;
            case OfflineComputerAction.Restore:
                await Api.RestoreOfflineDeviceAsync(row.Id, reason);
                break;
            default:
                // An action with no mapping throws here, and the caller shows it as a failure of
                // that action.
                throw new ArgumentOutOfRangeException(nameof(action));
        }
        // The message is set before the reload; LoadAsync catches its own failures, so a failed
        // reload shows its error while the message stays.
        _done = OfflineComputerRules.Done(action, row.Named);
        await LoadAsync();
    }

    public CsvExport? BuildExport()
    {
        // Returns null before the first load has started or while a load is running.
        if (_loadedVersion < 0 || _loading is not null)
        {
            return null;
        }
        return new CsvExport(
            "Offline computers",
            $"{_rows.Count:N0} computers · {_all.Count(r => r.Hidden)} turned off or barred{(_showStopped ? string.Empty : ", hidden")}",
            new[] { "Person", "Device", "Kind", "Status", "Reason", "Ready", "Registered", "Approved by", "Approved", "Last check", "Usable until" },
            _rows.Select(r => (IReadOnlyList<string>)new[]
            {
                r.Person, r.Machine, r.Kind, r.StatusWord, r.Reason ?? string.Empty, r.Readiness, r.Registered,
                r.ApprovedBy, r.ApprovedWhen ?? string.Empty, r.LastCheck, r.UsableUntil,
            }).ToList());
    }

    private IReadOnlyList<GridColumn<OfflineComputerRow>> Columns() => new GridColumn<OfflineComputerRow>[]
    {
        new()
        {
            // The person column shows the device name beneath the person.
            Key = "person", Label = "Person", Width = "minmax(160px,1.3fr)", Value = r => r.Person, Sub = r => r.Device,
            Noun = "person",
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(150px,1fr)", Value = r => r.StatusWord,
            Sub = r => r.Reason, Filter = true, Groupable = true, Noun = "status", SortValue = r => OfflineComputerRules.StatusOrder(r.Status),
            SortLabels = ("waiting first", "barred first"),
            Render = r => b =>
            {
                // The status column sorts by StatusOrder rather than by the word, and both its
                // filter and the readiness filter fall under the Status section.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "adm-chips");
                b.OpenComponent<DsChip>(2);
                b.AddComponentParameter(3, "Label", r.StatusWord);
                // Warns takes precedence over Waiting. Example: a row that both warns and waits
                // gets "warn"; one that only waits gets "info".
                b.AddComponentParameter(4, "Tone", r.Warns ? "warn" : r.Waiting ? "info" : "neutral");
                b.CloseComponent();
                // The reason is shown beside the chip only when it has text.
                if (!string.IsNullOrEmpty(r.Reason))
                {
                    b.OpenElement(5, "span");
                    b.AddAttribute(6, "class", "tm-k");
                    b.AddContent(7, r.Reason);
                    b.CloseElement();
                }
                b.CloseElement();
            },
        },
        new()
        {
            Key = "ready", FilterSection = "Status", Label = "Ready", Width = "minmax(150px,1.2fr)", Value = r => r.Readiness,
            Filter = true, Noun = "readiness", AllLabel = "Ready or not", Tone = "muted",
        },
        new()
        {
            Key = "registered", Label = "Registered", Width = "136px", Value = r => r.Registered, SortValue = r => r.RegisteredUtc,
            SortLabels = ("oldest first", "newest first"), Tone = "muted", Noun = "when it was registered",
        },
        new()
        {
            Key = "approved", Label = "Approved by", Width = "minmax(140px,1fr)", Value = r => r.ApprovedBy, Sub = r => r.ApprovedWhen,
            Noun = "approver", Filter = true, AllLabel = "Anyone",
        },
        new()
        {
            Key = "check", Label = "Last check", Width = "136px", Value = r => r.LastCheck, SortValue = r => r.LastCheckUtc ?? DateTime.MinValue,
            SortLabels = ("oldest first", "newest first"), Tone = "muted", Noun = "when it last checked in",
        },
        new()
        {
            Key = "until", Label = "Usable until", Width = "136px", Value = r => r.UsableUntil, SortValue = r => r.UsableUntilUtc ?? DateTime.MaxValue,
            SortLabels = ("soonest first", "latest first"), Tone = "muted", Noun = "how long its copy may be used",
        },
        new()
        {
            Key = "act", Label = "", Width = "250px", Align = "end", Sortable = false, Value = _ => string.Empty, Export = false,
            Render = r => b =>
            {
                // The row's actions stop propagation, so a click on one does not
                // also fire the row handler.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "tm-rowacts");
                // One button is rendered per action the row allows; a row with none renders an
                // empty span.
                foreach (var action in r.Actions)
                {
                    var shared = action;
                    b.OpenElement(2, "button");
                    b.AddAttribute(3, "type", "button");
                    b.AddAttribute(4, "class", "tm-rowbtn");
                    // Actions that stop a device are styled as danger; all others are styled as
                    // accent.
                    b.AddAttribute(5, "data-t", OfflineComputerRules.Stops(shared) ? "danger" : "accent");
                    b.AddAttribute(6, "aria-label", OfflineComputerRules.ActionName(shared, r.Named, r.Person));
                    b.AddEventStopPropagationAttribute(7, "onclick", true);
                    // The click goes through ActAsync with this row and action, which decides
                    // whether to ask first.
                    b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActAsync(r, shared)));
                    b.AddContent(9, OfflineComputerRules.Label(shared));
                    b.CloseElement();
                }
                b.CloseElement();
            },
        },
        GridColumn<OfflineComputerRow>.RecordId(r => r.Id),
    };
}
