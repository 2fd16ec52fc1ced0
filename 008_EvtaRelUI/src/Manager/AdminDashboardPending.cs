namespace EvtaRel.UI.Manager
{
    public sealed record AdminDashboardPending(
        bool Money = false,
        bool Expiring = false,
        bool ToDoList = false,
        bool MoneyFailed = false,
        bool ExpiringFailed = false,
        bool ToDoListFailed = false)
    {
        /// <summary>
        /// Shared all-false value; record equality compares the flags, so any new() instance equals
        /// it.
        /// </summary>
        public static readonly AdminDashboardPending None = new();
    }
}
