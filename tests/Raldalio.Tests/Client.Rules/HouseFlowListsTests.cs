using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;

namespace Raldalio.Tests.Client.Rules;

// The house workspace's forms (HouseFlows.For): the choices their fields offer, as HouseFlowRunner reads them back.
public class HouseFlowListsTests
{
    private static readonly HouseDto House = new() { Name = "Kauri", Today = new DateTime(2026, 5, 4) };

    private static HouseFlows.Field Field(HouseFlows.Spec? spec, string key) => spec!.Fields.First(f => f.Key == key);

    // The runner parses "severity" as a DamageSeverity name; "How bad" is required.
    [Fact]
    public void A_damage_report_offers_the_severities()
    {
        var spec = HouseFlows.For(HouseFlows.DamageAdd, new HouseFlows.Ctx(House, Property: new HousePropertyDto()));
        Assert.Equal(Enum.GetNames<DamageSeverity>(), Field(spec, "severity").Options!.Select(o => o.Value));
    }

    // The dose form chooses its first status and gives the five rights the runner reads one by one.
    [Fact]
    public void A_dose_can_be_recorded_given_or_refused()
    {
        var spec = HouseFlows.For(HouseFlows.MedDose, new HouseFlows.Ctx(House,
            Board: new PlaceBoardDto { Day = House.Today, Now = House.Today.AddHours(8) },
            MedResident: new BoardResidentDto { Name = "Ana" }, MedLine: new BoardLineDto { Name = "Panadol", Checked = true }));
        Assert.Equal("Administered", Field(spec, "status").Value);
        Assert.Contains(Field(spec, "status").Options!, o => o.Value == "Refused");
        Assert.Equal(["patient", "medication", "dose", "route", "time"], Field(spec, "rights").Options!.Select(o => o.Value));
    }

    // A resident is placed only in a room that is free: vacant or being cleaned, never occupied.
    [Fact]
    public void Placing_a_resident_offers_the_free_rooms_and_not_the_occupied_ones()
    {
        var house = new HouseDto { Name = "Kauri", Today = House.Today, Rooms =
        [
            new() { Id = 1, Label = "Room 1", State = RoomState.Occupied },
            new() { Id = 2, Label = "Room 2", State = RoomState.Vacant },
        ] };
        var spec = HouseFlows.For(HouseFlows.Place, new HouseFlows.Ctx(house));
        Assert.Equal(["", "2"], Field(spec, "room").Options!.Select(o => o.Value));
    }

    // A maintenance task's frequency is sent as a MaintenanceFrequency name.
    [Fact]
    public void A_maintenance_task_offers_the_maintenance_frequencies()
    {
        var spec = HouseFlows.For(HouseFlows.TaskAdd, new HouseFlows.Ctx(House, Property: new HousePropertyDto()));
        var frequency = Field(spec, "frequency");
        Assert.All(frequency.Options!, o => Assert.True(Enum.TryParse<MaintenanceFrequency>(o.Value, out _)));
        Assert.Contains(frequency.Options!, o => o.Value == frequency.Value);
    }
}
