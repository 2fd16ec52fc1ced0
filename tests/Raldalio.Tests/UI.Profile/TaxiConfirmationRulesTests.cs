/*
 * Exercises the rules that read a taxi confirmation: whether the booked name refers to the client,
 * which kept place an address matches, the first day to book from, and which account the
 * confirmation names.
 */
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Import;

namespace Raldalio.Tests.UI.Profile;

public class TaxiConfirmationRulesTests
{
    /// <summary>
    /// Builds a confirmation for a fixed client name, setting only the start, days, account number
    /// and reference; days default to an empty array.
    /// </summary>
    private static TaxiConfirmation Read(DateTime? start = null, DayOfWeek[]? days = null, string? account = null, string? reference = null) =>
        new("Ann Smith", start, null, days ?? [], null, null, null, null, account, reference, null, null, false);

    /// <summary>
    /// The name check ignores case and accepts the preferred name written surname first; an empty
    /// name counts as the client, and only a different person gives false.
    /// </summary>
    [Theory]
    [InlineData("ANN SMITH", true)]
    [InlineData("Smith, Annie", true)]   // preferred name, last name first
    [InlineData("Bob Smith", false)]
    [InlineData("", true)]              // a confirmation naming nobody is not questioned
    public void The_booking_name_is_asked_about_only_when_it_is_someone_else(string said, bool names) =>
        Assert.Equal(names, TaxiConfirmationRules.NamesClient(said, "Ann Smith", "Annie"));

    [Fact]
    public void An_address_starting_with_a_kept_street_picks_that_place()
    {
        // A place matches only when the address begins with its kept street, so the same road with
        // another house number finds nothing.
        List<(string Name, TaxiPlaceDto Parts)> places = [("Home", new TaxiPlaceDto { Street = "12 Kauri Road" })];
        Assert.Equal("Home", TaxiConfirmationRules.MatchPlace("12 Kauri Road, Ponsonby", places));
        Assert.Null(TaxiConfirmationRules.MatchPlace("14 Kauri Road", places));
    }

    [Fact]
    public void A_start_that_has_passed_books_from_the_next_listed_day()
    {
        // The start has already passed and Friday is the only listed day, so from this Wednesday
        // the first day is the Friday two days later, and StartLine is expected to return a line
        // about the moved start.
        var today = new DateTime(2026, 3, 4); // a Wednesday
        var read = Read(start: new DateTime(2026, 2, 1), days: [DayOfWeek.Friday]);
        var first = TaxiConfirmationRules.FirstDay(read, today);
        Assert.Equal(new DateTime(2026, 3, 6), first);
        Assert.NotNull(TaxiConfirmationRules.StartLine(read, first, today));
    }

    [Theory]
    [InlineData("A-100", null, 1)]
    [InlineData("A-200", "CC9", 2)]
    [InlineData("A-100", "CC9", null)]
    [InlineData("Z-1", null, null)]
    public void The_account_named_by_number_and_reference_is_picked(string account, string? reference, int? picked)
    {
        List<TaxiAccountDto> accounts =
        [
            new() { Id = 1, CompanyAccountNumber = "A-100", Reference = "CC1" },
            new() { Id = 2, CompanyAccountNumber = "A-200", Reference = "CC9" },
        ];
        var (matched, line) = TaxiConfirmationRules.MatchAccount(Read(account: account, reference: reference), accounts);
        Assert.Equal(picked, matched?.Id);
        Assert.Equal(picked is null, line is not null);
    }
}
