namespace Raldalio.Client.Offline;

/// <summary>
/// One held write, at the moment someone asks for the list.
/// </summary>
public sealed record HeldItemView(
    Guid ItemId,
    string Family,
    string Kind,
    string Summary,
    HeldItemState State,
    DateTime WrittenAtUtc,
    DateTime OldAtUtc,
    DateTime EndsAtUtc,
    int Attempts,
    HeldServerSaid? LastServerSaid);
