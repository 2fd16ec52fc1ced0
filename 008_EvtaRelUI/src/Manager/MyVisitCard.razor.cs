/*
 * Shows a staff member's own attendance prompt, either for the visit open now or for the visit
 * they are still checked in to, and renders nothing otherwise. LoadAsync decides whether the user
 * qualifies and fetches today's attendance. It stores the resulting offer in _offer, which
 * BuildRenderTree reads, and any caught failure leaves _offer null so the card disappears. The
 * card registers once with a cascaded FreshnessTracker, so later refreshes rerun the load and
 * redraw. Disposing the component releases that registration.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The staff member's own card: a prompt to record the visit that is open now, or the one he is still checked in to.
/// The prompt links to the attendance route for that visit.
/// </summary>
public class MyVisitCard : ComponentBase, IDisposable
{
    /// <summary>
    /// Eight hex characters from a new GUID give each card instance its own heading id, so
    /// aria-labelledby on the section points at this card's heading even when several cards share a
    /// page.
    /// </summary>
    private readonly string _headId = "mv-" + Guid.NewGuid().ToString("N")[..8];
    private FreshnessSource? _freshnessSource;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Null means no card: BuildRenderTree returns before emitting any markup.
    /// </summary>
    private AttendanceFlow.Offer? _offer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Reading the field once into a local keeps the button's click handler bound to the offer
        // and visit drawn in this render, even if a later load replaces _offer.
        var offer = _offer;
        if (offer is null) return;
        ApptMyVisitDto v = offer.Visit;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rm");
        builder.AddAttribute(2, "aria-labelledby", _headId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "rmh");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "rmhx");
        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "rmht");
        builder.AddAttribute(9, "id", _headId);
        builder.AddContent(10, "Your shift");
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "rmhs");
        builder.AddContent(14, Status(v));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n");
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "rmadd");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Nav.NavigateTo(AttendanceFlow.AttendRoute(v.Key, offer.Attend))));
        builder.AddContent(20, offer.Words);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(21, "\n");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "rmb");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "rmr");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "rmx");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "rmt");
        builder.AddContent(30, Who(v));
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "rmm");
        builder.OpenElement(34, "span");
        builder.AddContent(35, v.Start.Date == NzClock.Today ? "Today" : DetailWords.Day(v.Start));
        builder.AddContent(36, " ");
        builder.AddContent(37, RosterView.Span(v.Start, v.End));
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(v.PlaceName))
        {
            builder.OpenElement(38, "span");
            builder.AddContent(39, v.PlaceName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The ??= registers only once, and only when a tracker is cascaded; the callback reloads
        // and then redraws through InvokeAsync, which dispatches StateHasChanged onto the
        // component's synchronisation context.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        await LoadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        try
        {
            // Not-staff or attendance-off has no card; a failed read leaves it honestly absent (it is reassurance, never a gap).
            var me = await Api.GetCurrentUserPermissionsAsync();
            // Either administrator status or the attendance-record permission qualifies; the card
            // also needs appointments switched on and the user not to be a client.
            bool itsMe = me.IsAdministrator || me.HasPermission("APPOINTMENTS_ATTENDANCE_RECORD");
            if (!me.AppointmentsOn || me.IsClient || !itsMe) { _offer = null; return; }

            // The window runs from today to tomorrow by the NZ clock; an offer for the current
            // visit wins, otherwise the still-checked-in fallback is tried.
            ApptMyAttendanceDto mine = await Api.GetMyAttendanceAsync(NzClock.Today, NzClock.Today.AddDays(1));
            _offer = AttendanceFlow.CurrentOffer(mine) ?? await StillInAsync(mine);
        }
        catch (ApiException ex) when (ex.StatusCode is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound)
        {
            _offer = null;
        }
        catch (Exception) { _offer = null; }
        // Reached after a fetched offer or a caught exception, but not after the early return for
        // users who get no card.
        _freshnessSource?.Loaded();
    }

    private async Task<AttendanceFlow.Offer?> StillInAsync(ApptMyAttendanceDto? mine)
    {
        // A null attendance, no still-checked-in visit or an empty key yields no offer without
        // calling the API.
        if (mine?.StillCheckedIn is not { Key: { Length: > 0 } key }) return null;
        try
        {
            // Any failure fetching the ask drops the fallback to null, so the card stays hidden.
            var ask = await Api.GetAttendanceAskAsync(key);
            return AttendanceFlow.StillInOffer(mine, ask);
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Example: three client names give "A and 2 others"; with no clients the visit kind name is
    /// used, or "Your shift" when that is blank.
    /// </summary>
    private static string Who(ApptMyVisitDto v) => v.ClientNames.Count switch
    {
        0 => string.IsNullOrWhiteSpace(v.KindName) ? "Your shift" : v.KindName,
        1 => v.ClientNames[0],
        2 => $"{v.ClientNames[0]} and {v.ClientNames[1]}",
        _ => $"{v.ClientNames[0]} and {v.ClientNames.Count - 1} others",
    };

    private static string Status(ApptMyVisitDto v)
    {
        if (v is not null)
        {
            // An open check-in (InAt set, OutAt null) takes precedence over a Missed status;
            // anything else, including a null visit, reads as open.
            if (v.OutAt is null && v.InAt is { } inAt) return "Checked in " + RosterView.Clock(inAt);
            if (v.Status == AttendanceStatus.Missed) return "Check-in was missed. You can still check out.";
        }
        return "Check-in is open";
    }
}
