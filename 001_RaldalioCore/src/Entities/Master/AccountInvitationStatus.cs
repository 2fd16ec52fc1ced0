namespace Raldalio.Core.Entities.Master;

/// <summary>Where an account invitation stands.</summary>
public enum AccountInvitationStatus
{
    Pending,
    Accepted,
    Expired,
    Revoked,
}
