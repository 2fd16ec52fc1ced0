namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

// The requests the page sends, built as a pure function of what is on the page.
public static class AvailabilityRequests
{
    // A client's absence resent over its own days with the visits inside it cancelled; an absence
    // without a block reason has nothing to send.
    public static ApptClientAwayRequest? CancelVisits(ApptAbsenceDto away) => away.BlockReasonId is not int reason
        ? null
        : new()
        {
            Key = away.Key,
            ClientId = away.PersonId, ReasonId = reason,
            From = away.Start.Date, To = BlockRules.LastDay(away.End), Note = away.Note,
            CancelVisits = true,
        };

    // A pattern is stopped from the given day on.
    public static ApptStopBlockRequest Stop(int seriesId, DateTime from) =>
        new() { SeriesId = seriesId, FromDate = from.Date };

    /// <summary>
    /// The key is sent as it stands, so it must be one of the keys built or read here.
    /// </summary>
    public static ApptRemoveBlockRequest Remove(string key) => new() { Key = key };
}
