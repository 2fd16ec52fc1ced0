using Raldalio.Application.DTOs.AppointmentCentre;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// The cancel column as the rule uses it, beside the rows: what to send,
/// how a changed set reads, and what to say having decided. The markup never
/// decides which visits a request takes down.
/// </summary>
public static class AvailabilityCancel
{
    /// <summary>
    /// The keys the clerk has chosen, exactly as shown.
    /// </summary>
    public static List<string> Keys(IEnumerable<ApptZoneVisitDto>? shown) =>
    [
        ..(shown ?? []).Where(v => v.WillCancel).Select(v => v.Key)
    ];

    /// <summary>
    /// Files the away request with the shown set named: an implicit cancel
    /// re-derives, so the service stops where the question was asked
    /// instead of taking down the unseen.
    /// </summary>
    public static ApptClientAwayRequest WithShown(
        ApptClientAwayRequest request, IEnumerable<ApptZoneVisitDto>? shown)
    {
        // With cancelling off, null rather than an empty list is sent, so the request carries no
        // cancel set at all; an empty list would name a set of none.
        request.CancelKeys = request.CancelVisits ? Keys(shown) : null;
        return request;
    }

    /// <summary>
    /// Whether a refusal is the checks-moved one: reload and ask afresh,
    /// keeping what was typed.
    /// </summary>
    public static bool Changed(ApptBlockResultDto result) =>
        result.Problem == "The shifts to cancel have changed: check again.";

    /// <summary>The facts as checks, for the answer panel.</summary>
    public static ApptBlockResultDto AsCheck(ApptBlockResultDto result) =>
        new() { Checks = result.Checks, Visits = result.Visits };
}
