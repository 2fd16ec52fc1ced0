/*
 * Checks which People tabs show for a given set of permission keys. Appointments and medications
 * are switched on in every case.
 */
using EvtaRel.UI.People;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Tests.UI.People;

public class PeopleTabsTests
{
    private static UserPermissionsDto Holding(params string[] keys) =>
        new() { Permissions = [.. keys], AppointmentsOn = true, MedicationsOn = true };

    /// <summary>
    /// Hours needs both PEOPLE_VIEW_HOURS and APPOINTMENTS_ROSTER_VIEW. With allAccess it shows
    /// even with no keys at all.
    /// </summary>
    [Theory]
    [InlineData(false, true, "PEOPLE_VIEW_HOURS", "APPOINTMENTS_ROSTER_VIEW")]
    [InlineData(false, false, "PEOPLE_VIEW_HOURS")]
    [InlineData(true, true)]
    public void Hours_needs_both_rights(bool allAccess, bool shows, params string[] keys)
    {
        Assert.Equal(shows, PeopleTabs.ShowsHours(allAccess, Holding(keys)));
    }

    /// <summary>
    /// With allAccess false, Feed shows for either of the two notes rights and not for the HR key.
    /// </summary>
    [Theory]
    [InlineData(true, "CLIENTS_VIEW_OWN")]
    [InlineData(true, "STAFF_NOTES_VIEW")]
    [InlineData(false, "USERS_VIEW_HR_INFO")]
    public void Feed_needs_either_notes_right(bool shows, string key)
    {
        Assert.Equal(shows, PeopleTabs.ShowsFeed(false, Holding(key)));
    }
}
