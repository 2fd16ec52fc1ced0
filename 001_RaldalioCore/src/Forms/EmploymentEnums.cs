namespace Raldalio.Core.Forms;

/// <summary>The fields a job offer carries.</summary>
public enum EmploymentField : byte
{
    /// <summary>
    /// Backed by a byte, so values stay within 1-255. No member is 0, so 0 names no field.
    /// </summary>
    FullName = 1,
    FirstName = 2,
    Position = 3,
    Team = 4,
    StartDate = 5,
    PayRate = 6,
    HoursAWeek = 7,
    Kind = 8,
    ReportsTo = 9,
    PlaceOfWork = 10,
    AcceptBy = 11
}

/// <summary>The kind of employment offered.</summary>
public enum EmploymentKind : byte
{
    /// <summary>
    /// No member is 0, so default(EmploymentKind) is no kind of employment.
    /// </summary>
    PermanentFullTime = 1,
    PermanentPartTime = 2,
    FixedTerm = 3,
    Casual = 4
}
