/*
 * Checks the two team rules for a staff record. An employed person may not drop their last team or
 * go without a primary team, while a person with an inactivation date passes both checks.
 */
using Raldalio.Application.Validators;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Tests.Application;

public class UserTeamValidatorTests
{
    /// <summary>
    /// Employment here is read from InactivatedAt alone: null means still employed, and any date
    /// means no longer employed.
    /// </summary>
    private static Staff Person(bool employed) =>
        new() { FirstName = "Aroha", LastName = "Ngata", InactivatedAt = employed ? null : new DateTime(2026, 1, 5) };

    [Theory]
    [InlineData(true, 0, false)]
    [InlineData(true, 1, true)]
    [InlineData(false, 0, true)]
    public void Only_an_employee_is_kept_from_losing_their_last_team(bool employed, int remaining, bool allowed)
    {
        Assert.Equal(allowed, UserTeamValidator.ValidateCanRemoveFromTeam(Person(employed), remaining, "North").IsValid);
    }

    [Theory]
    [InlineData(true, null, false)]
    [InlineData(true, 3, true)]
    [InlineData(false, null, true)]
    public void An_employee_needs_a_primary_team(bool employed, int? primary, bool allowed)
    {
        var user = Person(employed);
        user.PrimaryTeamId = primary;

        Assert.Equal(allowed, UserTeamValidator.ValidateUserHasPrimaryTeam(user).IsValid);
    }
}
