namespace Raldalio.Core.Houses
{
    /// <summary>
    /// Ascending numbers follow ascending strictness, from Off through Warn to Refuse.
    /// </summary>
    public enum CapacityRule : byte { Off = 1, Warn = 2, Refuse = 3 }

    /// <summary>
    /// No member is 0, so an unset driver matches neither Placement nor Stint.
    /// </summary>
    public enum MembershipDriver : byte { Placement = 1, Stint = 2 }

    /// <summary>
    /// No member is 0, so a record with no provenance set matches none.
    /// </summary>
    public enum RecordProvenance : byte { Act = 1, LegacySeed = 2, Load = 3, TestAct = 4 }

    /// <summary>
    /// Same names and numbers as SiteStatus, but a separate byte-backed type.
    /// </summary>
    public enum HouseStatus : byte { Active = 1, Inactive = 2, Closed = 3,
    Sold = Closed, }

    /// <summary>
    /// Mirrors SiteCertificationStatus value for value, so casts between the two stay correct only
    /// while both keep these numbers.
    /// </summary>
    public enum HouseCertificationStatus : byte { NotCertified = 1, Pending = 2, Certified = 3, Expired = 4,
    NotRequired = 5,
    Provisional = 6, }

    /// <summary>
    /// Reversal and Correction are their own origins, so a reversing entry stays tellable from a
    /// hand-made one.
    /// </summary>
    public enum HouseFundEntryOrigin : byte { Manual = 1, ScheduledTopUp = 2, Reversal = 3, Correction = 4, LegacyLinked = 5,
    TopUp = ScheduledTopUp,
    /// <summary>Taken at the site's money terminal.</summary>
    SiteTerminal = 6,
}

    public enum HouseFundEntryType : byte { Allocation = 1, Expense = 2, Adjustment = 3,
    MoneyIn = Allocation,
    Deposit = Allocation,
}

    /// <summary>
    /// Same numbers as RentFrequency, but a separate type.
    /// </summary>
    public enum HouseFundFrequency : byte { Weekly = 1, Fortnightly = 2, Monthly = 3 }

    /// <summary>
    /// What an item in a house briefing comes from.
    /// </summary>
    public enum BriefingItemKind : byte
    {
        /// <summary>
        /// LegacyIncident and FormIncident are separate sources, so both kinds of incident can
        /// appear in one briefing.
        /// </summary>
        PersonNote = 1,
        HouseNote = 2,
        Hazard = 3,
        LegacyIncident = 4,
        FormIncident = 5,
        SiteNote = 6
    }

    public enum HazardStatus : byte { Open = 1, Closed = 2 }

    public enum HazardReviewKind : byte { Review = 1, RatingEdit = 2, Reopen = 3,
    ReRate = RatingEdit, }

    public enum PharmacyRequestStatus
    {
        /// <summary>
        /// Pending is 0, the default. AwaitingPhoneVerification was added at 3, after the end
        /// states.
        /// </summary>
        Pending = 0,
        Approved = 1,
        Declined = 2,
        AwaitingPhoneVerification = 3
    }

    /// <summary>
    /// The subject a history screen is about.
    /// </summary>
    public enum HistorySubject : byte { House = 1, Resident = 2, Staff = 3 }

    /// <summary>
    /// Which record a history entry describes. Additive only.
    /// </summary>
    public enum HistoryRecordType : byte
    {
        /// <summary>
        /// 6-39 are unused. House maintenance kinds start at 40, and new kinds are only appended,
        /// from 57 up.
        /// </summary>
        House = 1,
        Room = 2,
        Placement = 3,
        Absence = 4,
        Stint = 5,
        Asset = 40,
        AssetEvent = 41,

        // House maintenance: the full audited trail.
        Belonging = 42,
        BelongingEvent = 43,
        MaintenanceTask = 44,
        MaintenanceCompletion = 45,
        Utility = 46,
        Trade = 47,
        Hazard = 48,
        HazardPhoto = 49,
        HazardReview = 50,
        EvacuationPlan = 51,
        HouseForm = 52,
        HouseCodes = 53,
        SecurityNotes = 54,

        // A fire inspection, an evacuation drill or an alarm activation.
        FireLog = 55,

        // Damage reporting: one report per event.
        DamageReport = 56
    }

    /// <summary>
    /// Fire system inspection result: a recorded value only.
    /// </summary>
    public enum FireInspectionResult : byte
    {
        /// <summary>
        /// No member is 0; an inspection with no result set matches none.
        /// </summary>
        Pass = 1,
        ActionRequired = 2,
        Fail = 3
    }

    /// <summary>What a fire log entry records.</summary>
    public enum FireLogKind : byte
    {
        /// <summary>
        /// No member is 0, so an entry with no kind set records nothing named.
        /// </summary>
        Inspection = 1,
        Drill = 2,
        AlarmActivation = 3,
        AlarmTest = AlarmActivation,
        AlarmResponse = AlarmActivation,
    }

    /// <summary>Damage status: resolution lifecycle of a reported damage incident.</summary>
    public enum DamageStatus : byte
    {
        /// <summary>
        /// Numbers follow the usual course of a damage report, but the insurance steps sit after
        /// Completed, so do not treat a higher number as further along.
        /// </summary>
        Reported = 1,
        Assessed = 2,
        QuoteReceived = 3,
        Approved = 4,
        InRepair = 5,
        Completed = 6,
        InsuranceClaimed = 7,
        InsurancePaid = 8,
        Closed = 9
    }

    /// <summary>Damage severity: provider-assessed, plain words only.</summary>
    public enum DamageSeverity : byte
    {
        /// <summary>
        /// Ascending numbers follow ascending severity.
        /// </summary>
        Minor = 1,
        Moderate = 2,
        Major = 3,
        Critical = 4
    }

    /// <summary>Why a membership marker ended.</summary>
    public enum MarkerEndReason : byte
    {
        /// <summary>
        /// No member is 0, so a marker still open carries no end reason.
        /// </summary>
        DriverEnded = 1,
        DriverGone = 2,
        Terminated = 3,
        Rollback = 4,
        TeamChanged = 5,
        BroughtUpToDate = 6,
    }
}
