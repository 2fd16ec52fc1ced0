using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Application.Validators;

/// <summary>
/// Validates user team assignment operations and business rules.
/// </summary>
public class UserTeamValidator
{
    /// <summary>
    /// Validates that a user has a primary team assigned.
    /// Primary team determines the user's manager (team leader).
    /// Every employed user should have a primary team.
    /// </summary>
    public static ValidationResult ValidateUserHasPrimaryTeam(User user)
    {
        // Only required for people currently employed.
        if (!user.IsEmployed)
        {
            return ValidationResult.Success();
        }

        // Reached only for employed users; ended employment passed above.
        if (!user.PrimaryTeamId.HasValue)
        {
            return ValidationResult.Failure(
                $"Active user '{user.FirstName} {user.LastName}' must have a primary team assigned. " +
                "The primary team determines who their manager is.");
        }

        return ValidationResult.Success();
    }

    /// <summary>
    /// Validates that removing a user from a team won't leave an employee with no team
    /// at all. Users whose employment has ended may be removed from their last team.
    /// </summary>
    public static ValidationResult ValidateCanRemoveFromTeam(User user, int remainingActiveTeamCount, string? teamName = null)
    {
        // Someone whose employment has ended may lose their last team.
        if (!user.IsEmployed)
        {
            return ValidationResult.Success();
        }

        // Zero remaining teams means this is the employee's last team, so the removal is refused.
        if (remainingActiveTeamCount > 0)
        {
            return ValidationResult.Success();
        }

        var teamText = teamName != null ? $"'{teamName}'" : "this team";
        return ValidationResult.Failure(
            $"Cannot remove '{user.FirstName} {user.LastName}' from {teamText} — it is their only team. " +
            "A user with no team cannot see anyone and cannot be seen by anyone. " +
            "Add them to their new team first, or end their employment if they are leaving.");
    }

    /// <summary>
    /// Validates that when a user is assigned to a primary team, they must be a member of that team.
    /// Ensures data consistency.
    /// </summary>
    public static ValidationResult ValidateUserIsMemberOfPrimaryTeam(User user, bool isMemberOfPrimaryTeam, int? primaryTeamId = null)
    {
        // An explicit team id overrides the stored one, so a team about to be set can be checked
        // before it is saved on the user.
        var effectivePrimaryTeamId = primaryTeamId ?? user.PrimaryTeamId;

        if (!effectivePrimaryTeamId.HasValue)
        {
            return ValidationResult.Success(); // No primary team assigned, no validation needed
        }

        if (!isMemberOfPrimaryTeam)
        {
            return ValidationResult.Failure(
                $"User '{user.FirstName} {user.LastName}' must be a member of their primary team. " +
                "Please add them to the team before setting it as their primary team.");
        }

        return ValidationResult.Success();
    }

    /// <summary>
    /// Validates a warning when user has too many team assignments.
    /// </summary>
    public static ValidationResult ValidateMultiTeamWarning(User user, int teamCount)
    {
        // The limit is checked before the warning, so 5 or more fails and 3 or 4 only warns.
        if (teamCount >= 5)
        {
            return ValidationResult.Failure(
                $"User '{user.FirstName} {user.LastName}' has reached the maximum of 5 teams. " +
                "Cannot add to more teams. Please review their team memberships.");
        }

        if (teamCount >= 3)
        {
            return ValidationResult.Warning(
                $"WARNING: User '{user.FirstName} {user.LastName}' is now in {teamCount} teams. " +
                "Users in multiple teams may have complex access patterns. Consider reviewing.");
        }

        return ValidationResult.Success();
    }

    /// <summary>
    /// Validates that a user can be deleted (check if they are a team leader).
    /// </summary>
    public static ValidationResult ValidateCanDeleteUser(User user, int teamsLedCount, IEnumerable<string>? teamNames = null)
    {
        if (teamsLedCount == 0)
        {
            return ValidationResult.Success();
        }

        // Without names, the message falls back to the count, e.g. "2 team(s)".
        var teamNamesText = teamNames != null ? string.Join(", ", teamNames) : $"{teamsLedCount} team(s)";

        return ValidationResult.Failure(
            $"Cannot delete user '{user.FirstName} {user.LastName}' because they lead {teamNamesText}. " +
            "Please reassign team leadership before deleting this user.");
    }
}
