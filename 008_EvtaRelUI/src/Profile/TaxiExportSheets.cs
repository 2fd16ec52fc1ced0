/*
 * Builds the sheet export request for a client's taxi bookings over a date span. DefaultSpan
 * supplies the calendar month around a given day. Bookings filters by pick-up date, counts the
 * figures, lays out columns and rows, and gathers account facts through Facts. The support-person
 * column is added under one flag in both the header and each row, so their cell counts match.
 * Dates and numbers are formatted with the NZ culture held in Nz.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Taxi lists.
/// </summary>
public static class TaxiExportSheets
{
    public const string Title = "Taxi bookings";

    /// <summary>
    /// For example, client 42 gives "taxis:42".
    /// </summary>
    public static string Source(int clientId) => $"taxis:{clientId}";

    /// <summary>The calendar month the date is in, first day to last.</summary>
    public static (DateTime From, DateTime To) DefaultSpan(DateTime today)
    {
        // For any day in a 30-day month, this gives the 1st to the 30th; in a leap-year February
        // it ends on the 29th.
        var from = new DateTime(today.Year, today.Month, 1);
        return (from, from.AddMonths(1).AddDays(-1));
    }

    /// <summary>
    /// Both ends on the same day print as one date, not as a range.
    /// </summary>
    public static string Span(DateTime from, DateTime to) =>
        from.Date == to.Date ? Day(from) : $"{Day(from)} to {Day(to)}";

    private static string Day(DateTime day) => day.ToString("d MMM yyyy", Nz);

    public static RecordExportRequest Bookings(
        ClientTaxisDto taxis, DateTime from, DateTime to)
    {
        // Both bounds are inclusive and compare dates only, so every booking on the last day
        // counts whatever its time. Cancelled bookings are kept here.
        var all = taxis.Bookings
            .Where(b => b.PickupAt.Date >= from.Date && b.PickupAt.Date <= to.Date)
            .OrderBy(b => b.PickupAt)
            .ToList();
        // Cancelled bookings are left out of the figures only; the table rows and the account
        // facts still list them.
        var shown = all
            .Where(b => b.State is not TaxiBookingState.Cancelled)
            .ToList();
        var visits = TaxiRules.ShowsVisits(taxis.Visits);

        // For example, seven bookings in the span with two cancelled give 5 booked and 2
        // cancelled.
        var figures = new List<ExportFigure>
        {
            new("Taxis booked", shown.Count.ToString(Nz)),
            new("Return trips", shown.Count(b => b.IsReturn).ToString(Nz)),
            new("Cancelled", (all.Count - shown.Count).ToString(Nz)),
        };

        var columns = new List<ExportColumn>
        {
            new("Pick-up", false, true),
            new("From"),
            new("To"),
            new("Company"),
            new("Status"),
        };
        if (visits) columns.Add(new ExportColumn("Support person at pick-up"));

        var rows = all.Select(b =>
        {
            // Cells follow the column order: pick-up, from, to, company and status.
            var cells = new List<ExportCell>
            {
                new(b.PickupAt.ToString("ddd d MMM yyyy", Nz),
                    TaxiRules.Time(b.PickupAt) + " · " + TaxiRules.ReturnLine(b)),
                b.PickupFrom,
                new(b.GoingTo, TaxiRules.TripSub(b)),
                new(b.CompanyName, TaxiRules.BookingLine(b)),
                b.State == TaxiBookingState.Cancelled
                    ? new ExportCell("Cancelled", b.CancelReason is { Length: > 0 } note ? note : null)
                    : b.CancelledPart is { } part
                        ? new ExportCell(TaxiRules.PartLabel(part) + " cancelled",
                            b.PartCancelReason is { Length: > 0 } why ? why : null)
                        : new ExportCell("Booked", b.Repeat == null ? null : "Repeats"),
            };
            // This cell is added under the same flag as its column.
            if (visits) cells.Add(new(
                TaxiRules.VisitWho(b, taxis.Visits),
                TaxiRules.VisitSub(b)));
            return new ExportRow(cells);
        }).ToList();

        return new RecordExportRequest(RecordExportKind.Sheet)
        {
            SheetTitle = Title,
            Line = Span(from, to),
            Source = Source(taxis.ClientId),
            Figures = figures,
            Facts = Facts(taxis, all),
            Table = new ExportTable(columns, rows)
            {
                Noun = ("booking", "bookings"),
                Count = rows.Count,
                EmptyLine = "No taxi bookings between these dates.",
            },
            Footnote = "Each taxi is booked with the company by phone or online. "
                     + "This is the record kept for whoever supports the client.",
        };
    }

    /// <summary>
    /// The accounts on the bookings listed, one set of facts for each account used, and the
    /// Total Mobility card when the client holds one.
    /// </summary>
    private static List<ExportFacts> Facts(
        ClientTaxisDto taxis, IReadOnlyList<TaxiBookingDto> shown)
    {
        var facts = new List<ExportFacts>();

        // One group per account used, cancelled bookings included. The first booking supplies
        // company details whenever the account is missing from the client's accounts.
        foreach (var used in shown.GroupBy(b => b.AccountId))
        {
            var b = used.First();
            var account = taxis.Accounts.FirstOrDefault(a => a.Id == used.Key);
            var (numberLabel, number) = TaxiRules.ReferenceFact(account?.Reference ?? b.AccountReference);
            // For a bookings-only client, the account number and reference lines are left out; the
            // voucher card and phone can still follow.
            var lines = taxis.BookingsOnly
                ? new List<(string, string)>()
                : new List<(string, string)>
                {
                    ("Our account number", (account?.CompanyAccountNumber ?? b.CompanyAccountNumber) is { Length: > 0 } ours ? ours : "None"),
                    (numberLabel, number ?? "None"),
                };
            // The voucher card line appears only when the account itself was found.
            if (account != null)
                lines.Add(("Voucher card", TaxiRules.CardInUse(account)?.CardNumber ?? "None"));
            if ((account?.CompanyPhone ?? b.CompanyPhone) is { Length: > 0 } phone)
                lines.Add(("Phone", phone));
            facts.Add(new ExportFacts(account?.CompanyName ?? b.CompanyName, lines));
        }

        // The Total Mobility card fact always comes after all account facts.
        if (taxis.HasTotalMobilityCard)
            facts.Add(new ExportFacts("Total Mobility card",
                new List<(string, string)> { ("Holds one", "Yes") }));

        return facts;
    }

    private static readonly CultureInfo Nz = NzCulture.Nz;
}
