namespace Raldalio.Core.Comms;

/// <summary>The channel a communication goes by.</summary>
public enum CommsChannel
{
    Email,
    Sms,
    Text = Sms,
    Mobile = Sms,
    Letter = Sms
}
