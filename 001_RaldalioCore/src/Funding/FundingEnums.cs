namespace Raldalio.Core.Funding
{
    /// <summary>
    /// Enums for funding rate computation.
    /// </summary>
    public enum RateUnit
    {
        /// <summary>Dollar amount (default when RateUnit is null — old data).</summary>
        Money = 0,
        /// <summary>Percentage multiplier (1.0 = no uplift).</summary>
        Percent = 1,
        /// <summary>Hours (flat hourly supplement or derived minute rate).</summary>
        Hours = 2,
        /// <summary>Kilometres (per-km mileage rate).</summary>
        Kilometres = 3
    }

    // ── Direct Credit reconciliation & visibility ─────────────
    // What is shown on a payment line and why.

    /// <summary>
    /// Where a payment's money is going and why.
    /// </summary>
    public enum DirectCreditRoute
    {
        /// <summary>Carries a payee's own tie - goes to THEIR account.</summary>
        PayeeDirect = 0,
        /// <summary>The funder's money, held against the client's own obligations (contractor invoices).</summary>
        ClientsAccount = 1,
        /// <summary>Exactly matches one debit in the core ledger.</summary>
        Internal = 2,
        /// <summary>It is going to IRD, not to somebody with an account.</summary>
        Ird = 3,
        Client = ClientsAccount,
        ClientAccount = ClientsAccount,
        DirectToOtherParty = PayeeDirect,
        Payee = PayeeDirect,
        InlandRevenue = Ird,
        InternationalTransfer = 4,
        /// <summary>Withheld: no bank row and no file owed.</summary>
        Withheld = 5,
        DirectToIrd = Ird,
        /// <summary>Paid to the provider itself: no bank row, never on a direct credit.</summary>
        PaidDirect = Internal,
        ProviderDirectly = Internal,
        /// <summary>The route that owes no document (see PaymentsBatchRules' "Nothing attached").</summary>
        ClaimOnly = InternationalTransfer,
        IrdPart = Ird,
        ClientArrangement = ClientsAccount,
        // the routes DirectCreditLine.cs held
        Bank = PayeeDirect,
        BankAndInternal = 6,
    }

    /// <summary>How strongly a direct credit flag is shown.</summary>
    public enum DirectCreditFlagTone
    {
        /// <summary>
        /// Bad is 0, so a flag with no tone set shows at the strongest tone.
        /// </summary>
        Bad = 0,
        Warn = 1,
        Plain = 2
    }

    /// <summary>How an agency was found for an invoice.</summary>
    public enum AgencyFoundBy
    {
        /// <summary>
        /// None is 0, the default for an invoice whose agency has not been found.
        /// </summary>
        None = 0,
        Number = 1,
        Name = 2,
        Chosen = 3
    }

    public enum AgencyLineResolution
    {
        /// <summary>
        /// Open is 0, so a line starts open until it is resolved.
        /// </summary>
        Open = 0,
        Changed = 1,
        Added = 2,
        Accepted = 3,
        LeftForNext = 4,
        Left = LeftForNext,
        Undecided = Open,
        NotYet = LeftForNext,
        None = Open,
    }

    public enum AgencyLineState
    {
        /// <summary>
        /// No member is 0, so a line with no state set matches no state.
        /// </summary>
        Matched = 1,
        TimesDiffer = 2,
        DifferentDay = 3,
        NotOnRoster = 4,
        RosteredNotInvoiced = 5,
        PossibleDuplicate = 6,
        DayDiffers = DifferentDay,
        Duplicate = PossibleDuplicate,
        InvoiceOnly = NotOnRoster,
        Missed = RosteredNotInvoiced,
        DiffersFromRoster = TimesDiffer,
        NoRosteredShift = DifferentDay,
        NotRostered = NotOnRoster,
    }

    public enum AgencyManualAnswer
    {
        /// <summary>
        /// None is 0, meaning no manual answer has been given.
        /// </summary>
        None = 0,
        Matches = 1,
        DoesNotMatch = 2,
        Unanswered = None,
        Differs = DoesNotMatch,
    }

    public enum CheckTier
    {
        /// <summary>
        /// Ascending numbers follow ascending size, so tiers can be compared with &lt; and &gt;.
        /// </summary>
        Plain = 0,
        Big = 1,
        Huge = 2
    }

    public enum CostingLineKind
    {
        Expense = 0,
        OurSupport = 1,
        Contractor = 2,
        OurSleepover = 3,
        ContractorSleepover = 4,
        Ours = OurSupport,
        Staff = OurSupport,
        Support = OurSupport,
        Sleepover = OurSleepover,
    }

    public enum CostingMode
    {
        /// <summary>
        /// WholeYear is 0, the default costing span.
        /// </summary>
        WholeYear = 0,
        RestOfAuthorisation = 1,
        SetWeeks = 2,
        BuildUp = SetWeeks,
        Live = 4,
    }

    public enum CostingVerdict
    {
        /// <summary>
        /// Ascending numbers follow worsening fit, from Within to Over.
        /// </summary>
        Within = 0,
        Tight = 1,
        Over = 2,
        WithinReserve = Tight,
    }

    public enum FunderRateUnit : byte
    {
        /// <summary>
        /// Day is the only unit. 0 is unnamed, and a byte backing allows up to 255.
        /// </summary>
        Day = 1
    }

    public enum FunderSupportClass : byte
    {
        /// <summary>
        /// Numbers differ from ResidentialDisabilityType, where Intellectual is 0, so do not cast
        /// between the two types.
        /// </summary>
        Intellectual = 1,
        Physical = 2
    }

    public enum IrdEntry
    {
        /// <summary>
        /// Ordered from least to most complete entry; Empty is 0, the default.
        /// </summary>
        Empty = 0,
        Incomplete = 1,
        Invalid = 2,
        Valid = 3,
        TooShort = Incomplete,
        Wrong = Invalid
    }

    public enum LedgerViewer
    {
        /// <summary>
        /// Finance is 0, so an unset viewer gets the finance view.
        /// </summary>
        Finance = 0,
        Manager = 1,
        Client = 2
    }

    public enum PaymentQueueState
    {
        /// <summary>
        /// There is no member 2; the numbers are stored, so gaps must stay as they are.
        /// </summary>
        Pending = 0,
        PendingReview = 1,
        Confirmed = 3,
        OnHold = 4,
        Denied = 5,
        Paid = 6,
        Future = 7,
        Credit = 8,
        AwaitingReview = PendingReview,
        NeedsReview = PendingReview,
        Held = OnHold,
        NotPayable = Denied,
        Scheduled = Future,
        Queued = Pending,
        ReviewCorrected = Future,
        Waiting = Pending,
        InReview = PendingReview,
        /// <summary>Its period has not ended (or it was asked for ahead of its service).</summary>
        OffPeriod = Future,
        AdvanceRequested = Future,
        Advance = Future,
        /// <summary>On a direct credit, so its payment is being prepared.</summary>
        Preparing = Confirmed,
        PaidWithinCap = Paid,
        Credited = Credit,
        /// <summary>Only entered, not yet asked for anything: the state a pay-in-advance starts from.</summary>
        InfoOnly = Pending,
        /// <summary>Priced for the payee and not yet claimed: only its invoice can be opened.</summary>
        Quoted = 9,
    }

    public enum PlanCopyKind
    {
        /// <summary>
        /// Add is 0, so an unset copy kind reads as Add.
        /// </summary>
        Add = 0,
        Change = 1,
        Stop = 2,
        Same = 3,
        Unchanged = Same,
    }

    public enum RateMiss : byte
    {
        /// <summary>
        /// None is 0, meaning a rate was found; the other values name why one was missing.
        /// </summary>
        None = 0,
        NotScheduled = 1,
        NoFunderSchedule = 2,
        NoRegion = 3,
        NoRate = 4,
        NoFunderCard = NoFunderSchedule,
        NoCell = 5,
        SelfFunded = 6
    }

    public enum RegionSource : byte
    {
        /// <summary>
        /// None is 0, meaning no region has been resolved.
        /// </summary>
        None = 0,
        Place = 1,
        FunderDefault = 2
    }

    public enum SetupFeeState
    {
        /// <summary>
        /// NoFee is 0, so a record with no state set carries no fee.
        /// </summary>
        NoFee = 0,
        NotChargedYet = 1,
        Charged = 2,
        NotDue = 3,
        InUse = Charged,
    }
}
