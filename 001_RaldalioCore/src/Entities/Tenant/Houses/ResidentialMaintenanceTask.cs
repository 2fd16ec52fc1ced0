using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>Routine checks and tasks, and what is done about them.</summary>
public class ResidentialMaintenanceTask : HouseRecord
{
    /// <summary>
    /// The house this task belongs to. The booking, cost and contractor fields below describe the
    /// current cycle of the task, not a past one.
    /// </summary>
    public int HouseId { get; set; }
    public int CategoryId { get; set; }
    public string TaskName { get; set; } = "";
    /// <summary>
    /// OneOff by default. A repeating frequency means a completion moves NextDueDate on rather than
    /// closing the task.
    /// </summary>
    public MaintenanceFrequency Frequency { get; set; } = MaintenanceFrequency.OneOff;

    /// <summary>When the next one is due.</summary>
    public DateTime? NextDueDate { get; set; }

    /// <summary>
    /// A plain decimal, so an unknown estimate is stored as zero. Completion Cost, by contrast,
    /// keeps null apart from zero.
    /// </summary>
    public decimal EstimatedCost { get; set; }
    public string? Contractor { get; set; }
    public string? ContractorPhone { get; set; }
    public MaintenanceStatus Status { get; set; } = MaintenanceStatus.Upcoming;
    public string? Notes { get; set; }

    /// <summary>The booking with the provider: the day and the time window.</summary>
    public DateTime? BookedDate { get; set; }
    /// <summary>
    /// Times of day, kept apart from BookedDate. Either end may be null while the date is set.
    /// </summary>
    public TimeSpan? BookedStartTime { get; set; }
    public TimeSpan? BookedEndTime { get; set; }
}

/// <summary>One time a task was done.</summary>
public class ResidentialMaintenanceCompletion : HouseRecord
{
    public int TaskId { get; set; }
    /// <summary>
    /// Completed by default. Any other kind still records a dated event against the task.
    /// </summary>
    public CompletionKind Kind { get; set; } = CompletionKind.Completed;
    public DateTime CompletedOn { get; set; }

    /// <summary>Null is "not recorded", never zero.</summary>
    public decimal? Cost { get; set; }
    public string? Contractor { get; set; }
    public string? ContractorPhone { get; set; }
    public string? Note { get; set; }

    /// <summary>The due date at the moment this completion was recorded.</summary>
    public DateTime? DueDate { get; set; }
    /// <summary>
    /// Holds the due date that this completion set, next to DueDate, which holds the one it
    /// replaced. Together they let the step be traced or undone.
    /// </summary>
    public DateTime? NextDueDateSet { get; set; }
    /// <summary>
    /// The task's status just before this completion was recorded. Null means it was not captured.
    /// </summary>
    public MaintenanceStatus? StatusBefore { get; set; }
}
