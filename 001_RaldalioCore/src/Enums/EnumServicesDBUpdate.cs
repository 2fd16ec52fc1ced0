using System;

namespace Raldalio.Core.Enums
{
    /// <summary>
    /// The shape a funder service is funded in. Order is storage - renumbering an existing member
    /// changes what saved records mean.
    /// </summary>
    public enum ServiceCategory
    {
        /// <summary>
        /// Standard is 0, so an unset category reads as Standard. New categories take 9 and up.
        /// </summary>
        Standard = 0,
        SIL = 1,
        QUAVAVAN = 2,
        Residential = 3,
        VHN = 4,
        EGL = 5,
        RPS = 6,
        /// <summary>
        /// The setup categories sit at 7 and 8, after the main categories, rather than beside the
        /// ones they share a name with.
        /// </summary>
        SILSetup = 7,
        QUAVAVANSetup = 8
    }

    /// <summary>
    /// What a limit row does. Order is storage.
    /// </summary>
    public enum ServiceLimitType
    {
        /// <summary>
        /// WeeklyHours is 0, so a limit row with no type set reads as WeeklyHours. Values are
        /// contiguous; add new types at 14 and up.
        /// </summary>
        WeeklyHours = 0,
        CoordinationHours = 1,
        AnnualAllocation = 2,
        Administration = 3,
        Setup = 4,
        Sleepover = 5,
        DirectSupport = 6,
        MaxMileage = 7,
        Mileage = 8,
        Consumables = 9,
        PublicHolidays = 10,
        CoordinationIncluded = 11,
        Coordination = 12,
        Accrual = 13,
        AdminPercentage = Administration,
        SetupFee = Setup,
        SleepoverRate = Sleepover,
        HourlyRate = DirectSupport,
        UntilClientAccess = Setup,
    }

    /// <summary>
    /// The way a funder service is funded. Flags, because a service may move through more than one
    /// way over its life.
    /// </summary>
    [Flags]
    public enum ServicePurchase
    {
        /// <summary>
        /// The bit with value 1 is never used. New members need an unused power of two, such as 32.
        /// </summary>
        None = 0,
        DirectFundHolding = 2,
        DirectSupport = 4,
        FacilitatedBuying = 8,
        FlexibleSupport = 16,
        Enhanced = DirectSupport,
    }

    /// <summary>
    /// Where a service line is in its arc. Order is storage.
    /// </summary>
    public enum ServiceLineStatus
    {
        /// <summary>
        /// Current is 0, so a line with no status set reads as current. AwaitingSA and PendingExit
        /// were placed after OnHold, so numeric order is not lifecycle order.
        /// </summary>
        Current = 0,
        Exited = 1,
        OnHold = 2,
        AwaitingSA = 3,
        PendingExit = 4,
        Active = Current,
        Ended = Exited,
        ExitPending = PendingExit,
        Closed = Exited,
        Cancelled = Exited,
        ExitNotSent = 7,
        ExitProcessed = 8,
        Finished = Exited,
        AwaitingAuthorisation = AwaitingSA,
        Completed = Finished,
        Approved = 10,
        /// <summary>A submitted exit notice waiting on approval: the other name of <see cref="PendingExit"/>.</summary>
        ExitSubmitted = PendingExit,
    }

    /// <summary>Where a service claim stands.</summary>
    public enum ServiceClaimStatus
    {
        /// <summary>
        /// Pending is 0, the default. The numbers are stored, not ordered by lifecycle, so never
        /// compare them with &lt; or &gt;.
        /// </summary>
        Pending = 0,
        Processing = 1,
        OnHold = 2,
        Denied = 3,
        Paid = 4,
        Credit = 5,
        Refunded = 6,
        Future = 7,
        PayInAdvance = 8,
        Accrual = 9,
        Hold = OnHold,
        Held = OnHold,
        Credited = Credit,
        Cancelled = Denied,
        Changed = 11,
        DidNotAttend = 12,
        Partial = 13,
        ToCreate = Pending,
        ToSend = Pending,
        Unpaid = 16,
        /// <summary>Turned down by the funder for good (unlike Denied, which may be put right).</summary>
        Rejected = 17,
        /// <summary>Replaced by a corrected claim.</summary>
        Corrected = 18,
        /// <summary>Divided into claims of its own.</summary>
        Split = 19,
        Accepted = PayInAdvance,
        PaidInRepayment = 21,
        PreReviewed = PayInAdvance,
        Stopped = 23,
        AwaitingApproval = PayInAdvance,
        History = 25,
        Withheld = 26,
        PaymentSubmitted = Processing,
        Proposed = PayInAdvance,
        Acknowledged = 29,
    }

    /// <summary>How a service's funding is measured.</summary>
    public enum ServiceFundingShape
    {
        /// <summary>
        /// Hours is 0, so a service with no shape set is measured in hours.
        /// </summary>
        Hours = 0,
        Allocation = 1,
        Residential = 2
    }

    // How a reported overlap between two lines on the same Support was resolved.
    public enum ServiceOverlapOutcome { Shortened = 1, Kept = 2, Deleted = 3,
    Neither = Kept, }

    // Why a kept overlap is allowed to stand - the reason is part of the answer.
    public enum ServiceOverlapKeepReason
    {
        /// <summary>
        /// No member is 0, so a kept overlap with no reason set matches no member.
        /// </summary>
        NascIssuedBoth = 1,
        DifferentSupports = 2,
        ReplacedAndInvoiced = 3,
        RecordedTwice = 4
    }

    /// <summary>
    /// Which kind of NASC record this is.
    /// </summary>
    public enum ServiceDocumentType
    {
        /// <summary>
        /// ServiceAuthorization is 0, so an unset document type reads as an authorization.
        /// </summary>
        ServiceAuthorization = 0,
        ServiceRequest = 1,
        ServiceHold = 2,
        ServiceExit = 3,
        ServiceAuthorisation = ServiceAuthorization,
        Suspension = ServiceHold,
        Authorisation = ServiceAuthorization,
        DateOfExit = ServiceExit,
        Start = ServiceAuthorization,
        End = ServiceExit,
    }
}
