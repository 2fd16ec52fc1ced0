using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>Filters over a collection of roster cards.</summary>
public static class RosterCards
{
    /// <summary>The cards <paramref name="personId"/> is rostered to: as their worker, or among a client's visits.</summary>
    public static IEnumerable<RosterView.Card> OfPerson(
        IEnumerable<RosterView.Card> cards, int personId, bool isClient) =>
        cards.Where(c => isClient
            ? c.Shift.Clients.Any(v => v.ClientId == personId)
            : c.Shift.WorkerId == personId);

    /// <summary>The cards of a person, worker or client, that fall on the given day.</summary>
    public static IEnumerable<RosterView.Card> PersonOn(
        IEnumerable<RosterView.Card> cards, ApptPersonDto p, DateTime day) =>
        OfPerson(cards, p.Id, p.IsClient).Where(c => RosterView.OnDay(day, c.Start, c.End));

    /// <summary>The cards no worker covers yet that fall on the given day.</summary>
    public static IEnumerable<RosterView.Card> OpenSeatsOn(
        IEnumerable<RosterView.Card> cards, DateTime day) =>
        cards.Where(c => c.Shift.WorkerId == null && RosterView.OnDay(day, c.Start, c.End));
}
