namespace Raldalio.Core.Comms;

/// <summary>Where a sending domain's check stands.</summary>
public enum CommsDomainStatus
{
    Pending,
    Verified,
    Failed,
}
