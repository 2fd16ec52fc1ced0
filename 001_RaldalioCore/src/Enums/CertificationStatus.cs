namespace Raldalio.Core.Enums;

/// <summary>Where a staff certification stands.</summary>
public enum CertificationStatus
{
    Current,
    Expiring,
    Expired,
    Pending,
}
