using Raldalio.Application.DTOs.Manager;
using Raldalio.Client.Funding;
using Raldalio.Core.Plan;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What an open offboarding contributes to the My Day card and the queue.
/// </summary>
public static class OffboardingToDoListRows
{
    public const string Kind = "offboarding";
    public const string What = "Offboarding";

    public const string Tile = "Offboarding";

    /// <param name="age">The age the row carries, in days.</param>
    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // The key is built from the client alone, so one client can hold only one offboarding row
        // on the list.
        return new(
            Key: $"offboarding:{dto.ClientId}",
            What: What,
            ClientId: dto.ClientId,
            Client: dto.ClientName,
            Team: dto.PrimaryTeamName ?? string.Empty,
            TeamIds: dto.TeamIds,
            Record: dto.OffboardingIsClient ? "Client who has left" : "Staff member who has left",
            RecordSub: "Left " + FundingText.Day(dto.SubmittedOn),
            Who: "Raldalio",
            Since: dto.SubmittedOn,
            SinceLabel: FundingText.Stamp(dto.SubmittedOn),
            Why: Why(dto),
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age),
            Urgent: false,
            Route: $"/people/{dto.ClientId}?tab=offboarding",
            AboutKind: dto.OffboardingIsClient ? "Client" : "Staff");
    }

    /// <summary>What is still outstanding on the offboarding checklist, if anything.</summary>
    public static string Why(ManagerToDoListRowDto dto) =>
        dto.OffboardingOutstanding.Count != 0
            ? "Still to do: " + string.Join("; ", dto.OffboardingOutstanding) + ". This goes once property is back and the roster no longer holds them."
            : "Nothing left to chase.";
}
