/*
 * Builds the column lists for each grid in the hours pane: client lines, staff hours, travel gaps,
 * availability, travel per person, and matching staff to unfilled client hours. Each GridColumn
 * pairs a key and label with delegates. Value gives the cell text, SortValue the sort key, Render
 * the cell markup, and Sum, SumValue and SumFormat a footer total. Filter, Groupable and
 * FilterSection decide where the column appears among the grid's filters and groupings. Callback
 * parameters and _guaranteedShown are read only while BuildColumns runs, so the lists keep
 * whatever extra columns existed then until BuildColumns runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.People
{
    public partial class HoursPane : ComponentBase, IDisposable
    {
        /// <summary>Lays the columns out, once for each shape of the rows.</summary>
        private void BuildColumns()
        {
            // Columns for one client's service line. A missing PlannedHours shows "None", sorts as
            // -1 and adds 0 to the total. Rows planned at 10, none and 5 therefore sort ascending
            // as none, 5, 10 and total 15 before SumWords formats it. The "None" tooltip depends
            // on status: NoAllocation means an authorisation exists without weekly hours; any
            // other status means none is in force. Worked and Difference start hidden. Difference
            // sorts a missing value as 0, alongside rows exactly on plan. Its footer turns the
            // decimal total back into a double for PeopleHoursWords.Difference and shows an empty
            // string when that returns null.
            _lineColumns = new List<GridColumn<ApptPeopleHoursLineDto>>
            {
                new() { Key = "name", Label = "Client", Width = "minmax(160px,1.1fr)", Value = r => r.Name, Sub = r => r.TeamName, Noun = "client",
                    Render = r => Person(r.Name, r.TeamName, "Client") },
                new() { Key = "service", FilterSection = "What", Label = "Service", Width = "minmax(120px,0.9fr)",
                    Value = r => r.Service, Sub = r => r.Funder, Tone = "muted", Filter = true, Groupable = true, Noun = "service type", AllLabel = "Any service" },
                new() { Key = "planned", Label = "Planned", Width = "88px", Align = "end",
                    Value = r => r.PlannedHours is { } p ? PanelHours.H(p) : "None", SortValue = r => r.PlannedHours ?? -1,
                    Render = r => r.PlannedHours is { } p ? Hours(p) : Muted("None", r.Status == ClientHoursStatus.NoAllocation
                        ? "The service authorisation in force gives no weekly hours" : "No service authorisation in force in the claim period"),
                    Sum = true, SumValue = r => (decimal)(r.PlannedHours ?? 0), SumFormat = SumWords },
                new() { Key = "rostered", Label = "Rostered", Width = "88px", Align = "end",
                    Value = r => PanelHours.H(r.RosteredHours), SortValue = r => r.RosteredHours,
                    Render = r => Hours(r.RosteredHours),
                    Sum = true, SumValue = r => (decimal)r.RosteredHours, SumFormat = SumWords },
                new() { Key = "worked", Label = "Worked", Width = "80px", Align = "end", HiddenAtFirst = true,
                    Value = r => PanelHours.H(r.WorkedHours), SortValue = r => r.WorkedHours,
                    Render = r => Hours(r.WorkedHours),
                    Sum = true, SumValue = r => (decimal)r.WorkedHours, SumFormat = SumWords },
                new() { Key = "diff", Label = "Difference", Width = "104px", Align = "end", HiddenAtFirst = true,
                    Value = r => PeopleHoursWords.Difference(r.DifferenceHours) ?? "None",
                    SortValue = r => r.DifferenceHours ?? 0, SortLabels = ("most short first", "most over first"),
                    Render = r => PeopleHoursWords.Difference(r.DifferenceHours) is { } d ? Text(d) : Muted("None"),
                    Sum = true, SumValue = r => (decimal)(r.DifferenceHours ?? 0),
                    SumFormat = total => PeopleHoursWords.Difference((double)total) ?? "" },
                new() { Key = "status", FilterSection = "Status", Label = "Against planned", Width = "minmax(210px,1.3fr)",
                    Value = r => PanelHours.LineChip(r.Status).Word,
                    Sub = r => PeopleHoursWords.Percent(r.RosteredHours, r.PlannedHours),
                    SortValue = r => PeopleHoursWords.Away(r.RosteredHours, r.PlannedHours),
                    SortLabels = ("furthest from 100% first", "closest to 100% first"),
                    Groupable = true, Noun = "status", AllLabel = "Any status",
                    Render = r => Against(PanelHours.LineChip(r.Status), r.WorkedHours, r.RosteredHours, r.PlannedHours),
                    TotalOf = PeopleHoursWords.LinesPercent },
                new() { Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(100px,0.7fr)",
                    Value = r => string.IsNullOrWhiteSpace(r.LeaderName) ? "Unassigned" : r.LeaderName, Tone = "muted",
                    Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone" },
            };

            // Staff columns mirror the client-line columns, using expected hours where the line
            // grid uses planned hours. Employment separates a missing value the row may show ("Not
            // recorded") from one withheld from this view ("Not shown"), using EmploymentShown.
            // The Difference column passes employed: true to PeopleHoursWords.Difference, so it
            // can word the gap differently from client lines; its sort labels say "under" rather
            // than "short". Free to offer treats a missing FreeHours like missing expected hours:
            // "Not known", sort value -1, total contribution 0. Hours gets f > 0 as a second
            // argument, so a row with 0 free hours is drawn differently from one with some.
            _staffColumns = new List<GridColumn<ApptPeopleHoursStaffDto>>
            {
                new() { Key = "name", Label = "Person", Width = "minmax(160px,1.1fr)", Value = r => r.Name, Sub = r => r.Position, Noun = ByPersonKey,
                    Render = r => Person(r.Name, r.Position, "Staff") },
                new() { Key = "employment", FilterSection = "Who", Label = "Employment", Width = "minmax(110px,0.8fr)",
                    Value = r => r.Employment ?? (r.EmploymentShown ? "Not recorded" : "Not shown"), Tone = "muted",
                    Filter = true, Groupable = true, Noun = "employment type", AllLabel = "Any" },
                new()
                {
                    Key = "planned", Label = "Expected", Width = "88px", Align = "end",
                    Value = r => r.ExpectedHours is { } p ? PanelHours.H(p) : "None", SortValue = r => r.ExpectedHours ?? -1,
                    Render = Expected,
                    Sum = true, SumValue = r => (decimal)(r.ExpectedHours ?? 0), SumFormat = SumWords,
                },
                new() { Key = "rostered", Label = "Rostered", Width = "88px", Align = "end",
                    Value = r => PanelHours.H(r.RosteredHours), SortValue = r => r.RosteredHours,
                    Render = r => Hours(r.RosteredHours),
                    Sum = true, SumValue = r => (decimal)r.RosteredHours, SumFormat = SumWords },
                new() { Key = "worked", Label = "Worked", Width = "80px", Align = "end", HiddenAtFirst = true,
                    Value = r => PanelHours.H(r.WorkedHours), SortValue = r => r.WorkedHours,
                    Render = r => Hours(r.WorkedHours),
                    Sum = true, SumValue = r => (decimal)r.WorkedHours, SumFormat = SumWords },
                new() { Key = "diff", Label = "Difference", Width = "104px", Align = "end", HiddenAtFirst = true,
                    Value = r => PeopleHoursWords.Difference(r.DifferenceHours, employed: true) ?? "None",
                    SortValue = r => r.DifferenceHours ?? 0,
                    SortLabels = ("most under first", "most over first"),
                    Render = r => PeopleHoursWords.Difference(r.DifferenceHours, employed: true) is { } d ? Text(d) : Muted("None"),
                    Sum = true, SumValue = r => (decimal)(r.DifferenceHours ?? 0),
                    SumFormat = total => PeopleHoursWords.Difference((double)total, employed: true) ?? "" },
                new() { Key = "status", FilterSection = "Status", Label = "Against expected", Width = "minmax(210px,1.3fr)",
                    Value = r => PeopleHoursWords.StaffStatus(r).Word,
                    Sub = r => PeopleHoursWords.Percent(r.RosteredHours, r.ExpectedHours),
                    SortValue = r => PeopleHoursWords.Away(r.RosteredHours, r.ExpectedHours),
                    SortLabels = ("furthest from 100% first", "closest to 100% first"),
                    Groupable = true, Noun = "status", AllLabel = "Any status", Render = StaffAgainst,
                    TotalOf = PeopleHoursWords.StaffPercent },
                new() { Key = "free", Label = "Free to offer", Width = "112px", Align = "end", Groupable = false,
                    Value = r => r.FreeHours is { } f ? PanelHours.H(f) : "Not known", SortValue = r => r.FreeHours ?? -1,
                    Render = r => r.FreeHours is { } f ? Hours(f, f > 0) : Muted("Not known", "No times given: any time may be asked for"),
                    Sum = true, SumValue = r => (decimal)(r.FreeHours ?? 0), SumFormat = SumWords },
                new() { Key = "most", FilterSection = "Status", Label = "Most in a week", Width = "124px", Align = "end", HiddenAtFirst = true,
                    Value = r => r.OverMostHours is { } m ? "Over · " + PanelHours.H(m) : "Within", SortValue = r => r.OverMostHours ?? 0,
                    Render = r => r.OverMostHours is { } m ? Flag("Over · " + PanelHours.H(m)) : Muted("Within"),
                    Filter = true, Groupable = true, Noun = "weekly limit", AllLabel = "Any" },
                new() { Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(100px,0.7fr)",
                    Value = r => string.IsNullOrWhiteSpace(r.LeaderName) ? "Unassigned" : r.LeaderName, Tone = "muted",
                    Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone" },
            };

            // Columns for single travel gaps; each TravelGap pairs the Gap with the Person it
            // belongs to. The Shift cell formats the next shift's start date with the Nz format
            // provider and then its clock time, while sorting uses the DateTime itself. Gap before
            // it clamps negative GapMinutes to 0 for display but sorts on the raw value, so a -15
            // gap shows as zero yet sorts below a true 0. Spare or short is flagged only when the
            // fit is TooTight; every other fit draws it as plain text. Unlike the line and staff
            // grids, Led by starts hidden here.
            _gapColumns = new List<GridColumn<TravelGap>>
            {
                new() { Key = "day", Label = "Shift", Width = "minmax(180px,0.9fr)", Groupable = false,
                    Value = g => g.Gap.NextStart.ToString("ddd d MMM", Nz) + " " + RosterView.Clock(g.Gap.NextStart),
                    SortValue = g => g.Gap.NextStart, SortLabels = ("earliest first", "latest first") },
                new() { Key = "name", Label = "Person", Width = "minmax(170px,1fr)", Value = g => g.Person.Name, Sub = g => g.Person.Position, Noun = ByPersonKey,
                    Render = g => Person(g.Person.Name, g.Person.Position, "Staff") },
                new() { Key = "fit", FilterSection = "Status", Label = "Gap", Width = "124px",
                    Value = g => FitWord(g.Gap), Render = g => FitCell(g.Gap), Filter = true, Groupable = true, Noun = "kind of gap", AllLabel = "Any" },
                new() { Key = "gap", Label = "Gap before it", Width = "104px", Align = "end", Groupable = false,
                    Value = g => DayChain.Minutes(Math.Max(g.Gap.GapMinutes, 0)), SortValue = g => g.Gap.GapMinutes },
                new() { Key = TravelKey, Label = "Travel", Width = "88px", Align = "end", Groupable = false,
                    Value = g => DayChain.Minutes(g.Gap.TravelMinutes), SortValue = g => g.Gap.TravelMinutes },
                new() { Key = "off", Label = "Spare or short", Width = "120px", Align = "end", Groupable = false,
                    Value = g => OffWords(g.Gap), SortValue = g => OffMinutes(g.Gap), SortLabels = ("most short first", "most spare first"),
                    Render = g => g.Gap.Fit == TravelFit.TooTight ? Flag(OffWords(g.Gap)) : Text(OffWords(g.Gap)) },
                new() { Key = "reason", Label = "Reason", Width = "minmax(150px,1fr)", Groupable = false, Tone = "muted",
                    Value = g => ReasonWords(g.Gap), Sub = g => ReasonSub(g.Gap) },
                new() { Key = "words", Label = "On the roster", Width = "minmax(240px,1.4fr)", Sortable = false, Groupable = false, Tone = "muted",
                    Value = g => GridSpare.Words(g.Gap) },
                new() { Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(100px,0.7fr)", HiddenAtFirst = true,
                    Value = g => string.IsNullOrWhiteSpace(g.Person.LeaderName) ? "Unassigned" : g.Person.LeaderName, Tone = "muted",
                    Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone" },
            };

            // Availability columns. Can work shows hours only when TimesSet is true; otherwise it
            // shows "Not known" and sorts as -1, below a person whose set times add up to 0 hours.
            // The Lunch sub-line uses a property pattern. If LunchDaysWords returns null or an
            // empty string, Sub gets null rather than an empty string. Their answer and Lunch are
            // not sortable, but Lunch can still be filtered and grouped on the text from
            // LunchRules.Words. The availability state sorts by AvailRank, not by its wording, so
            // the order follows the sort labels rather than the alphabet.
            _availColumns = new List<GridColumn<ApptHoursAvailabilityRowDto>>
            {
                new() { Key = "name", Label = "Person", Width = "minmax(170px,1fr)", Value = r => r.Name, Sub = r => r.Position, Noun = ByPersonKey,
                    Render = r => Person(r.Name, r.Position, "Staff") },
                new() { Key = "state", FilterSection = "Status", Label = "Availability", Width = "132px",
                    Value = AvailWord, SortValue = r => AvailRank(r), SortLabels = ("what waits on you first", "set first"),
                    Render = AvailState, Filter = true, Groupable = true, Noun = "status", AllLabel = "Any" },
                new() { Key = "can", Label = "Can work", Width = "136px", Align = "end", Groupable = false,
                    Value = r => r.TimesSet ? PanelHours.H(r.CanWorkHours) : "Not known", SortValue = r => r.TimesSet ? r.CanWorkHours : -1,
                    Render = CanWork },
                new()
                {
                    Key = "answer", Label = "Their answer", Width = "minmax(200px,1.3fr)", Sortable = false, Groupable = false,
                    Value = r => r.AnswerWords ?? "", Render = AnswerCell
                },
                new()
                {
                    Key = LunchKey, FilterSection = "Status", Label = "Lunch", Width = "minmax(170px,0.9fr)", Sortable = false,
                    Value = r => LunchRules.Words(r.Lunch), Sub = r => LunchDaysWords(r) is { Length: > 0 } days ? days : null,
                    Render = LunchCell, Filter = true, Groupable = true, Noun = "lunch choice", AllLabel = "Any",
                },
                new() { Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(100px,0.7fr)", HiddenAtFirst = true,
                    Value = r => string.IsNullOrWhiteSpace(r.LeaderName) ? "Unassigned" : r.LeaderName, Tone = "muted",
                    Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone" },
            };
            // The Step column is added only when the parent has bound at least one of the two
            // callbacks, so a read-only use of the pane gets no empty action column.
            if (OnAvailability.HasDelegate || OnBookLunch.HasDelegate)
            {
                // Added after Led by, so Step is always the last availability column. Its Value is
                // an empty string, so the cell content comes from AvailStep alone, and the column
                // is left out of export and copy.
                _availColumns.Add(new GridColumn<ApptHoursAvailabilityRowDto>
                {
                    Key = "step", Label = "Step", Width = "236px", Align = "end", Sortable = false, Groupable = false,
                    Export = false, Copy = false,
                    Value = _ => "", Render = AvailStep,
                });
            }

            // Travel columns for each person. Spare time shows "None" whenever SpareCount is 0 but
            // still sorts on SpareMinutes. Its sub-line joins the gap count and AWeek's text with
            // " · ", and drops the second part when AWeek returns null. Totals are summed as
            // decimals and cast back to int for DayChain.Minutes or GapsWords. Too tight sorts on
            // the number of tight gaps, not on ShortMinutes. Next to fix sorts a person with no
            // gap to fix as DateTime.MaxValue, so those people come after every dated gap in
            // "soonest first" order.
            _travelColumns = new List<GridColumn<ApptHoursTravelRowDto>>
            {
                new() { Key = "name", Label = "Person", Width = "minmax(170px,1fr)", Value = r => r.Name, Sub = r => r.Position, Noun = ByPersonKey,
                    Render = r => Person(r.Name, r.Position, "Staff") },
                new() { Key = "drives", Label = "Drives", Width = "80px", Align = "end", Groupable = false,
                    Value = r => r.Drives.ToString("N0"), SortValue = r => r.Drives, Render = r => Text(r.Drives.ToString("N0")),
                    Sum = true, SumValue = r => (decimal)r.Drives, SumFormat = total => total.ToString("N0") },
                new()
                {
                    Key = SpareKey, Label = "Spare time", Width = "112px", Align = "end", Groupable = false,
                    Value = r => r.SpareCount == 0 ? "None" : DayChain.Minutes(r.SpareMinutes),
                    Sub = r => r.SpareCount == 0 ? null : GapsWords(r.SpareCount) + (AWeek(r.SpareMinutes) is { } week ? " · " + week : ""),
                    SortValue = r => r.SpareMinutes, SortLabels = ("least spare time first", "most spare time first"),
                    Render = SpareCell, Sum = true, SumValue = r => (decimal)r.SpareMinutes, SumFormat = total => DayChain.Minutes((int)total),
                },
                new()
                {
                    Key = TightKey, Label = "Too tight", Width = "112px", Align = "end", Groupable = false,
                    Value = r => r.TightCount == 0 ? "None" : GapsWords(r.TightCount),
                    Sub = r => r.TightCount == 0 ? null : DayChain.Minutes(r.ShortMinutes) + " short",
                    SortValue = r => r.TightCount, SortLabels = ("fewest first", "most first"),
                    Render = TightCell, Sum = true, SumValue = r => (decimal)r.TightCount, SumFormat = total => GapsWords((int)total),
                },
                new() { Key = ExplainedKey, Label = "Explained", Width = "100px", Align = "end", Groupable = false,
                    Value = r => r.ExplainedCount == 0 ? "None" : GapsWords(r.ExplainedCount), SortValue = r => r.ExplainedCount,
                    SortLabels = ("fewest first", "most first"),
                    Sum = true, SumValue = r => (decimal)r.ExplainedCount, SumFormat = total => GapsWords((int)total) },
                new() { Key = "next", Label = "Next to fix", Width = "minmax(260px,1.5fr)", Groupable = false,
                    Value = NextWords, SortValue = r => NextToFix(r)?.NextStart ?? DateTime.MaxValue,
                    SortLabels = ("soonest first", "latest first"), Render = NextCell },
                new() { Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(100px,0.7fr)", HiddenAtFirst = true,
                    Value = r => string.IsNullOrWhiteSpace(r.LeaderName) ? "Unassigned" : r.LeaderName, Tone = "muted",
                    Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone" },
            };

            // Match columns reuse the client-line row type with a different set of columns; the
            // name sub-line shows the service instead of the team. Each row's Matches list is read
            // in order. The first entry is treated as the best match, feeding both Best match and
            // Reasons, and the rest are joined for Also has room. Matches of A, B and C give best
            // A and "B, C". With no matches, Best match reads "Nobody with room", and Reasons and
            // Also has room are empty. Hours to find totals ToFind for each row.
            _matchColumns = new List<GridColumn<ApptPeopleHoursLineDto>>
            {
                new() { Key = "name", Label = "Client", Width = "minmax(170px,1fr)", Value = r => r.Name, Sub = r => r.Service, Noun = "client",
                    Render = r => Person(r.Name, r.Service, "Client") },
                new()
                {
                    Key = "find", Label = "Hours to find", Width = "128px", Align = "end", Groupable = false,
                    Value = r => PanelHours.H(ToFind(r)), SortValue = r => ToFind(r), SortLabels = ("fewest hours first", "most hours first"),
                    Render = FindCell, Sum = true, SumValue = r => (decimal)ToFind(r), SumFormat = SumWords,
                },
                new() { Key = "open", Label = "Open shifts", Width = "104px", Align = "end", Groupable = false,
                    Value = r => r.OpenHours > 0 ? PanelHours.H(r.OpenHours) : "None", SortValue = r => r.OpenHours,
                    Render = r => r.OpenHours > 0 ? Hours(r.OpenHours) : Muted("None") },
                new() { Key = "best", Label = "Best match", Width = "minmax(170px,1fr)", Noun = ByPersonKey,
                    Value = r => r.Matches.FirstOrDefault()?.Name ?? "Nobody with room", Sub = r => r.Matches.FirstOrDefault()?.Position,
                    Render = r => r.Matches.FirstOrDefault() is { } m ? Person(m.Name, m.Position, "Staff") : Muted("Nobody with room", "Nobody you roster is under their hours over these dates, or the client may not be sent them") },
                new() { Key = "why", Label = "Reasons", Width = "minmax(220px,1.3fr)", Sortable = false, Groupable = false, Tone = "muted",
                    Value = r => r.Matches.FirstOrDefault() is { } m ? MatchWhy(m) : "" },
                new() { Key = "also", Label = "Also has room", Width = "minmax(150px,0.9fr)", Sortable = false, Groupable = false, Tone = "muted",
                    Value = r => string.Join(", ", r.Matches.Skip(1).Select(m => m.Name)), Render = AlsoCell },
            };
            // As with availability, the Step column is added only if at least one of the booking
            // or cover callbacks is bound. It goes last, with empty Value text so that StepCell
            // alone draws it.
            if (OnBook.HasDelegate || OnCover.HasDelegate)
            {
                _matchColumns.Add(new GridColumn<ApptPeopleHoursLineDto>
                {
                    Key = "step", Label = "Step", Width = "196px", Align = "end", Sortable = false, Groupable = false,
                    Export = false, Copy = false,
                    Value = _ => "", Render = StepCell,
                });
            }

            // The Guaranteed column is inserted rather than appended so it sits just after the
            // "planned" key, which is labelled Expected. The staff list built above has that
            // column third, so Guaranteed lands fourth, before Rostered.
            if (_guaranteedShown)
            {
                // The switch wording runs in order. Any positive value reads "Recorded" and 0
                // reads "None". Null or negative hours read "Not recorded · house staff" when
                // HouseName is non-empty, and "Not recorded" otherwise. So 12 gives "Recorded",
                // and null with a house name gives "Not recorded · house staff". The sort treats
                // null as -1, below a recorded 0.
                _staffColumns.Insert(_staffColumns.FindIndex(c => c.Key == "planned") + 1, new GridColumn<ApptPeopleHoursStaffDto>
                {
                    Key = "guaranteed", FilterSection = "Who", Label = "Guaranteed", Width = "112px", Align = "end",
                    Value = r => r.GuaranteedWeeklyHours switch
                    {
                        > 0 => "Recorded",
                        0 => "None",
                        _ when !string.IsNullOrEmpty(r.HouseName) => "Not recorded · house staff",
                        _ => "Not recorded",
                    },
                    SortValue = r => r.GuaranteedWeeklyHours ?? -1,
                    Render = Guaranteed, Filter = true, Groupable = true, Noun = "guarantee", AllLabel = "Any",
                });
            }
        }
    }
}
