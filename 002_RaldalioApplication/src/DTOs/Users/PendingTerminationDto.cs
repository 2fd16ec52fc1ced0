namespace Raldalio.Application.DTOs.Users
{
    /// <summary>
    /// A requested termination waiting on Double Sign-Off — one person whose termination has been requested but not yet effected.
    /// Assembled from the request row rather than the user's own existence, because an employee who has merely had a termination
    /// <i>requested</i> is still active — <see cref="UserListDto"/> reports the same status, so a Pending list drawn from
    /// <see cref="UserListDto"/> would always be empty.
    /// </summary>
    public class PendingTerminationDto
    {
        public int UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string UserType { get; set; } = string.Empty;
        public string? RoleName { get; set; }
        public DateTime EffectiveDate { get; set; }
        /// <summary>
        /// Access can end before or after EffectiveDate, so the two are kept apart; null where no
        /// end is set.
        /// </summary>
        public DateTime? AccessEndsAt { get; set; }
        public string? Reason { get; set; }
        /// <summary>
        /// Null on requests with no recorded time or requester, so the list must show both as
        /// possibly blank.
        /// </summary>
        public DateTime? RequestedAt { get; set; }
        public string? RequestedBy { get; set; }
    }
}
