namespace Raldalio.Core.Entities.Tenant.Roster;

// A client whose shifts must be covered on holidays.
public class ApptHolidayMustCover
{
    /// <summary>
    /// The client's id is the only identifying field, one row per client.
    /// </summary>
    public int ClientId { get; set; }

    public DateTime SetAt { get; set; }
    public int SetBy { get; set; }
}
