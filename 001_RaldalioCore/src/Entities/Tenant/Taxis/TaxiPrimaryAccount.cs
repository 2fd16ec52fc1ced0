namespace Raldalio.Core.Entities.Tenant.Taxis;

/// <summary>
/// Which of a client's taxi accounts is their primary account when they hold
/// more than one. One row per client.
/// </summary>
public class TaxiPrimaryAccount
{
    /// <summary>
    /// The key, giving at most one primary account per client.
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// The chosen account.
    /// </summary>
    public int TaxiInformationId { get; set; }

    public DateTime SetAt { get; set; }

    public int SetById { get; set; }
}
