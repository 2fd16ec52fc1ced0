using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Appointments.Timeline;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The timesheets of the stretch the pay run is paying, shown in the appointment centre's own TimesheetGrid, with a line under the
/// file's time that says how many shifts were put in after the file.
///
/// The read is paged and re-read when the stretch changes, and what the run page keeps is the whole stretch or nothing.
/// </summary>
public partial class PayrollTimesheets : ComponentBase, IDisposable
{
    private Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto? _centre;
    private Raldalio.Application.DTOs.AppointmentCentre.ApptTimesheetsDto? _sheet;
    private bool _partial;
    private bool _absent;
    private string? _failure;
    private int _seq;
    private int _version;
    // Stands in for the centre while the first read is running, so the grid can show that it is reading.
    private static readonly Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto Waiting =
        new Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_failure != null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(0);
            __builder.AddComponentParameter(1, "Title", "The timesheets did not load");
            __builder.AddComponentParameter(2, "Message", _failure);
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(4, "button");
                __builder2.AddAttribute(5, "class", "pctl");
                __builder2.AddAttribute(6, "type", "button");
                // Trying again runs the same load, which clears the failure first and takes a new
                // sequence number.
                __builder2.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
                __builder2.AddContent(8, "Try again");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            return;
        }

        if (_absent)
        {
            // 404 is the one answer that is not a failure: there is nothing to read here, so it says so plainly instead of showing
            // the ordinary error. The note does not name an API or a version.
            __builder.AddMarkupContent(9, "<p class=\"pay-note\">The timesheets are read from the new roster only.</p>");
            return;
        }

        // The line about the file is shown only for a whole reading, because a count of later
        // shifts for a half-read fortnight would be wrong.
        if (_sheet?.FileMadeAt is { } made && !_partial)
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "pay-foot");
            __builder.AddAttribute(12, "role", "status");
            __builder.AddMarkupContent(13, "<span aria-hidden=\"true\">↗</span>\r\n            ");
            __builder.OpenElement(14, "span");
            __builder.AddContent(15, AfterFileWords(made, _sheet.AddedAfterFile));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "pay-grid");
        __builder.OpenComponent<EvtaRel.UI.Appointments.TimesheetGrid>(18);
        __builder.AddComponentParameter(19, "Centre", _centre ?? Waiting);
        __builder.AddComponentParameter(20, "WorkerId", 0);
        __builder.AddComponentParameter(21, "All", _sheet ?? Nothing);
        __builder.AddComponentParameter(22, "Reading", _centre == null || _sheet == null);
        __builder.AddComponentParameter(23, "Partial", _partial);
        __builder.AddComponentParameter(24, "From", (System.DateTime?)(Start));
        __builder.AddComponentParameter(25, "To", (System.DateTime?)(End));
        __builder.AddComponentParameter(26, "Version", _version);
        __builder.AddComponentParameter(27, "Toolbar", EvtaRel.UI.Components.GridToolbar.Full);
        __builder.AddComponentParameter(28, "SaveBothOnBar", true);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// The line under the file's time. <paramref name="made"/> is the file's instant, printed on its day and 12-hour clock; the
    /// after words give the count of shifts put in after the file, and are not said when there are none.
    /// </summary>
    public static string AfterFileWords(DateTime made, int added) =>
        $"As the file made {made.ToString("d MMM yy h:mm tt", NzCulture.Nz)} has it." +
        (added == 0 ? "" :
         $" {added:N0} {(added == 1 ? "shift" : "shifts")} put into the fortnight after the file {(added == 1 ? "is" : "are")} not shown: " +
         $"{(added == 1 ? "it is" : "they are")} the next run's, on its Approved late list.");

    /// <summary>
    /// A fresh empty sheet over the current stretch, so the grid's dates match Start and End even
    /// before any rows are in.
    /// </summary>
    private Raldalio.Application.DTOs.AppointmentCentre.ApptTimesheetsDto Nothing => new ApptTimesheetsDto { From = Start, To = End };

    [Parameter, EditorRequired] public DateTime Start { get; set; }
    [Parameter, EditorRequired] public DateTime End   { get; set; }

    /// <summary>What the run page does after a whole reading.</summary>
    [Parameter] public EventCallback OnRead { get; set; }

    /// <summary>The pay run page's fetched answers: a whole reading is kept there and used again. Null where there is none.</summary>
    [Parameter] public PayRunState? State { get; set; }

    /// <summary>
    /// The working page's tracker: when it asks, the read runs again. Cascaded, so this page asks for nothing of its parent;
    /// null where nothing cascades it.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    /// <summary>
    /// Disposing the registration stops the tracker from reloading a page that is gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // The tracker is registered once for the life of the page; a refresh it asks for reloads
        // the current stretch and then renders, since the call comes from outside the renderer.
        _freshnessSource ??= Freshness?.Register(async () =>
                                                 {
                                                     await LoadAsync();
                                                     await InvokeAsync(StateHasChanged);
                                                 });

        // Nothing is read before the stretch is set, and a stretch already read is not read again.
        if (Start == default || _read == (Start, End)) return;
        // The stretch is marked as read before loading, so a parameter set that arrives while the
        // load is still running does not start a second load for the same stretch.
        _read = (Start, End);

        // A whole reading the run page already holds for this fortnight and this file is this page's answer instead of a new read.
        if (State?.Timesheet is { } kept && kept.Item2.From == Start.Date &&
            kept.Item2.FileMadeAt == State.Period?.FileMade?.MadeAt)
        {
            // A new sequence number drops any load still running for an earlier stretch.
            ++_seq;
            (_centre, _sheet) = kept;
            // A kept answer is always whole, so it shows the file line straight away.
            _partial = false;
            _absent = false;
            _failure = null;
            _version++;
            _freshnessSource?.Loaded();
            return;
        }

        await LoadAsync();
    }

    private (DateTime Start, DateTime End)? _read;

    private async Task LoadAsync()
    {
        // Each load takes a new sequence number; every later write checks it, so an answer from a
        // load that a newer one has started after is dropped instead of overwriting the newer
        // one's state.
        var seq = ++_seq;
        // The stretch is captured here so that every page of this load asks for the same fortnight
        // even if Start or End change while it is running.
        var (start, end) = (Start, End);
        _failure = null;
        try
        {
            // The appointment centre is read once and kept for the rest of the page's life.
            _centre ??= await Api.GetAppointmentCentreAsync();

            // Read page by page; each part is shown as it arrives, and a part or answer from a read that a newer one has
            // superseded is dropped.
            var whole = await EvtaRel.UI.Appointments.Timeline.TimesheetPages.ReadAsync(
                (skip, take) => Api.GetPayRunTimesheetsAsync(start, end, skip, take),
                () => seq == _seq,
                25, 4,
                part => InvokeAsync(() =>
                                    {
                                        // A part can arrive on the dispatcher after a newer load
                                        // began; without this check an older fortnight's rows
                                        // would flash into the grid.
                                        if (seq != _seq) return;
                                        _sheet = part;
                                        // While parts are showing, the reading is not whole, so
                                        // the file line above the grid is hidden and the grid is
                                        // told it is partial.
                                        _partial = true;
                                        // The version is raised on every change of sheet so the
                                        // grid notices a new answer even when the object handed to
                                        // it looks the same.
                                        _version++;
                                        StateHasChanged();
                                    }));
            // Dropped when superseded or when no whole answer came back.
            if (seq != _seq || whole == null) return;
            // Only a whole answer clears the partial flag and the 404 note, and only a whole
            // answer is handed to the run page to keep.
            _sheet = whole;
            _partial = false;
            _absent = false;
            _version++;

            // The whole stretch was read, so the run page keeps it.
            State?.KeepTimesheet(_centre, whole);

            _freshnessSource?.Loaded();
            await OnRead.InvokeAsync();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 or a failure from a superseded load says nothing about the current stretch, so
            // it is ignored.
            if (seq != _seq) return;
            // The sheet is cleared so the grid cannot keep showing a previous stretch under the
            // note.
            _sheet = null;
            _absent = true;
        }
        catch (Exception ex)
        {
            if (seq != _seq) return;
            _failure = ex.ToUserMessage();
        }
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
}
