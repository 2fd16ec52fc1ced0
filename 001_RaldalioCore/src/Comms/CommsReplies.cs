namespace Raldalio.Core.Comms;

/// <summary>Where replies to a sent email go.</summary>
public enum CommsReplies
{
    ToSender,
    NoReply,
}
