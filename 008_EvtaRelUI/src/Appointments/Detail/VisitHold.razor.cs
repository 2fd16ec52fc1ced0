using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Micro = Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// <para>A shift's hold banner. Self-hiding: renders nothing when the shift is
/// not on hold. The act shows only when the reader has a grant to review.</para>
/// </summary>
public partial class VisitHold : Micro.ComponentBase
{
    [Micro.Parameter, Micro.EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// <summary>The open centre's flag and permit, for the act's grant.</summary>
    [Micro.Parameter] public ApptCentreDto? Centre { get; set; }

    /// <summary>Runs the act the banner names, with the staff member and the
    /// visit's day.</summary>
    [Micro.Parameter] public Micro.EventCallback<RosterReviewRequest> OnReview { get; set; }

    /// <summary>
    /// The act shows only when there is a named act, a worker to review, a listener wired up and a
    /// viewer grant; missing any one hides the button.
    /// </summary>
    private bool ShowsAct(DetailHoldWords h) =>
        h.Act != DetailHoldAct.None && h.ActWorkerId is not null && OnReview.HasDelegate
        && Centre?.Viewer.CanReview == true;

    /// <summary>
    /// The worker id is non-null here because ShowsAct checked it before the button rendered.
    /// </summary>
    private Task OpenAsync(DetailHoldWords h) => OnReview.InvokeAsync(new RosterReviewRequest(
        h.ActWorkerId!.Value,
        Detail.Card.Start.Date));
}
