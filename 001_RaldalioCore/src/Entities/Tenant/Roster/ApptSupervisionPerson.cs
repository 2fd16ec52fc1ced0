namespace Raldalio.Core.Entities.Tenant.Roster;

// One person on the supervision — the worker, their manager, or someone
// the worker wanted — and where they said they were standing when they
// arrived.
public class ApptSupervisionPerson
{
    /// <summary>
    /// Key of the person row.
    /// </summary>
    public int Id { get; set; }

    public int SupervisionId { get; set; }
    public int UserId { get; set; }      // the worker, or someone else present

    /// <summary>
    /// All null until the person arrives.
    /// </summary>
    public DateTime? ArrivedAt { get; set; }
    public decimal? ArrivedLat { get; set; }
    public decimal? ArrivedLng { get; set; }
    public short? ArrivedAccuracyM { get; set; }

    // The claimed time was set by hand rather than added up from the
    // shifts.
    public bool ClaimByHand { get; set; }
    /// <summary>
    /// CreatedAt and ModifiedAt track the row, not the arrival.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
}
