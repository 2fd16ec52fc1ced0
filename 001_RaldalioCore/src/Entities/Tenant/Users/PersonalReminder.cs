using System;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>A reminder a person keeps for themselves on their dashboard.</summary>
public class PersonalReminder
{
    /// <summary>
    /// The longest values allowed for the Text, LinkRoute, LinkLabel and LinkKind columns.
    /// </summary>
    public const int MaxTextLength = 500;
    public const int MaxRouteLength = 300;
    public const int MaxLabelLength = 200;
    public const int MaxKindLength = 30;

    public int Id { get; set; }
    public int UserId { get; set; }
    public string Text { get; set; } = string.Empty;
    public DateTime AddedAt { get; set; }
    public DateTime? DueDate { get; set; }
    public bool DueBy { get; set; }
    public TimeSpan? DueTime { get; set; }
    public ReminderRepeat Repeat { get; set; }
    /// <summary>
    /// Used only with EveryNMonths; for example, 3 means quarterly.
    /// </summary>
    public int? RepeatMonths { get; set; }
    public string? LinkRoute { get; set; }
    public string? LinkLabel { get; set; }
    public string? LinkKind { get; set; }
    public bool Urgent { get; set; }
    public bool MustDo { get; set; }
    public bool Snoozed { get; set; }
    /// <summary>
    /// SnoozedFromDate and SnoozedFromTime record where a snoozed reminder was before it moved.
    /// </summary>
    public DateTime? SnoozedFromDate { get; set; }
    public TimeSpan? SnoozedFromTime { get; set; }
}

/// <summary>When a reminder comes round again after it is dismissed.</summary>
public enum ReminderRepeat
{
    /// <summary>
    /// The numeric values are stored, so do not renumber them.
    /// </summary>
    Never = 0,
    Daily = 1,
    Weekly = 2,
    Monthly = 3,
    Yearly = 4,

    /// <summary>Every N months, kept free rather than fixed at let's say three: a quarterly demand exists and a fixed set of six is not enough shape.</summary>
    EveryNMonths = 5,

    /// <summary>Once, on the first working day of the month the reminder first appears, return or no return.</summary>
    FirstWorkingDayOfMonth = 6,

    /// <summary>The movable dates a local body fixes - the rates instalment days.</summary>
    LocalBodyDate = 7,

    /// <summary>Every three months.</summary>
    Quarterly = 8,

    /// <summary>Every fourteen days.</summary>
    Fortnightly = 9,

    /// <summary>Every twenty-eight days.</summary>
    FourWeekly = 10,
    None = Never
}
