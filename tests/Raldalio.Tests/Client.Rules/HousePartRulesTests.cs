using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Residential;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The resident's-time card: the staff on duty at the resident's home.</summary>
public class HousePartRulesTests
{
    // At a centre, a shift on the site's own place is the centre, not the resident's home.
    [Fact]
    public void At_a_centre_a_site_wide_shift_puts_nobody_on_duty()
    {
        var day = new DateTime(2026, 5, 4);
        var roster = new ApptHouseRosterDto
        {
            IsSite = true,
            Places = [new() { PlaceId = 10, HouseId = 1 }, new() { PlaceId = 20 }],
            Residents = [new() { ClientId = 5, PlaceId = 10 }],
            Shifts = [new() { Key = "a", WorkerId = 1, CanManage = true, State = ShiftState.Planned, KindId = 3, PlaceId = 20, Start = day.AddHours(8), End = day.AddHours(16) }],
        };
        var time = new ApptResidentTimeDto { ClientId = 5, Start = day.AddHours(10), End = day.AddHours(12) };
        Assert.Empty(HousePartRules.OnDuty(roster, time, new Dictionary<int, ApptKindDto> { [3] = new() { AtHouse = true } }));
    }
}
