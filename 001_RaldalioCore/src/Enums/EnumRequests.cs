namespace Raldalio.Core.Enums
{
    /// <summary>How a rejected claim is to be followed up.</summary>
    public enum RejectionRoute
    {
        /// <summary>
        /// No member is 0, so a default value here names no route.
        /// </summary>
        AwaitNasc = 1,
        CorrectDates = 2,
        NotRecoverable = 3
    }

    public enum RequestAction
    {
        /// <summary>
        /// No member is 0, so default(RequestAction) is neither Add nor Remove.
        /// </summary>
        Add = 1,
        Remove = 2
    }

    public enum RequestStatus
    {
        Pending = 1,
        Approved = 2,
        Denied = 3,
        Cancelled = 4
    }
}
