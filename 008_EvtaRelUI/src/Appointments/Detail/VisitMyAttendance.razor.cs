/*
 * Shows a signed-in user the attendance section for one shift, picking one of several views from
 * state that OnParametersSetAsync loads. Each parameter set builds a key from the card key,
 * version, check-in and check-out times and tap count; when the key changes, the state resets, the
 * user's permissions are fetched, and either the attendance ask is fetched (for the shift's own
 * worker) or the record-times and read-only flags are worked out (for anyone else).
 * BuildRenderTree tests the views in a fixed order, and the first view that matches renders and
 * returns. Buttons raise OnStart with a VisitStart value, and the parent opens that step.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>A signed-in staff member's own check-in and check-out.</summary>
public class VisitMyAttendance : ComponentBase
{
    /// <summary>
    /// Set only when the viewer is the shift's own worker and the fetch succeeds; it stays null
    /// otherwise, so the three branches that depend on it are skipped.
    /// </summary>
    private ApptAttendanceAskDto? _ask;
    /// <summary>
    /// UTC moment when _ask arrived, so Now can pass AttendanceFlow.ServerNow the time that has
    /// passed since the read.
    /// </summary>
    private DateTime _readAtUtc;
    /// <summary>
    /// Eight hex characters of a fresh GUID, so the heading id and aria-labelledby match within
    /// this instance and differ from other instances on the same page.
    /// </summary>
    private readonly string _headId = "avd-me-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Offers the record-times button; it is set only for a viewer who is not the worker, and so
    /// never alongside _ask.
    /// </summary>
    private bool _entry;
    /// <summary>
    /// Read-only notice flag; it is computed to be false whenever _entry is true.
    /// </summary>
    private bool _recorded;
    /// <summary>
    /// Key of the last detail that was handled; it skips repeated loads and lets async
    /// continuations detect that a newer detail has arrived.
    /// </summary>
    private string? _seen;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
            // A Pending step shows only the status line, with role status and no button.
            var s = _ask;
            if (s is not null && AttendanceFlow.StepOf(s, Now) == AttendanceStep.Pending)
            {
                __builder.OpenElement(0, "section");
                __builder.AddAttribute(1, "class", "avd-sec");
                __builder.AddAttribute(2, "aria-labelledby", _headId);
                __builder.OpenElement(3, "h3");
                __builder.AddAttribute(4, "class", "avd-sh");
                __builder.AddAttribute(5, "id", _headId);
                __builder.AddContent(6, "Your check-in and check-out");
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\r\n        ");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "avd-facts");
                __builder.OpenElement(10, "span");
                __builder.AddAttribute(11, "class", "avd-k");
                __builder.AddAttribute(12, "role", "status");
                __builder.AddContent(13, AttendanceFlow.StatusLine(s, Now));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                return;
            }
            if (s is not null)
            {
                var step = AttendanceFlow.StepOf(s, Now);
                var offer = AttendanceFlow.OwnVisitButton(s, Now);
                // A null offer falls through to the AwaitingRecord check below, not to an empty
                // section.
                if (offer is not null)
                {
                    __builder.OpenElement(14, "section");
                    __builder.AddAttribute(15, "class", "avd-sec");
                    __builder.AddAttribute(16, "aria-labelledby", _headId);
                    __builder.OpenElement(17, "h3");
                    __builder.AddAttribute(18, "class", "avd-sh");
                    __builder.AddAttribute(19, "id", _headId);
                    __builder.AddContent(20, "Your check-in and check-out");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(21, "\r\n        ");
                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "avd-facts");
                    __builder.OpenElement(24, "span");
                    __builder.AddAttribute(25, "class", "avd-k");
                    // Blazor omits an attribute whose value is null, so data-w appears, as "1",
                    // only when the step is Late or the status is Left.
                    __builder.AddAttribute(26, "data-w", step == AttendanceStep.Late || s.Status == AttendanceStatus.Left ? "1" : null);
                    __builder.AddContent(27, AttendanceFlow.StatusLine(s, Now));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(28, "\r\n            ");
                    __builder.OpenElement(29, "button");
                    __builder.AddAttribute(30, "type", "button");
                    // The button's styling follows AttendanceFlow.Offers(step): dsave when it
                    // returns true, otherwise dcancel.
                    __builder.AddAttribute(31, "class", AttendanceFlow.Offers(step) ? "dsave" : "dcancel");
                    __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStart.InvokeAsync(VisitStart.Attendance)));
                    __builder.AddContent(33, offer);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    return;
                }
            }
            // Reached only when no button was offered; it shows the status line alone.
            if (s is not null && AttendanceFlow.StepOf(s, Now) == AttendanceStep.AwaitingRecord)
            {
                __builder.OpenElement(34, "section");
                __builder.AddAttribute(35, "class", "avd-sec");
                __builder.AddAttribute(36, "aria-labelledby", _headId);
                __builder.OpenElement(37, "h3");
                __builder.AddAttribute(38, "class", "avd-sh");
                __builder.AddAttribute(39, "id", _headId);
                __builder.AddContent(40, "Your check-in and check-out");
                __builder.CloseElement();
                __builder.AddMarkupContent(41, "\r\n        ");
                __builder.OpenElement(42, "div");
                __builder.AddAttribute(43, "class", "avd-facts");
                __builder.OpenElement(44, "span");
                __builder.AddAttribute(45, "class", "avd-k");
                __builder.AddAttribute(46, "role", "status");
                __builder.AddContent(47, AttendanceFlow.StatusLine(s, Now));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                return;
            }
            // Reached only when _ask is null, because _entry is never set together with it.
            if (_entry)
            {
                __builder.OpenElement(48, "section");
                __builder.AddAttribute(49, "class", "avd-sec");
                __builder.AddAttribute(50, "aria-labelledby", _headId);
                __builder.OpenElement(51, "h3");
                __builder.AddAttribute(52, "class", "avd-sh");
                __builder.AddAttribute(53, "id", _headId);
                __builder.AddContent(54, "Record times");
                __builder.CloseElement();
                __builder.AddMarkupContent(55, "\r\n        ");
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "avd-facts");
                __builder.OpenElement(58, "span");
                __builder.AddAttribute(59, "class", "avd-k");
                __builder.AddContent(60, "When ");
                // Falls back to generic wording when the card has no worker name.
                __builder.AddContent(61, Detail.Card.WorkerName ?? "the staff member");
                __builder.AddContent(62, "'s phone did not record their check-in or check-out.");
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\r\n            ");
                __builder.OpenElement(64, "button");
                __builder.AddAttribute(65, "type", "button");
                __builder.AddAttribute(66, "class", "dcancel");
                __builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStart.InvokeAsync(VisitStart.RecordTimes)));
                __builder.AddMarkupContent(68, "Record times…");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                return;
            }
            // This is the final branch, so with no matching state the component renders nothing.
            if (_recorded)
            {
                __builder.OpenElement(69, "section");
                __builder.AddAttribute(70, "class", "avd-sec");
                __builder.AddAttribute(71, "aria-labelledby", _headId);
                __builder.OpenElement(72, "h3");
                __builder.AddAttribute(73, "class", "avd-sh");
                __builder.AddAttribute(74, "id", _headId);
                __builder.AddContent(75, "Record times");
                __builder.CloseElement();
                __builder.AddMarkupContent(76, "\r\n        ");
                __builder.OpenElement(77, "div");
                __builder.AddAttribute(78, "class", "avd-facts");
                __builder.OpenElement(79, "span");
                __builder.AddAttribute(80, "class", "avd-k");
                __builder.AddContent(81, "Both times are recorded, and a recorded time is kept. To pay a different time, approve the shift in Variance review, then use Edit shift.");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
    }

    /// <summary>
    /// Its card key, version, attendance times and tap count make up the change key in
    /// OnParametersSetAsync.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;
    /// <summary>Which step opens here.</summary>
    [Parameter] public EventCallback<VisitStart> OnStart { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Before an ask arrives this is local NZ time; after that it comes from
    /// AttendanceFlow.ServerNow, given the ask and the time elapsed since the read.
    /// </summary>
    private DateTime Now => _ask is null ? Raldalio.Core.Time.NzClock.Now : AttendanceFlow.ServerNow(_ask, DateTime.UtcNow - _readAtUtc);

    protected override async Task OnParametersSetAsync()
    {
        var d = Detail;
        // A recording refetches the detail, so the settled line is read
        // again whenever the shift's times change.
        var seen = $"{d.Card.Key}|{d.Card.Version}|{d.Attendance?.InAt}|{d.Attendance?.OutAt}|{d.Taps?.Count}";
        // An unchanged key returns at once, so re-rendering with the same detail neither refetches
        // nor clears the view.
        if (seen == _seen) return;
        _seen = seen;
        // The state is cleared before any await, so a previous shift's view does not linger while
        // the new data loads.
        _ask = null;
        _entry = false;
        _recorded = false;
        // Client views and shifts that need no check-in show nothing.
        if (d.AsClient || !d.NeedsCheckIn) return;
        UserPermissionsDto? me;
        // A failed permission fetch leaves every view cleared.
        try { me = await Api.GetCurrentUserPermissionsAsync(); }
        catch (Exception) { return; }
        // A different _seen means a newer detail arrived during the await, so this stale result is
        // dropped.
        if (me is null || seen != _seen) return;
        var today = NzClock.Today;
        if (d.Card.WorkerId == me.UserId)
        {
            // Worked example: with today as the 10th, AddDays(-2) is the 8th, so a shift ending on
            // the 7th fetches no ask, while one ending on the 8th does.
            if (d.Card.End.Date < today.AddDays(-2))
                return;
            try
            {
                var asked = await Api.GetAttendanceAskAsync(d.Card.Key);
                // Repeats the stale check after the second await.
                if (seen != _seen) return;
                _ask = asked;
                _readAtUtc = DateTime.UtcNow;
            }
            catch (Exception) { /* The settled line stays absent. */ }
            return;
        }
        // The third argument is true for a super admin or a holder of APPOINTMENTS_REVIEW_DECIDE,
        // and the same expression feeds EntryFits below.
        _entry = AttendanceFlow.OffersEntry(d, me.UserId, me.IsSuperAdmin || me.HasPermission("APPOINTMENTS_REVIEW_DECIDE"), NzClock.Now);
        // A shift whose times are both recorded is shown read-only.
        _recorded = !_entry && AttendanceFlow.BothRecorded(d)
                 && AttendanceFlow.EntryFits(d, me.UserId, me.IsSuperAdmin || me.HasPermission("APPOINTMENTS_REVIEW_DECIDE"), NzClock.Now);
    }
}
