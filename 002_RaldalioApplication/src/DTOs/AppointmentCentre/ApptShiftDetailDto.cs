/*
 * Collects what the review card for one shift draws: the shift card, attendance and exceptions,
 * the proposed outcome, the Can flags, the decision history and approval, and detail blocks for
 * pay, mileage, car, expenses, group, feedback and notes. ApptExceptionDto pairs a ShiftException
 * code with its text.
 */
using System.ComponentModel.DataAnnotations;

using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Everything the review card for one shift needs.
/// </summary>
public sealed class ApptShiftDetailDto
{
    /// <summary>
    /// Card starts as a new instance, while the detail blocks further down start null; the lists
    /// start empty, except Feedback and Taps, which have no starting value and stay null until set.
    /// </summary>
    public ApptShiftCardDto Card { get; set; } = new();
    public bool NeedsCheckIn { get; set; }

    public bool IsStop { get; set; }
    public List<ApptExceptionDto> Exceptions { get; set; } = new();

    public ApptAttendanceDto Attendance { get; set; }

    public VisitOutcome? Proposed { get; set; }

    public bool ProposedSick { get; set; }

    public DateTime? ProposedCut { get; set; }

    public bool CanDecide { get; set; }

    public bool CanSick { get; set; }

    public bool SickCuts { get; set; }

    /// <summary>
    /// CancelNoticeHours starts at 24, the same starting value as NoticeSuggestHours in
    /// ApptSettingsDto; the three cancel dates are nullable and stay null until filled.
    /// </summary>
    public bool CanCancelled { get; set; }
    public DateTime? CancelNoticeBy { get; set; }
    public DateTime? CancelBookedAt { get; set; }
    public DateTime? CancelToldBefore { get; set; }
    public int CancelNoticeHours { get; set; } = 24;
    public bool CanUndo { get; set; }
    public bool CanChange { get; set; }
    public bool CanKeepEarlier { get; set; }

    /// <summary>
    /// One row per decision, readable off the card.
    /// </summary>
    public List<ApptHistoryRowDto> History { get; set; } = new();
    public List<DateTime> CutChoices { get; set; } = new();

    public bool Locked { get; set; }

    public ApptPayRunDto PayRun { get; set; }

    public string PaidLateIn { get; set; }

    public string Decision { get; set; }

    public string EarlierDecision { get; set; }

    public double PaidHours { get; set; }

    public List<ApptInPlaceDto> InPlace { get; set; } = new();
    public List<ApptReplacedDto> Replaced { get; set; } = new();
    public List<ApptShiftRoutineDto> RoutineChecks { get; set; } = new();

    public List<ApptPcNoteDto> PcNotes { get; set; } = new();

    /// <summary>
    /// ApprovalBasis and AttendanceBasis are nullable enums, so null stays distinct from every
    /// basis value; ApprovedByName and ApprovedAt are likewise empty until set.
    /// </summary>
    public ApprovalBasis? ApprovalBasis { get; set; }
    public AttendanceBasis? AttendanceBasis { get; set; }
    public string ApprovedByName { get; set; }
    public DateTime? ApprovedAt { get; set; }

    public bool AsClient { get; set; }

    public bool ReviewOnStaffSide { get; set; }

    public string ReviewNote { get; set; }

    public ApptActsDto Actions { get; set; }
    public ApptOutcomeWhyDto OutcomeWhy { get; set; }
    public ApptZoneHitDto ZoneHit { get; set; }

    public ApptGhostDto Ghost { get; set; }

    public ApptModuleDto Module { get; set; }
    public ApptVisitRoutinesDto Routines { get; set; }

    public ApptPayChargeDto PayCharge { get; set; }

    public ApptMileageDto Mileage { get; set; }

    public ApptKmOptionsDto KmOptions { get; set; }

    public ApptVisitCarDto Car { get; set; }
    public ApptVisitExpensesDto Expenses { get; set; }
    public ApptEvidenceDto Evidence { get; set; }

    public ApptGroupDto Group { get; set; }

    public ApptFeedbackAskDto FeedbackAsk { get; set; }
    public List<ApptVisitFeedbackDto> Feedback { get; set; }

    public List<ApptAttendanceEventDto> Taps { get; set; }
    public ApptPayLineDto PayLine { get; set; }

    /// <summary>
    /// Whether the worker saw the medicines taken. Null until somebody has
    /// said so.
    /// </summary>
    public bool? MedicinesTaken { get; set; }
    public ApptVisitPayQueriesDto PayQueries { get; set; }

    public string InternalNotes { get; set; }

    public ApptStoryDto Story { get; set; }
    public ApptVisitTaxisDto Taxis { get; set; }
}

public sealed class ApptExceptionDto
{
    /// <summary>
    /// Code names the exception by its ShiftException value, and Text starts as an empty string, so
    /// it is never null on a new instance.
    /// </summary>
    public ShiftException Code { get; set; }
    public string Text { get; set; } = "";
}
