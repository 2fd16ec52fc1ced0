/*
 * Builds the summary tiles for the hours pane and saves a staff member's lunch choice. TotalsTiles
 * reads the current staff, line and match rows, totals hours in each category, and renders seven
 * tiles. Two of them, Not claimed and Not paid, are switches that flip a split flag. The other
 * tiles open a view and then a band when clicked, with PickView called before PickBand.
 * SaveLunchAsync turns a select value into a lunch choice, writes it through the API, and reloads
 * the availability rows only if the write succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.People
{
    public partial class HoursPane
    {
        // ── Totals tiles + their worklists ────────────────────────────────────

        private RenderFragment TotalsTiles(ApptPeopleHoursDto read) => builder =>
        {
            List<ApptPeopleHoursStaffDto> staff = StaffCardRows;
            List<ApptPeopleHoursLineDto> lines = LineCardRows;
            bool weeks = HasWeeks(read);
            // Parts is read only when weekly data exists; otherwise it stays default and the
            // totals below are summed per line or per absent staff member.
            var parts = weeks ? Parts(read) : default;
            double cancelled = lines.Sum(CancelledHours);
            // With weeks, the not-claimed total is the sum of the tuple's second item rather than
            // a per-line sum.
            double notClaimed = weeks ? parts.Item2.Sum() : lines.Sum(NotClaimedHours);
            List<ApptPeopleHoursStaffDto> absent = staff.Where(DidNotAttend).ToList();
            double notPaid = weeks ? parts.Item4.Sum() : absent.Sum(NotPaidHours);
            List<ApptPeopleHoursStaffDto> paid = staff.Where(HasPayDetails).ToList();
            List<ApptPeopleHoursStaffDto> sick = paid.Where(IsOffSick).ToList();
            int noMatch = MatchRows.Count(HasNoMatch);
            List<ApptPeopleHoursLineDto> shortLines = lines.Where(IsShort).ToList();
            List<ApptPeopleHoursStaffDto> under = staff.Where(IsUnder).ToList();
            List<ApptPeopleHoursStaffDto> over = staff.Where(IsOver).ToList();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "hrl-tiles");
            // A figure shows only if it is above zero after rounding to one decimal, so 0.04
            // rounds to 0.0 and shows "None" with no warn class. With no weeks, the switch state
            // passed is null.
            builder.AddContent(2, Switch("Not claimed",
                Math.Round(notClaimed, 1) > 0 ? Whole(notClaimed) : "None",
                cancelled > 0 ? "of " + Whole(cancelled) + " cancelled" : "Nothing cancelled",
                Math.Round(notClaimed, 1) > 0 ? "warn" : null,
                weeks ? _splitClient : (bool?)null,
                () => _splitClient = !_splitClient,
                "client hours"));
            // Sequence numbers are fixed constants in order; these markup calls only add
            // whitespace between tiles.
            builder.AddMarkupContent(3, "\r\n            ");
            builder.AddContent(4, Switch("Not paid",
                Math.Round(notPaid, 1) > 0 ? Whole(notPaid) : "None",
                absent.Count > 0 ? $"{absent.Count:N0} staff did not attend" : "Every shift went ahead",
                Math.Round(notPaid, 1) > 0 ? "bad" : null,
                weeks ? _splitStaff : (bool?)null,
                () => _splitStaff = !_splitStaff,
                "staff hours"));
            builder.AddMarkupContent(5, "\r\n            ");
            // Sick hours count only staff with pay details, so if nobody has them the tile says
            // "Not shown" rather than zero.
            builder.AddContent(6, Tile("Sick leave",
                paid.Count == 0 ? "Not shown" : sick.Count > 0 ? Whole(sick.Sum(SickHours)) : "None",
                paid.Count == 0 ? "Needs their pay details" : sick.Count > 0 ? $"{sick.Count:N0} staff" : "Nobody off sick",
                sick.Count > 0 ? "warn" : null,
                null,
                false));
            builder.AddMarkupContent(7, "\r\n            ");
            // The tile is clickable only when at least one client short has no match; clicking
            // opens the matches view on the unmatched band.
            builder.AddContent(8, Tile("No match",
                noMatch.ToString("N0"),
                noMatch > 0 ? "clients short with nobody free" : "Every client short has a match",
                noMatch > 0 ? "bad" : null,
                noMatch > 0 ? () => { PickView(MatchesKey); PickBand(UnmatchedKey); } : null,
                false));
            builder.AddMarkupContent(9, "\r\n            ");
            builder.AddContent(10, Tile("Clients short",
                shortLines.Count.ToString("N0"),
                shortLines.Count > 0 ? Whole(shortLines.Sum(ShortHours)) + " short" : "No line is short",
                shortLines.Count > 0 ? "warn" : null,
                shortLines.Count > 0
                    ? () =>
                    {
                        PickView(ClientsKey);
                        // Opens the "wellshort" band if any short line has WellShort status,
                        // otherwise the "short" band.
                        PickBand(shortLines.Any(r => r.Status == ClientHoursStatus.WellShort) ? "wellshort" : "short");
                    }
                    : null,
                true));
            builder.AddMarkupContent(11, "\r\n            ");
            builder.AddContent(12, Tile("Staff under",
                under.Count.ToString("N0"),
                under.Count > 0 ? Whole(under.Sum(UnderHours)) + " under" : "Nobody is under",
                under.Count > 0 ? "warn" : null,
                under.Count > 0 ? () => { PickView(StaffKey); PickBand("under"); } : null,
                true));
            builder.AddMarkupContent(13, "\r\n            ");
            builder.AddContent(14, Tile("Staff over",
                over.Count.ToString("N0"),
                over.Count > 0 ? Whole(over.Sum(OverHours)) + " over" : "Nobody is over",
                over.Count > 0 ? "bad" : null,
                over.Count > 0 ? () => { PickView(StaffKey); PickBand("over"); } : null,
                true));
            // Closes the hrl-tiles div opened at the start.
            builder.CloseElement();
        };

        // ── Updating a line in place (People — Hours) ─────────────────────────

        private async Task SaveLunchAsync(ApptHoursAvailabilityRowDto r, string? value)
        {
            // "1" and "2" map to a choice; any other value, including null, clears the choice.
            LunchChoice? next = value switch { "1" => LunchChoice.One, "2" => LunchChoice.Two, _ => null };
            // An unchanged choice makes no API call and leaves any earlier problem message in
            // place.
            if (next == r.Lunch) return;
            _lunchProblem = null;
            try
            {
                ApptWriteResultDto result = await Api.SetStaffLunchAsync(new ApptStaffLunchRequest
                {
                    PersonId = r.PersonId,
                    Choice = next,
                });
                // A problem returned by the write is shown, and the reload below is skipped.
                if (result.Problem != null) { _lunchProblem = result.Problem; return; }
            }
            catch (Exception ex) { _lunchProblem = ex.ToUserMessage(); return; }

            // The stored availability reads are cleared first, so LoadAvailAsync starts from an
            // empty set and reflects the saved choice.
            _availReads.Clear();
            await LoadAvailAsync();
        }
    }
}
