using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// What the honoured copies for one account carry for the app's pick lists:
/// the picks and the recent ground.
/// </summary>
public sealed record CopyListsHonoured(CopyListState Picks, CopyListState Recent)
{
    /// <summary>Neither list's state known.</summary>
    public static CopyListsHonoured NotKnown { get; } = new(CopyListState.NotKnown, CopyListState.NotKnown);
}
