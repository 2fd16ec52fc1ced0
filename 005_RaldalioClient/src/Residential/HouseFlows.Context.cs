using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Medications;

namespace Raldalio.Client.Residential;

/// <summary>
/// Everything about a residential house brought together: the house, its residents,
/// its fund, the property it owns, belongings held for a resident, outstanding jobs,
/// medication boards and appointments, and the actions each of those invites.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// Everything read about a house: its notes, the day's briefing, its fund, its
    /// property with safety regime, its belongings in safe keeping, its work, its bills,
    /// its safety calendar, the medication board and appointment diary of its resident,
    /// and the sites those are written against.
    /// </summary>
    /// <param name="House">The house.</param>
    /// <param name="Resident">The settled resident, or <c>null</c> when none is.</param>
    /// <param name="Former">A former resident, or <c>null</c> when there is none.</param>
    /// <param name="Room">The room of the settled resident's placement, or <c>null</c> when none.</param>
    /// <param name="Absence">Any absence of the settled resident, or <c>null</c> when none.</param>
    /// <param name="Stint">Any stint of the resident, or <c>null</c> when none.</param>
    /// <param name="Notes">The house's notes, or <c>null</c> when absent.</param>
    /// <param name="Note">An existing note, or <c>null</c> when none.</param>
    /// <param name="Briefing">The day's briefing, or <c>null</c> when absent.</param>
    /// <param name="Fund">The fund of the house, or <c>null</c> when none is.</param>
    /// <param name="Entry">A line of the fund, or <c>null</c> when the fund has none.</param>
    /// <param name="Receipt">The receipt of the line, or <c>null</c> when the line has none.</param>
    /// <param name="Property">The property of the house, or <c>null</c> when none is.</param>
    /// <param name="Safety">Its safety regime, or <c>null</c> when the property is held without one.</param>
    /// <param name="Item">A belonging in safe keeping, or <c>null</c> when none.</param>
    /// <param name="Belonging">A belonging was found for the resident.</param>
    /// <param name="Task">An outstanding job, or <c>null</c> when none is.</param>
    /// <param name="Utility">A utility bill under the house, or <c>null</c> when none is.</param>
    /// <param name="Trade">A registered trade, or <c>null</c> when none is.</param>
    /// <param name="Hazard">An open hazard, or <c>null</c> when none is.</param>
    /// <param name="SubId">A contractor id, or <c>null</c> when absent.</param>
    /// <param name="FireLog">A fire log entry, or <c>null</c> when none.</param>
    /// <param name="Damage">A damage report, or <c>null</c> when none.</param>
    /// <param name="Board">A medication board, or <c>null</c> when none is.</param>
    /// <param name="MedResident">That board's resident, or <c>null</c> when none.</param>
    /// <param name="MedLine">A line of that board, or <c>null</c> when none.</param>
    /// <param name="MedRound">A round on that board, or <c>null</c> when none.</param>
    /// <param name="Site">A site, or <c>null</c> when none is.</param>
    /// <param name="Loose">Choices available for an action to choose among.</param>
    /// <param name="Roster">The house's appointment roster, or <c>null</c> when absent.</param>
    /// <param name="ResidentTime">The resident's appointment time, or <c>null</c> when absent.</param>
    /// <param name="ResidentSpan">The resident's span as start and end, or <c>null</c> when none.</param>
    public sealed partial record Ctx;

    /// <summary>
    /// One action offered for a house: a flow key and the words shown for it.
    /// </summary>
    /// <param name="Flow">The flow key.</param>
    /// <param name="Label">The words shown for the action.</param>
    /// <param name="Danger">The action is marked as dangerous.</param>
    /// <param name="Like">The mark the fund entry sets on its Reverse step.</param>
    public sealed record Act(string Flow, string Label, bool Danger = false, bool Like = false);

    /// <summary>
    /// A titled block of body text: a title, an optional count, its lines and the
    /// text used when there are none.
    /// </summary>
    public sealed partial record Section(string Title, string? Count, IReadOnlyList<Line> Lines, string? Empty = null);
}
