/*
 * Describes one appointment line for the centre's page: the client, service line and type, times,
 * outcome and who cancelled, flags for not paid or billed, and optional over, routines and
 * km-share blocks.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One appointment as the appointment centre's own page needs it.
/// </summary>
public sealed class ApptVisitLineDto
{
    public int CoveredMinutes { get; set; }
    public int? VisitId { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public int? ServiceLineId { get; set; }
    public string ServiceType { get; set; }

    /// <summary>
    /// Outcome and CancelledBy are nullable, so a line can carry neither.
    /// </summary>
    public VisitOutcome? Outcome { get; set; }
    public ApptCancelledBy? CancelledBy { get; set; }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public DateTime? CutAt { get; set; }

    public bool NotPaid { get; set; }

    public bool NotBilled { get; set; }

    public int? ClientShiftTypeId { get; set; }

    public ApptOverDto Over { get; set; }

    public ApptCardRoutinesDto Routines { get; set; }

    public decimal? KmShare { get; set; }
}
