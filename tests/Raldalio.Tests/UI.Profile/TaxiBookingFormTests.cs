/*
 * Fills in the taxi booking form for a weekly repeating booking and checks it is sent as a single
 * AddTaxiBookingAsync call on the account picked, with its days, interval and end date. Fields are
 * found by their label across the left and right sides of every form row.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The taxi booking form: a repeating booking goes through the standing-booking call on the account picked.</summary>
public class TaxiBookingFormTests
{
    /// <summary>
    /// Looks through both fields of every FieldRow and returns the first one of type T with the
    /// label; First throws when none matches, which fails the test.
    /// </summary>
    private static T Field<T>(ProfileEditor editor, string label) where T : EditField =>
        editor.Items.OfType<FieldRow>().SelectMany(r => new[] { r.Left, r.Right }).OfType<T>().First(f => f.Label == label);

    [Fact]
    public async Task A_standing_booking_is_recorded_on_the_picked_account_with_its_days()
    {
        var calls = new List<(string Name, object?[]? Args)>();
        var editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            calls.Add((name, args));
            return name == "AddTaxiBookingAsync" ? Task.FromResult(90) : null;
        })) { CanChangeTaxiBookings = true };
        // Only one account is set, so the booking must be recorded on it; no taxi companies are
        // passed.
        var account = new TaxiAccountDto { Id = 6, ClientId = 41, CompanyName = "Blue Cabs", Cards = [new() { CardNumber = "A100" }] };
        editor.SetTaxis(new ClientTaxisDto { ClientId = 41, Accounts = [account] }, []);
        editor.SetPlaces([
            new MeetingPlaceDto { Id = 1, Name = "Home", AddressLine1 = "1 Main Rd", IsActive = true },
            new MeetingPlaceDto { Id = 2, Name = "Day centre", AddressLine1 = "9 Hill St", IsActive = true }]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "addtaxibooking"));

        // Starts from tomorrow and steps forward to a Monday, so the date is always in the future:
        // from a Sunday this gives the next day, from a Monday the Monday a week later.
        var monday = NzClock.Now.Date.AddDays(1);
        while (monday.DayOfWeek != DayOfWeek.Monday) monday = monday.AddDays(1);
        Field<DateField>(editor, "Date").Value = monday;
        Field<TextField>(editor, "Pick-up time").Text = "9:15am";
        // Index 1 takes the second option of each select; for Repeats, the EveryWeeks of 1
        // asserted below shows that option is a weekly repeat.
        Field<SelectField>(editor, "Going to").SelectedIndex = 1;
        Field<SelectField>(editor, "Repeats").SelectedIndex = 1;
        Field<ChipsField>(editor, "Days").Toggle(nameof(DayOfWeek.Monday), true);
        // The repeat ends two weeks after the first Monday.
        Field<DateField>(editor, "Until").Value = monday.AddDays(14);
        await editor.SaveAsync();

        Assert.Null(editor.Failure);
        Assert.Equal(["AddTaxiBookingAsync"], calls.Select(c => c.Name));
        // The request is the call's second argument; its account id, the weekdays built by
        // TaxiRules.WeekDays, the interval and the end date are compared as one tuple.
        var sent = (SaveTaxiBookingRequest)calls[0].Args![1]!;
        Assert.Equal((6, TaxiRules.WeekDays([DayOfWeek.Monday]), 1, monday.AddDays(14)),
            (sent.AccountId, sent.Repeat!.WeekDays, sent.Repeat.EveryWeeks, sent.Repeat.Until));
    }
}
