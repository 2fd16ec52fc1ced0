namespace Raldalio.Core.Houses
{
    // House maintenance: tasks, completions and trades.

    /// <summary>Where a maintenance item stands.</summary>
    public enum MaintenanceStatus : byte
    {
        /// <summary>
        /// MaintenanceState uses different numbers for the same words (InProgress is 2 here and 4
        /// there), so never cast between the two types.
        /// </summary>
        Upcoming = 1,
        InProgress = 2,
        Completed = 3,
        Cancelled = 4,
        NotStarted = Upcoming,
        Open = Upcoming,
    }

    /// <summary>
    /// Where a maintenance item sits against its due date.
    /// </summary>
    public enum MaintenanceState : byte
    {
        /// <summary>
        /// Derived against the due date. DueSoon and Overdue have no match in MaintenanceStatus.
        /// </summary>
        Upcoming = 1,
        DueSoon = 2,
        Overdue = 3,
        InProgress = 4,
        Completed = 5,
        Cancelled = 6,
        Done = Completed,
    }

    /// <summary>Whether a completion is real or set by hand.</summary>
    public enum CompletionKind : byte
    {
        /// <summary>
        /// No member is 0; SetByHand marks a completion entered without the work being recorded.
        /// </summary>
        Completed = 1,
        SetByHand = 2,
        Adjusted = SetByHand,
    }

    /// <summary>How often an item repeats.</summary>
    public enum MaintenanceFrequency : byte
    {
        /// <summary>
        /// Weekly was added at 6, after Annually, so numeric order is not the order of frequency.
        /// </summary>
        OneOff = 1,
        Monthly = 2,
        Quarterly = 3,
        SixMonthly = 4,
        Annually = 5,
        Weekly = 6
    }
}
