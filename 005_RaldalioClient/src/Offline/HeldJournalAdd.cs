using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Client.Offline;

/// <summary>
/// A journal the person wrote, while it waits to leave the device.
/// <see cref="Request"/> is the request the connected save would have sent.
/// </summary>
public sealed record HeldJournalAdd(
    OfflineAccount Account,
    int AuthorUserId,
    int ClientId,
    string Summary,
    CreateJournalRequest Request,
    DateTime WrittenAtUtc,
    DateTime? LastServerSeenUtc);
