using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// One person's availability on one centre, shown as a right-hand slideout.
/// It owns no route: the panel opens over the screen that is already there
/// and loads the person itself.
/// </summary>
public partial class AvailabilitySlideout : ComponentBase, IAsyncDisposable
{
    private FreshnessSource? _freshnessSource;

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The foot is a named section outlet that the open form fills.</summary>
    private readonly object _footSection = new();

    /// <summary>The slide to open on. Null shuts the panel.</summary>
    [Parameter] public AvailabilitySlide? Request { get; set; }

    /// <summary>Tenant-wide change notifications; cascaded, never fetched here.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { set; get; }

    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>Shut the whole panel (Escape, the scrim or ×).</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Something under the person changed, so the screen beneath may need to reload.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>A zone row was opened; the caller shows that slide.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    private bool IsOpen => Request is not null;

    /// <summary>Today at the centre.</summary>
    private DateTime Today => Centre.Now.Date;

    /// <summary>The slide on screen.</summary>
    private AvailabilitySlide? _request;

    /// <summary>The person shown.</summary>
    private int _personId;

    /// <summary>The shown person's availability: weekly blocks, time away, leave and asks.</summary>
    private ApptAvailabilityDto? _availability;

    /// <summary>Who may be picked; read only where the viewer may change anything.</summary>
    private ApptBookChoicesDto? _choices;

    /// <summary>The person was not found for this viewer.</summary>
    private bool _notShown;
    private string? _failure;

    /// <summary>The selected row. Null is no selection.</summary>
    private string? _selectKey;

    private enum Form { None, Block, Away }

    /// <summary>The form open within this panel.</summary>
    private Form _form;

    /// <summary>The row the <see cref="_form"/> was opened on.</summary>
    private string? _formKey;

    /// <summary>The form asks rather than saves: the viewer may ask but not change.</summary>
    private bool _asking;

    /// <summary>The ask being approved through the open form.</summary>
    private ApptAvailabilityRequestDto? _approving;

    /// <summary>A write's problem and the row it belongs to.</summary>
    private string? _problem;
    private string? _problemKey;

    /// <summary>The row whose write is in hand. Null once the answer lands.</summary>
    private string? _busyKey;

    /// <summary>The latest load wins: a second person selected before the first
    /// answer lands must not be painted over by it.</summary>
    private int _loadSeq;

    private ElementReference _panel;
    private bool _wasOpen;

    /// <summary>The focus helpers, attached once to this panel.</summary>
    private bool _attached;
    private AvailabilityScript? _script;

    /// <summary>Focus the panel itself after the next render.</summary>
    private bool _focusPanel;

    /// <summary>Element ids to focus once the written row has re-rendered.</summary>
    private IReadOnlyList<string>? _focusAfter;

    protected override async Task OnParametersSetAsync()
    {
        // Same request → the cascading Freshness re-render must not refresh
        // (would read twice). Only a new slide re-reads.
        if (Request is null)
        {
            // Shutting the panel drops the slide and any open form and stops the freshness
            // listener; the next slide counts as an opening.
            _request = null;
            _form = Form.None;
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            return;
        }

        // A re-render from the cascading Freshness hands back the same slide; returning here keeps
        // it from reading the person again.
        if (Request == _request) return;

        var opening = _request is null;
        _request = Request;

        _personId = Request.PersonId;
        _selectKey = Request.SelectKey;
        _form = Form.None;
        _formKey = null;
        _problem = _problemKey = null;
        _availability = null;

        // Registered once per opening; a refresh then re-reads both the person and the picker.
        if (_freshnessSource is null)
            _freshnessSource = Freshness?.Register(RefreshAsync);

        // The availability and the picker are read side by side; the picker is only re-read on
        // opening, or when an earlier read left nothing, so moving between slides on an open panel
        // costs one request.
        await Task.WhenAll(
            ReadAsync(),
            opening || _choices is null ? ReadChoicesAsync() : Task.CompletedTask);
    }

