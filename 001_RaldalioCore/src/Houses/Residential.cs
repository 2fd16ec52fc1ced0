namespace Raldalio.Core.Houses;

/// <summary>Where a resident's placement in a house stands.</summary>
public enum PlacementState : byte
{
    /// <summary>
    /// Numbers follow the course of a placement, from MovingIn through to Ended.
    /// </summary>
    MovingIn = 1,
    Current = 2,
    CurrentPlannedExit = 3,
    Ended = 4,
    Arranged = MovingIn,
    Incoming = MovingIn,
    Exited = Ended,
    Away = 5,
    PendingEntry = MovingIn,
}

/// <summary>How often a resident's rent falls due.</summary>
public enum RentFrequency : byte
{
    /// <summary>
    /// Same numbers as HouseFundFrequency, but a separate type.
    /// </summary>
    Weekly = 1,
    Fortnightly = 2,
    Monthly = 3
}

/// <summary>How a resident's rent is collected.</summary>
public enum RentPaymentMethod : byte
{
    /// <summary>
    /// Same numbers as ResidentialPaymentMethod; casts between the two rely on that staying true.
    /// </summary>
    DirectDebit = 1,
    DirectCredit = 2,
    AutomaticPayment = 3,
    Manual = 4
}

/// <summary>Kind of absence from a residential house.</summary>
public enum ResidentialAbsenceKind : byte
{
    /// <summary>
    /// No member is 0. Other is 6, so new kinds must go after it.
    /// </summary>
    WeekendOrPublicHoliday = 1,
    HolidayLeave = 2,
    CommunityTrial = 3,
    HospitalOrFacility = 4,
    Prison = 5,
    Other = 6,
    Holiday = HolidayLeave,
}

/// <summary>What a file attached to a house is.</summary>
public enum ResidentialFileKind : byte
{
    /// <summary>
    /// No member is 0, so a file with no kind set matches none.
    /// </summary>
    MaintenanceInvoice = 1,
    HazardPhoto = 2,
    EvacuationPlanFile = 3,
    DamageDocument = 4,
    HouseLayout = 5
}
