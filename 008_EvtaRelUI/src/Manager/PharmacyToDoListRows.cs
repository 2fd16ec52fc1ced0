using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What a waiting Pharmacy account request contributes to the My Day card and the queue.
/// </summary>
/// <remarks>
/// The row carries the pharmacy's name, so a manager answering it knows which account the request
/// is about without a data call.
/// </remarks>
public static class PharmacyToDoListRows
{
    public const string Kind = "pharmacyrequest";
    public const string What = "Pharmacy account request";
    public const string Tile = "Pharmacy accounts";
    public const string TileOfOne = "Pharmacy account";

    /// <remarks>The page whose Account requests tab a manager clears it from.</remarks>
    public const string Route = "/residential?tab=pharmacies";
    public const string Why = "Asked for a Pharmacy app account. Check the details, then approve or decline it.";

    /// <param name="age">The age the row carries, in days.</param>
    public static ToDoListRow From(ManagerToDoListRowDto dto, int age)
    {
        // The key comes from the request id, since no client is attached and ClientId is fixed at
        // zero.
        return new(
            Key: $"{Kind}:{dto.PharmacyRequestId}",
            What: What,
            ClientId: 0,
            Client: dto.ClientName,
            Team: dto.ServiceName ?? string.Empty,
            TeamIds: dto.TeamIds,
            Record: Record(dto.SubmittedByName),
            RecordSub: null,
            Who: dto.ServiceName ?? "Pharmacy",
            Since: dto.SubmittedOn,
            SinceLabel: Raldalio.Client.Funding.FundingText.Stamp(dto.SubmittedOn),
            Why: Why,
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age),
            Urgent: false,
            Route: Route,
            AboutKind: "Pharmacy");
    }

    /// <summary>
    /// The account named after the role that asked for it, or the plain account name when no role
    /// was given.
    /// </summary>
    public static string Record(string? role) => role is { Length: > 0 } r ? r + " account" : TileOfOne;
}
