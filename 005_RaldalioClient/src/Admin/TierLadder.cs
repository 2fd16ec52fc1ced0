namespace Raldalio.Client.Admin;

/// <summary>The tier ladder values its users name.</summary>
public enum TierLadder
{
    Note,
    Approval,
    Approvals,
}
