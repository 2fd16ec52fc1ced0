using System;
using System.Linq;

namespace Raldalio.Core.Governance
{
    // ── Audit & Governance register enums ─────────────────────

    /// <summary>
    /// Which register a file belongs to. Stored on <c>GovEntityFile</c>;
    /// one machinery — uploads, de-duping, tags, per-file visibility — shared by every governance/finance surface.
    /// </summary>
    public enum GovRegister : byte
    {
        /// <summary>
        /// The values are stored on files, so they are never renumbered. Plan and PlanWhole are
        /// separate registers.
        /// </summary>
        Plan        = 1,  // the optional whole-plan upload — drafting reference only
        Risks       = 2,  // risk-mitigation files
        Compliance  = 3,  // evidence
        Documents   = 4,  // policy & governance documents
        Meetings    = 5,  // meeting minutes + attachments
        Actions     = 6,  // action-item resolution evidence
        Interests   = 7,  // declarations
        Resolutions = 8,  // resolution evidence
        Finance     = 9,  // quarterly board pack
        PlanWhole   = 10, // Governance tab whole-plan upload (separate from Plan)
        /// <summary>
        /// Byte backing: registers may run up to 255.
        /// </summary>
        Contracts   = 11, // Finance tab contractor contracts
        Document = Documents,
        Risk = Risks,
        Policies = Documents,
        PlanHeader = PlanWhole,
        PlanActions = 12,
        Policy = Documents,
        Standard = Compliance,
        LongTerm = PlanActions,
        PlanAction = PlanActions,
        Financial = Finance,
        Contract = Contracts,
        General = PlanWhole,
        /// <summary>A framework requirement, read by its clause rather than one record.</summary>
        Requirement = 13,
    }

    /// <summary>Severity — drives derived row colour. Low · Medium · High · Extreme (the 4-step ladder).</summary>
    public enum RiskRating : byte
    {
        /// <summary>
        /// Ascending numbers follow ascending severity, so comparisons such as &gt;= High hold.
        /// </summary>
        Low     = 0,
        Medium  = 1,
        High    = 2,
        Extreme = 3,
    }

    /// <summary>Plan-item progress.</summary>
    public enum PlanProgress : byte
    {
        /// <summary>
        /// Numeric order is not strictly progress order: AtRisk (3) sits above OnTrack (2).
        /// </summary>
        NotStarted = 0,
        Underway   = 1,
        OnTrack    = 2,
        AtRisk     = 3,
        Complete   = 4,
        Done = Complete,
        Working = Underway,
        Missed = 5,
    }

    /// <summary>Compliance-item state.</summary>
    public enum ComplianceState : byte
    {
        /// <summary>
        /// Current is 0, so an item with no date stored reads as Current.
        /// </summary>
        Current = 0,  // future-dated (or no stored date); shows a calm next-due date
        Due     = 1,  // due now; the completion enquiry shows here
        Overdue = 2,  // past date
        DueSoon = Due,
    }

    /// <summary>Visibility dimension - who may read a register row.</summary>
    [Flags]
    public enum PolicyReaders : byte
    {
        /// <summary>
        /// Flags in a byte: only 16, 32, 64 and 128 remain free. Test membership with a mask, since
        /// rows can hold several readers at once.
        /// </summary>
        None             = 0,
        SeniorManagers   = 1,
        Staff            = 2,
        Contractors      = 4,
        Clients          = 8,
        Governance = 16,
    }

    /// <summary>Generated policy-document audience choice. Maps to the actor-specific reader flags.</summary>
    public enum PolicyAudience : byte
    {
        /// <summary>
        /// Plain values rather than flags. StaffAndClients is one choice, mapped onto the Staff and
        /// Clients reader bits together.
        /// </summary>
        Governance      = 0,
        SeniorManagers  = 1,
        Staff           = 2,
        StaffAndClients = 3,
    }

    /// <summary>Meeting series.</summary>
    public enum GovMeetingType : byte
    {
        /// <summary>
        /// No member is 0, so default(GovMeetingType) names no series.
        /// </summary>
        Quarterly = 1,
        Special   = 2,
        Annual    = 3,
    }

    public enum GovMeetingStatus : byte
    {
        /// <summary>
        /// Draft is 0, so a new meeting is a draft until it is approved.
        /// </summary>
        Draft    = 0,
        Approved = 1, // editing an Approved meeting's resolutions triggers the record-correction notice
        Abandoned = 2,
        Held = Approved,
        Confirmed = Approved,
    }

    public enum GovActionStatus : byte
    {
        /// <summary>
        /// Open is 0, so a new action starts open.
        /// </summary>
        Open     = 0,
        Complete = 1,
        Completed = Complete,
    }

    public enum GovAttendance : byte
    {
        /// <summary>
        /// No member is 0, so attendance with no value set matches no member.
        /// </summary>
        Present   = 1,
        Attending = 2,
        Apology   = 3,
    }

    /// <summary>What a contract rate is charged per.</summary>
    public enum ContractPer : byte
    {
        /// <summary>
        /// No member is 0, so a rate with no unit set names nothing.
        /// </summary>
        Hour  = 1,
        Unit  = 2,
        Night = 3,
        Day   = 4,
    }

    public enum ContractRateSource : byte
    {
        /// <summary>
        /// Entered is 0, so a rate with no source set counts as entered.
        /// </summary>
        Entered        = 0,
        CarriedFromPc3 = 1,
        Migrated = CarriedFromPc3,
    }

    /// <summary>What a block of a policy document is.</summary>
    public enum PolicyBlockKind : byte
    {
        /// <summary>
        /// No member is 0, so a block with no kind set matches no member.
        /// </summary>
        Heading   = 1,
        Clause    = 2,
        Paragraph = 3,
        Bullet    = 4,
    }

    public enum PolicyChange : byte
    {
        /// <summary>
        /// Same is 0, the default for a block with no recorded change.
        /// </summary>
        Same    = 0,
        Changed = 1,
        Added   = 2,
        Removed = 3,
    }

    public enum PolicyDraftLength : byte
    {
        /// <summary>
        /// Ascending numbers follow ascending length.
        /// </summary>
        Short    = 1,
        Standard = 2,
        Detailed = 3,
    }

    public enum PolicyLineState : byte
    {
        /// <summary>
        /// Kept is 0, so a line with no state set counts as kept.
        /// </summary>
        Kept          = 0,
        Missing       = 1,
        PageFurniture = 2,
        LeftOut       = 3,
        Changed       = 4,
        Matched       = Kept,
        Furniture     = PageFurniture,
    }
}