    /// <summary>Tenant-wide data changed: re-read the whole picture.</summary>
    private async Task RefreshAsync()
    {
        // A notification can arrive after the panel has shut; there is nothing to read then.
        if (!IsOpen) return;

        await Task.WhenAll(ReadAsync(), ReadChoicesAsync());
        // The notification may come from outside the renderer's context, so the render is
        // marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Reads the current person's availability.</summary>
    private async Task ReadAsync()
    {
        // Each read takes a new sequence number; only the read still holding the latest number may
        // write its answer into the panel.
        var seq = ++_loadSeq;
        // The person is captured before the await, because a pick in the selector can change
        // _personId while the request is out.
        var person = _personId;
        _failure = null;
        _notShown = false;

        try
        {
            var picture = await Api.GetRosterAvailabilityAsync(person);
            if (seq != _loadSeq)
                return;                       // a newer slide already answered

            _availability = picture;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // A stale answer must not paint over the person now opened.
            if (seq != _loadSeq)
                return;

            _availability = null;
            // A not-found answer means the viewer may not open this person, so it shows as "Not
            // shown" rather than as a load failure.
            if (ex is ApiException { StatusCode: System.Net.HttpStatusCode.NotFound })
                _notShown = true;
            else
                _failure = ex.ToUserMessage();
        }
    }

    /// <summary>Reads who may be picked; nothing where the viewer may not change anything.</summary>
    private async Task ReadChoicesAsync()
    {
        // Viewers who may not change anything get no picker, so the header shows the person's name
        // alone.
        if (!Centre.Viewer.CanChange)
        {
            _choices = null;
            return;
        }

        try
        {
            _choices = await Api.GetAppointmentChoicesAsync(Today);
        }
        catch
        {
            // The panel still works without the picker.
            _choices = null;
        }
    }

    // ── the person this panel is about ──

    /// <summary>Who may be opened while this panel stands: the viewer first, then
    /// the other general staff, then clients. Null when the person shown is not
    /// among them.</summary>
    private IReadOnlyList<(int Id, string Name, bool Client)>? PersonOptions
    {
        get
        {
            var choices = _choices;
            if (choices is null)
                return null;

            var list = choices.Staff.Where(s => s.IsMe).Select(s => (s.Id, s.Name + " (you)", false))
                .Concat(choices.Staff.Where(s => !s.IsMe && s.Placement == ApptPlacement.General)
                    .Select(s => (s.Id, s.Name, false)))
                .Concat(choices.Clients.Select(c => (c.Id, c.Name, true))).ToList();

            // The person this panel opened on, in the selector too.
            if (list.All(o => o.Id != _personId) && _availability is { } a && a.PersonId == _personId)
                list.Insert(0, (a.PersonId, a.Name, a.IsClient));

            // If the shown person is still not in the list, there is no picker at all, rather than
            // a select whose value matches no option.
            return list.All(o => o.Id != _personId) ? null : list;
        }
    }

    /// <summary>
    /// Option values carry a "p" prefix before the id; PickPersonAsync strips that first character
    /// before parsing, so person 42 is "p42".
    /// </summary>
    private static string PersonValue(int id) => "p" + id.ToString(CultureInfo.InvariantCulture);

    /// <summary>Switches the panel to the person picked in the selector.</summary>
    private async Task PickPersonAsync(ChangeEventArgs e)
    {
        var value = e.Value?.ToString();
        // An empty or malformed value, or picking the person already shown, changes nothing.
        if (value is null || value.Length <= 1
            || !int.TryParse(value[1..], out var id) || id == _personId)
            return;

        _personId = id;
        _selectKey = null;
        _form = Form.None;
        _formKey = null;
        _problem = _problemKey = null;
        _availability = null;

        await ReadAsync();
    }

    // ── add/edit ──────────────

    /// <summary>New blank of the person's kind: a block, or a client's time away.</summary>
    private void OpenAdd()
    {
        var a = _availability;
        if (a is null || (!a.CanChange && !a.CanAsk)) return;

        OpenForm(a.IsClient ? Form.Away : Form.Block);
    }

    /// <summary>
    /// Opens the edit form on a row — only where there is something to edit:
    /// a weekly block that cannot be edited opens nothing.
    /// </summary>
    private void OpenEdit(string key)
    {
        var a = _availability;
        if (a is null || (!a.CanChange && !a.CanAsk)) return;

        if (AvailabilityKeys.SeriesOf(key) is { } series)
        {
            var week = a.Weekly.FirstOrDefault(w => w.SeriesId == series);
            // Only a block found in the list and marked as not editable is refused; a key whose
            // series is not in the list still opens the form.
            if (week is not null && !AvailabilityWords.CanEdit(week)) return;
        }

        OpenForm(a.IsClient ? Form.Away : Form.Block, key);
    }

    private void OpenForm(Form form, string? key = null, ApptAvailabilityRequestDto? approving = null)
    {
        _form = form;
        _formKey = key;
        // An approval always saves, even for a viewer who may only ask; the form asks only when no
        // ask is being approved and the viewer may ask but not change.
        _asking = approving is null && _availability is { CanChange: false, CanAsk: true };
        _approving = approving;
        _problem = _problemKey = null;
    }

    /// <summary>Back from the open form to the lists beneath.</summary>
    private void CloseForm()
    {
        _form = Form.None;
        _formKey = null;
        _asking = false;
        _approving = null;

        _focusPanel = true;     // back places focus in the panel itself
    }

    /// <summary>Goes to the forms page.</summary>
    private void OpenForms() => Nav.NavigateTo("/forms", forceLoad: false);

    /// <summary>Selects the row the save named, closes the form and reloads.</summary>
    private async Task FormSavedAsync(ApptBlockResultDto saved)
    {
        // The row the save names is selected; failing that, its series; failing both, the
        // selection stays as it was.
        _selectKey = saved.Key ?? (saved.SeriesId is { } id ? AvailabilityKeys.Series(id) : _selectKey);

        CloseForm();
        await ReadAsync();
        await OnChanged.InvokeAsync();
    }

    // ── tile and week selection ──

    /// <summary>Toggles the selection of a weekly block: picking the block already
    /// selected clears it.</summary>
    private void SelectWeekly(ApptWeeklyBlockDto b)
    {
        // The series of the row already selected is compared, so clicking a block clears it
        // whichever of its dates is selected.
        _selectKey = AvailabilityKeys.SeriesOf(_selectKey) == b.SeriesId
            ? null
            : b.NextKey ?? AvailabilityKeys.Series(b.SeriesId);
    }

    /// <summary>Opens a zone row as a slide of its own.</summary>
    private Task OpenZoneAsync(string key)
    {
        if (_availability is not { } a)
            return Task.CompletedTask;
        return OnSlide.InvokeAsync(new ZoneSlide { Key = key, PersonId = a.PersonId, IsClient = a.IsClient, Zone = ZoneOf(a, key) });
    }

    private AbsenceZone? ZoneOf(ApptAvailabilityDto a, string key)
    {
        if (AvailabilityKeys.SeriesOf(key) is { } series)
        {
            var week = a.Weekly.FirstOrDefault(w => w.SeriesId == series);
            return week is null ? null
                : AvailabilityWords.WeeklyZone(AvailabilityVersions.On(week, AvailabilityKeys.DateOf(key)), Centre.BlockReasons, a.IsClient);
        }
        return a.Days.Concat(a.Away).Concat(a.Leave).FirstOrDefault(x => x.Key == key)?.Zone;
    }

    // ── stop and remove ──────────────

    /// <summary>Stops a weekly block from today, or asks for that where the viewer may only ask.</summary>
    private Task StopAsync(int seriesId)
    {
        return WriteAsync(AvailabilityKeys.Series(seriesId), "stop", Asks
            ? async () => await AskAsync(new ApptAvailabilityAskRequest { Act = AvailabilityAsk.Stop, Stop = AvailabilityRequests.Stop(seriesId, Today) })
            : () => Api.StopBlockSeriesAsync(AvailabilityRequests.Stop(seriesId, Today)));
    }

    /// <summary>Removes a row, or asks for that where the viewer may only ask.</summary>
    private Task RemoveAsync(string key)
    {
        return WriteAsync(key, "remove", Asks
            ? async () => await AskAsync(new ApptAvailabilityAskRequest { Act = AvailabilityAsk.Remove, Remove = AvailabilityRequests.Remove(key) })
            : () => Api.RemoveBlockAsync(AvailabilityRequests.Remove(key)));
    }

    /// <summary>Whether a change is asked for rather than made — the viewer may ask
    /// but not change.</summary>
    private bool Asks => _availability is { CanChange: false, CanAsk: true };

    /// <summary>Sends an ask and answers with its problem, if any.</summary>
    private async Task<ApptBlockResultDto> AskAsync(ApptAvailabilityAskRequest ask)
    {
        var result = await Api.AskAvailabilityAsync(ask);
        return new ApptBlockResultDto { Problem = result.Problem };
    }

    /// <summary>Approves an ask: a block or time away opens its form pre-filled;
    /// a stop or a removal is carried out directly.</summary>
    private Task ApproveAsync(ApptAvailabilityRequestDto r)
    {
        // A weekly block and a single day share the block form; a stop or a removal needs no form
        // and is written at once against the ask's row.
        if (r.Weekly is not null || r.Day is not null)
            OpenForm(Form.Block, null, approving: r);
        else if (r.Away is not null)
            OpenForm(Form.Away, null, approving: r);
        else if (r.Stop is { } stop)
            return WriteAsync(AskList.AskKey(r.Id), "approve", () => Api.StopBlockSeriesAsync(stop));
        else if (r.Remove is { } remove)
            return WriteAsync(AskList.AskKey(r.Id), "approve", () => Api.RemoveBlockAsync(remove));

        return Task.CompletedTask;
    }

    private Task DeclineAsync((int Id, string? WhyKey) d) =>
        WriteAsync(AskList.AskKey(d.Id), "decline", async () =>
        {
            var result = await Api.DeclineAvailabilityAskAsync(d.Id, d.WhyKey);
            return new ApptBlockResultDto { Problem = result.Problem };
        });

    private Task WithdrawAsync(int id) =>
        WriteAsync(AskList.AskKey(id), "withdraw", async () =>
        {
            var result = await Api.WithdrawAvailabilityAskAsync(id);
            return new ApptBlockResultDto { Problem = result.Problem };
        });

    /// <summary>Cancels the visits booked inside one client's time away.</summary>
    private Task CancelVisitsAsync(string key)
    {
        var away = _availability?.Away.FirstOrDefault(x => x.Key == key);
        if (away is not { } record
            || AvailabilityRequests.CancelVisits(record) is not { } request)
            return Task.CompletedTask;

        // The visits shown as booked inside the time away are passed with the request.
        AvailabilityCancel.WithShown(request, record.BookedInside);

        return WriteAsync(key, "cancel", () => Api.SaveClientAwayAsync(request));
    }

    /// <summary>
    /// Runs one write at a time and marks only the row in hand. A problem stays on
    /// that row; a successful write re-reads, then tells the caller.
    /// </summary>
    private async Task WriteAsync(string row, string act, Func<Task<ApptBlockResultDto>> write)
    {
        // Only one write runs at a time; a second click while a row is busy is dropped, not
        // queued.
        if (_busyKey is not null)
            return;

        var availability = _availability;
        // The focus plan is worked out from the rows as they stand before the write, since the
        // re-read may remove the row that was acted on.
        var plan = availability is null ? null : AvailabilityFocus.For(availability, row, act);
        var landed = false;

        _busyKey = row;
        _problem = _problemKey = null;

        try
        {
            var saved = await write();
            if (saved.Problem is { } reason)
            {
                _problem = reason;
                _problemKey = row;

                // A problem may still have changed something; re-read then.
                if (AvailabilityCancel.Changed(saved))
                    await ReadAsync();
                return;
            }

            await ReadAsync();

            // The busy mark is cleared before the render here, so OnAfterRenderAsync sees no write
            // in hand and can place focus on the re-read rows.
            _busyKey = null;
            _focusAfter = plan;
            // Marks that the plan was already handed over, so the finally block does not set it
            // again after OnChanged has run.
            landed = true;
            // Render now so the re-read rows are on screen before the caller reloads the screen
            // beneath.
            StateHasChanged();

            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
            _problemKey = row;
        }
        finally
        {
            // Cleared on every path, including a problem and a thrown exception, so the panel
            // never stays locked on one row.
            _busyKey = null;

            // On a problem or a failure the plan is kept, so focus still returns to the row once
            // it renders.
            if (!landed)
                _focusAfter = plan;
        }
    }

    // ── shut / keydown ────────────────────────────────────────────────────

    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Escape closes the open form first; with no form open it shuts the panel.
    /// </summary>
    private Task KeydownAsync(KeyboardEventArgs e)
    {
        if (e.Key != "Escape")
            return Task.CompletedTask;

        // A form in this panel beats shutting it.
        if (_form != Form.None)
        {
            CloseForm();
            return Task.CompletedTask;
        }

        return CloseAsync();
    }

    /// <summary>
    /// Attaches the focus helpers once, focuses the panel when it opens or a form
    /// closes, and otherwise places focus after a write once the row has rendered.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The focus helpers are attached on the first render whether or not the panel is open,
        // because the panel element is always rendered.
        if (!_attached)
        {
            _attached = true;
            _script = new AvailabilityScript(Js);
            await _script.AttachAsync(_panel);
        }

        var open = IsOpen;

        // Focus goes to the panel when it has just opened or a form has just closed, and this
        // takes priority over focusing a written row.
        if (open && (!_wasOpen || _focusPanel))
        {
            _focusPanel = false;
            // A failed focus call is ignored; the panel works without it.
            try { await _panel.FocusAsync(preventScroll: true); } catch { }
        }
        else if (open && _focusAfter is { } fallback && _busyKey is null)
        {
            _focusAfter = null;

            if (_script is not null)
                await _script.FocusAfterAsync(_panel, fallback);
        }

        // Shutting the panel drops any pending focus so it is not applied when the panel opens
        // next.
        if (!open)
            _focusAfter = null;

        _wasOpen = open;
    }

    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        if (_script is not null)
            await _script.DisposeAsync();
    }
}
