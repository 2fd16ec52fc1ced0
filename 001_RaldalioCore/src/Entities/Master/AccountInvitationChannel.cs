namespace Raldalio.Core.Entities.Master;

/// <summary>How an account invitation was sent.</summary>
public enum AccountInvitationChannel
{
    Email,
    Sms,
}
