using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Drawer;

public partial class BookChecks
{
    /// <summary>The draft, read for its date span, its client, and the dates a series would write.</summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;

    /// <summary>The last check, or nothing yet.</summary>
    [Parameter] public ApptBookCheckDto? Check { get; set; }

    /// <summary>Raised when a reason is typed or an open seat is chosen.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>True when a conflict may offer "find someone free".</summary>
    [Parameter] public bool Suggest { get; set; }

    [Parameter] public EventCallback OnSuggest { get; set; }

    /// <summary>A conflict on a support worker of this shift wears the "find someone
    /// free" button, when the shift has a client and a time span.</summary>
    private bool FindsSomeoneFree(ApptCheckDto c)
        => Suggest
           && c.Level is ApptCheckLevel.Hard or ApptCheckLevel.Warning
           && c.Code is ApptCheckCode.AlreadyBooked or ApptCheckCode.OnLeave or ApptCheckCode.OutsideAvailability
           && c.PersonId is { } id
           && Booking.Staff.Any(s => s.WorkerId == id)
           && Booking.Clients.Count > 0 && Booking.End > Booking.Start;

    /// <summary>
    /// The check's own start wins over the draft, so the lines stay filtered against the dates that
    /// were actually checked.
    /// </summary>
    private DateTime FirstDate => (Check?.Start ?? Booking.Start).Date;

    /// <summary>
    /// Soft checks are left out here because they are drawn as asks with a reason box, so each
    /// shows once.
    /// </summary>
    private IReadOnlyList<ApptCheckDto> Lines
        => Check?.Checks.Where(c => c.Level != ApptCheckLevel.Soft && DrawerChecks.InChecks(c, FirstDate)).ToList() ?? [];

    /// <summary>
    /// With no check yet there are no asks, and the section hides unless something else shows.
    /// </summary>
    private IReadOnlyList<DrawerChecks.Ask> Asks
        => Check is { } c ? DrawerChecks.Asks(c.Checks) : [];

    /// <summary>Your answer to a pair of open hours becomes your answer to the shift:
    /// the key of the seat it covers, or none when it is none of them.</summary>
    private async Task UseSeatAsync(string? key)
    {
        // Null means "No, book it as well"; any other key names the open seat this shift replaces,
        // matching the radio whose seat key equals it.
        Booking.UsesOpenSeatKey = key;
        await OnChanged.InvokeAsync();
    }

    /// <summary>Writes the reason on the override it belongs to.</summary>
    private async Task ReasonAsync(DrawerChecks.Ask ask, ChangeEventArgs e)
    {
        // A cleared box passes null or empty text on; how that lands on the override is left to
        // SetReason.
        DrawerChecks.SetReason(Booking.Overrides, ask.Code, ask.PersonId, e.Value?.ToString());
        await OnChanged.InvokeAsync();
    }
}
