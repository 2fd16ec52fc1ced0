namespace Raldalio.Core.Roster;

/// <summary>
/// How far along a decided request's approval is.
/// </summary>
public enum ExtraKmDecision : byte
{
    /// <summary>
    /// This starts at 1, so 0 means not yet decided.
    /// </summary>
    Approved = 1,
    Part = 2,
    Declined = 3,
    Full = Approved,
    None = Declined,
    Partial = Part,
    All = Approved,
    Approve = Approved,
    ApprovePartial = Part,
    Decline = Declined,
}
