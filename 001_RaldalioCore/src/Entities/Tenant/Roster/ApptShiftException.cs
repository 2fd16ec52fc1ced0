using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// An exception raised on a shift and the decision made about it.
public class ApptShiftException
{
    /// <summary>
    /// Key of the exception record.
    /// </summary>
    public int Id { get; set; }

    public int ShiftId { get; set; }

    public ShiftException Code { get; set; }
    public string? Detail { get; set; }

    /// <summary>
    /// Decision, DecidedBy and DecidedAt record the outcome; DecidedAt is not nullable, so a row
    /// exists once a decision is made.
    /// </summary>
    public ExceptionDecision Decision { get; set; }
    public int? DecidedBy { get; set; }
    public DateTime DecidedAt { get; set; }

    public string? Note { get; set; }
}
