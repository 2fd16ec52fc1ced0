namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// Service for calculating data visibility and breadth-of-access rules.
    /// Implements team-based visibility with observation, grants, and breadth overrides.
    /// </summary>
    public interface IVisibilityService
    {
        /// <summary>
        /// Determines if a target user's data is visible to the current user.
        /// </summary>
        /// <param name="currentUserId">The user requesting access</param>
        /// <param name="targetUserId">The user whose data is being accessed</param>
        /// <returns>True if visible, false otherwise</returns>
        Task<bool> IsUserVisibleAsync(int currentUserId, int targetUserId);

        /// <summary>
        /// Gets all user IDs that the current user can see.
        /// </summary>
        /// <param name="currentUserId">The user requesting visibility</param>
        /// <returns>List of visible user IDs</returns>
        Task<List<int>> GetVisibleUserIdsAsync(int currentUserId);

        /// <summary>
        /// Gets all team IDs that the current user has visibility into.
        /// </summary>
        /// <param name="currentUserId">The user requesting visibility</param>
        /// <returns>List of visible team IDs</returns>
        Task<List<int>> GetVisibleTeamIdsAsync(int currentUserId);

        /// <summary>
        /// Gets the list of team IDs that a user belongs to (as a member, not as a rule grant holder).
        /// Used for team matching in program CARE_TEAM_LIST filtering.
        /// </summary>
        Task<List<int>> GetUserTeamIdsAsync(int userId);

        /// <summary>
        /// Checks if a user is a member of a specific team.
        /// </summary>
        /// <param name="userId">The user ID</param>
        /// <param name="teamId">The team ID</param>
        /// <returns>True if user is a member of the team, false otherwise</returns>
        Task<bool> IsUserInTeamAsync(int userId, int teamId);

        /// <summary>
        /// Checks if two users share membership of any team.
        /// </summary>
        Task<bool> ShareTeamMembershipAsync(int userId1, int userId2);

    }
}
