namespace Raldalio.Core.Comms;

/// <summary>Who a message went to.</summary>
public enum CommsRecipientKind
{
    Client,
    Staff,
    Contact,
    NextOfKin = 3
}
