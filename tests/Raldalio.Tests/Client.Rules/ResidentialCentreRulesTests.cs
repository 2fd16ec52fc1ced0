/*
 * Tests ResidentialCentreRules over one medication board with two rounds, Breakfast 8 to 10 and
 * Lunch 12 to 14, and three residents. RoundBar gives each round a state, a tone and a now flag.
 * DueRoundsNow lists the day's rounds with a tally of doses given. PropertyBar counts the assets
 * under repair.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.Medications;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The house medication board's rounds (job 44).</summary>
public class ResidentialCentreRulesTests
{
    private static readonly DateTime Day = new(2026, 8, 10);

    /// <summary>
    /// Each line has one slot in its round. When given is true, it also has a Given dose at 9:00
    /// that day; otherwise it has no doses.
    /// </summary>
    private static BoardLineDto Line(MedicationRound round, bool given) => new()
    {
        Slots = [new BoardSlotDto { Round = round }],
        Doses = given ? [new BoardDoseDto { Round = round, RoundOn = Day, Status = DoseStatus.Given, GivenAt = Day.AddHours(9) }] : [],
    };

    /// <summary>
    /// NowRound is Breakfast only for hours from 8 up to but not including 10, so hour 9 falls in
    /// breakfast and hour 11 falls between rounds. The third resident is away and has one Lunch
    /// line.
    /// </summary>
    private static PlaceBoardDto Board(int hour) => new()
    {
        Day = Day, Now = Day.AddHours(hour), NowRound = hour is >= 8 and < 10 ? MedicationRound.Breakfast : null, CanRecord = true,
        Rounds =
        [
            new BoardRoundDto { Label = "Breakfast", Round = MedicationRound.Breakfast, From = TimeSpan.FromHours(8), To = TimeSpan.FromHours(10) },
            new BoardRoundDto { Label = "Lunch", Round = MedicationRound.Lunch, From = TimeSpan.FromHours(12), To = TimeSpan.FromHours(14) },
        ],
        Residents =
        [
            new BoardResidentDto { Lines = [Line(MedicationRound.Breakfast, true)] },
            new BoardResidentDto { Lines = [Line(MedicationRound.Breakfast, false), Line(MedicationRound.Lunch, false)] },
            new BoardResidentDto { Away = true, Lines = [Line(MedicationRound.Lunch, false)] },
        ],
    };

    /// <summary>
    /// At 9, breakfast has two lines among the residents at home and one of them given, so it reads
    /// "1 of 2 entered", warn, now. At 11, breakfast is past with one dose not given, so it reads
    /// "Still due" and is not now. Lunch reads "1 due" at both hours, counting only the second
    /// resident's line and not the away resident's.
    /// </summary>
    [Theory]
    [InlineData(9, "1 of 2 entered", "warn", true, "1 due", "next")]
    [InlineData(11, "Still due", "warn", false, "1 due", "next")]
    public void Each_round_counts_its_own_doses_and_leaves_out_residents_away(int hour,
        string breakfast, string breakfastTone, bool now, string lunch, string lunchTone)
    {
        var bar = ResidentialCentreRules.RoundBar(Board(hour));
        Assert.Equal((breakfast, breakfastTone, now), (bar[0].State, bar[0].Tone, bar[0].Now));
        Assert.Equal((lunch, lunchTone), (bar[1].State, bar[1].Tone));
    }

    [Fact]
    public void The_round_list_of_the_day_tallies_the_doses_given_in_each_round()
    {
        // At 9 both rounds are listed. The first, breakfast, tallies 1 of the 2 doses as given.
        var events = ResidentialCentreRules.DueRoundsNow(Board(9)).ToList();
        Assert.Equal(2, events.Count);
        Assert.StartsWith("1 of 2 given", Assert.IsType<ResidentialCentreRules.TodayRound>(events[0].Entry).Sub);
    }

    // The property bar counts as repairing the assets whose rows read "Repairing": latest event Damaged.
    [Fact]
    public void The_property_bar_counts_damaged_assets_as_repairing()
    {
        // One asset's latest event is Damaged and the other's is Repaired, which gives "1
        // repairing" with a warn tone.
        var property = new HousePropertyDto { Assets = [new() { LatestEvent = AssetEventType.Damaged }, new() { LatestEvent = AssetEventType.Repaired }] };
        var assets = ResidentialCentreRules.PropertyBar(property)[0];
        Assert.Equal(("1 repairing", "warn"), (assets.Fact, assets.Tone));
    }
}
