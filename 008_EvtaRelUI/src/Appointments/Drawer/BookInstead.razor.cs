using Raldalio.Application.DTOs.AppointmentCentre;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Drawer;

public partial class BookInstead
{
    /// <summary>The draft the choice is written onto, <see cref="ApptBookRequest.InsteadOfKey"/>.</summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;

    /// <summary>The last check, with the shift this one may replace.</summary>
    [Parameter] public ApptBookCheckDto? Check { get; set; }

    /// <summary>Set when this shift was saved with the link, so the drawer says so.</summary>
    [Parameter] public bool Sent { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }

    private Task AnswerAsync(string? key)
    {
        // Answering "no" writes a null key but still marks it answered, so the segment shows "no"
        // rather than no choice at all.
        Booking.InsteadOfKey = key;
        Booking.InsteadAnswered = true;
        return OnChanged.InvokeAsync();
    }
}
