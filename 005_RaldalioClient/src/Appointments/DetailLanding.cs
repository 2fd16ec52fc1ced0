namespace Raldalio.Client.Appointments;

/// <summary>Where the cursor lands when a screen moves on: the named act where the
/// screen still holds it, failing that a fallback. Shared by the detail's review and
/// its footer.</summary>
public static class DetailLanding
{
    /// <summary>The footer's act: the one kept, else the last with nothing against it,
    /// else the last.</summary>
    public static DetailFootAct? Foot(IReadOnlyList<DetailFootItem> acts, DetailFootAct? from)
        => (acts.FirstOrDefault(a => a.Act == from) ?? acts.LastOrDefault(a => a.Why is null) ?? acts.LastOrDefault())?.Act;

    /// <summary>The review's act: keeping the earlier one where it was kept and still
    /// allowed, else approving, else keeping the earlier one.</summary>
    public static DetailBarAct? Bar(bool canApprove, bool canKeepEarlier, DetailBarAct? from)
        => from == DetailBarAct.KeepEarlier && canKeepEarlier
            ? DetailBarAct.KeepEarlier
            : canApprove
                ? DetailBarAct.Approve
                : canKeepEarlier
                    ? DetailBarAct.KeepEarlier
                    : null;
}
