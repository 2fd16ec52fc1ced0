namespace Raldalio.Client.Offline.Copy;

/// <summary>The copy call ending values its users name.</summary>
public enum CopyCallEnding
{
    Off,
    ServerFault,
    TimedOut,
    TransportFailed,
    Refused,
    Answered,
}
