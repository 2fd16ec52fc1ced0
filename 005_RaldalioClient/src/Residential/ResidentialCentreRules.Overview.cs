// The Residential centre - rules kept apart from the screen, so the same logic drives the screen
// and its tests.
//
// The centre is one house's page: its status, certification, staffing, fire-safety evidence,
// maintenance, utilities, hazards and damage. Its rules are the same ones the system already
// holds a house to, so they already exist in Raldalio.Core.Houses.HouseRules; this file only
// decides what the centre shows and which actions it enables.
//
// DTO-only: everything here reads a presentation DTO or a number, so nothing references an entity
// or an aggregate.

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

public static partial class ResidentialCentreRules
{
    /// <summary>
    /// The pane's primary action - its label and its action key - or null when the viewer may not
    /// take it, the pane has none, or the house is closed.
    /// </summary>
    public static (string, string)? Primary(HouseDto h, string tab, string pane)
    {
        // A closed house is turned away before the tab is looked at, so no tab or pane offers an
        // action on a closed house, whatever the viewer may do.
        if (h.Status == HouseStatus.Closed)
        {
            return null;
        }

        var viewer = h.Viewer;
        // Each tab first tests its named panes; the return after those tests handles every other
        // pane value the tab gets, so an unknown pane string falls back to that tab's main action
        // rather than to none.
        switch (tab)
        {
            case Residents:
                if (pane == PaneRooms)
                {
                    return viewer.CanChangeHouse ? ("Add room", "room.add") : null;
                }
                if (pane == PaneAbsences)
                {
                    // Recording an absence also needs at least one resident row; any row counts
                    // here, whatever its placement state, because only the list's size is checked.
                    return viewer.CanChangeAbsences && h.Residents.Count > 0 ? ("Record absence", "abs.record") : null;
                }
                // Placing a resident needs the right and an Active house, so an Inactive house
                // still lets staff add rooms and record absences but not place anyone.
                return viewer.CanChangeResidents && h.Status == HouseStatus.Active ? ("Place resident", "res.place") : null;

            case Notes:
                if (pane == PaneIncidents)
                {
                    return viewer.CanWriteNotes && h.Residents.Count > 0 ? ("Report an incident", "inc.report") : null;
                }
                if (pane == PaneReadBy)
                {
                    // The read-by pane never has an action, even for a viewer who may write notes.
                    return null;
                }
                return viewer.CanWriteNotes ? ("Add note", "note.add") : null;

            case PropertyTab:
                if (pane == PaneBelongings)
                {
                    return viewer.CanChangeProperty && h.Residents.Count > 0 ? ("Add belonging", "bel.add") : null;
                }
                if (pane == PaneMaintenance)
                {
                    return viewer.CanChangeProperty ? ("Add task", "task.add") : null;
                }
                if (pane == PaneDamage)
                {
                    return viewer.CanChangeProperty ? ("Report damage", "damage.add") : null;
                }
                if (pane == PaneUtilities)
                {
                    return viewer.CanChangeProperty ? ("Add utility or trade", "ut.add") : null;
                }
                // Any Property pane other than the four tested above gets the asset action.
                return viewer.CanChangeProperty ? ("Add asset", "asset.add") : null;

            case SafetyTab:
                if (pane == PaneHazards)
                {
                    return viewer.CanLogSafety ? ("Raise hazard", "haz.raise") : null;
                }
                if (pane == PaneCodes)
                {
                    return viewer.CanChangeCodes ? ("Change codes", "codes.change") : null;
                }
                if (pane == PaneFire)
                {
                    // Either safety right is enough to record fire safety, unlike hazards and
                    // codes, which each need one specific right.
                    return viewer.CanChangeSafety || viewer.CanLogSafety ? ("Record fire safety", "firelog.add") : null;
                }
                // Safety panes other than hazards, codes and fire have no action.
                return null;

            case MoneyTab:
                if (pane == PaneCosts)
                {
                    return viewer.CanSpend ? ("Add house cost", "cost.add") : null;
                }
                // A fund that is missing or switched off offers set-up instead, and that is gated
                // by the fund-deciding right rather than the spending right.
                if (!h.Fund.Exists || !h.Fund.On)
                {
                    return viewer.CanDecideFund ? ("Set up the fund", "fund.setup") : null;
                }
                return viewer.CanSpend ? ("Record spending", "fund.spend") : null;

            case Staff:
                return viewer.CanChangeStaff ? ("Add staff", "staff.add") : null;

            default:
                return null;
        }
    }

    /// <summary>The Money tab's summary bar: the household fund and the house costs.</summary>
    public static IReadOnlyList<PaneCell> MoneyBar(HouseDto h)
    {
        var fund = h.Fund;
        // The first test reads as !Exists || (!On && Entries <= 0), since && binds tighter, so a
        // fund that is off but has entries still shows its entry count. For example, Exists, On
        // false and 3 entries gives "3". The costs cell is always "0".
        return
        [
            !fund.Exists || !fund.On && fund.Entries <= 0
                ? new PaneCell(PaneFund, "None", "No fund set up", null)
                : new PaneCell(PaneFund, fund.Entries.ToString(Nz), fund.Latest is { } latest ? "Latest " + Short(latest) : "No entries yet", null),
            new PaneCell(PaneCosts, "0", "Filed as forms after the move", null),
        ];
    }

    /// <summary>The household fund's tiles: what is left, the next top-up, the last spend and missing receipts.</summary>
    public static IReadOnlyList<FundTile> FundTiles(HouseFundDto f)
    {
        string Rel(DateTime day)
        {
            // Both days are cut to their date before subtracting, so the difference is a whole
            // number of days and the cast loses nothing. Two days after Today gives "In 2 days",
            // one day before gives "1 day ago".
            var days = (int)(day.Date - f.Today.Date).TotalDays;
            if (days == 0)
            {
                return "Today";
            }
            // Zero was already handled, so only future days reach this branch.
            if (days >= 0)
            {
                return "In " + days.ToString() + (days == 1 ? " day" : " days");
            }
            return (-days).ToString() + (days == -1 ? " day ago" : " days ago");
        }

        // The same grouping as in MoneyBar: only a missing fund, or an off fund with no entries,
        // collapses to the single "No fund set up" tile.
        if (!f.Exists || !f.On && f.Entries.Count == 0)
        {
            return [new FundTile("Balance", "No fund set up", "", null)];
        }

        // With no remaining amount the tile shows the balance instead, and a negative remaining
        // amount, an overspend, turns the tile to the error tone. A next top-up that exists on a
        // stopped fund still shows its day but is flagged as an error, while a missing top-up is
        // an error only when the fund is on. The receipts tile takes its count from the DTO; its
        // "Last 14 days" caption is fixed text.
        return
        [
            f.Remaining is { } left
                ? new FundTile("Left " + FundRules.PeriodWord(f.Frequency), Money(left), "of " + Money(f.Allocated) + " · balance " + Money(f.Balance), left < 0m ? "error" : null)
                : new FundTile("Balance", Money(f.Balance), f.On ? "No top-up yet" : "The fund is off", null),
            f.NextTopUp is { } next
                ? new FundTile("Next top-up", Short(next), f.Stopped ? "Top-ups have stopped" : Rel(next), f.Stopped ? "error" : null)
                : new FundTile("Next top-up", "None", f.On ? "Top-ups have stopped" : "The fund is off", f.On ? "error" : null),
            f.LastSpend is { } spent
                ? new FundTile("Last spend", Short(spent), Rel(spent), null)
                : new FundTile("Last spend", "None", "Nothing spent this period", null),
            new FundTile("Receipts missing", f.MissingReceipts.ToString(Nz), "Last 14 days", f.MissingReceipts > 0 ? "warn" : null),
        ];
    }

    /// <summary>The Overview card's money line - amount, caption and detail - or null when no fund is on.</summary>
    public static (string, string, string)? OverviewFund(HouseDto h)
    {
        var fund = h.Fund;
        // Stricter than MoneyBar: a fund that is off returns null here even when it has entries.
        if (!fund.Exists || !fund.On)
        {
            return null;
        }

        // The stopped notice takes the first slot over the next top-up, and a null slot is dropped
        // before joining, so a stopped fund with a recorded spend reads "Top-ups have stopped ·
        // last spend" followed by the short day.
        string?[] parts =
        [
            fund.Stopped ? "Top-ups have stopped" : fund.NextTopUp is { } next ? "Next top-up " + Short(next) : null,
            fund.LastSpend is { } spent ? "last spend " + Short(spent) : "nothing spent this period",
        ];
        var detail = string.Join(" · ", parts.Where(x => x != null));

        // With a remaining amount the card leads with what is left; without one it shows the
        // allocated amount and the lowercased frequency word.
        return fund.Remaining is { } left
            ? (Money(left), "left of " + Money(fund.Allocated) + " " + FundRules.PeriodWord(fund.Frequency), detail)
            : (Money(fund.Allocated), FundRules.FrequencyWord(fund.Frequency).ToLowerInvariant() + ", no top-up yet", detail);
    }

    /// <summary>The header's badges: status, occupancy and an expired certification.</summary>
    public static IReadOnlyList<Badge> HeaderBadges(HouseDto h)
    {
        // Occupancy is counted by the house rules, not by a state list here, so the header can
        // differ from VacantBeds, which names its own states. Occupancy above capacity turns the
        // badge to error.
        var occupying = h.Residents.Count(r => HouseRules.CountsInOccupancy(r.State));
        var incoming = h.Residents.Count(r => r.State == PlacementState.Incoming);
        var badges = new List<Badge>
        {
            new(StatusWord(h.Status), h.Status == HouseStatus.Active ? "ok" : h.Status == HouseStatus.Closed ? "error" : "warn"),
            new(HouseRules.Occupancy(occupying, h.Capacity) + " · " + HouseRules.OccupancyWord(occupying, incoming, h.Capacity), occupying > h.Capacity ? "error" : "ok"),
        };
        if (h.Certification == HouseCertificationStatus.Expired)
        {
            badges.Add(new Badge("Certification expired", "error"));
        }
        return badges;
    }

    /// <summary>The header's meta line: suburb, house manager and phone.</summary>
    public static string HeaderMeta(HouseDto h)
    {
        string?[] parts =
        [
            h.Address.Suburb,
            h.HouseManager is { } manager ? "House manager " + manager.Name : null,
            h.Phone,
        ];
        // Blank suburb or phone and a missing manager are all dropped, so no stray separators
        // appear.
        return string.Join(" · ", parts.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// Any status other than Active or Inactive reads "Closed".
    /// </summary>
    public static string StatusWord(HouseStatus s) => s switch
    {
        HouseStatus.Active => "Active",
        HouseStatus.Inactive => "Inactive",
        _ => "Closed",
    };

    /// <summary>
    /// Any status other than the three named ones reads "Not certified".
    /// </summary>
    public static string CertificationWord(HouseCertificationStatus s) => s switch
    {
        HouseCertificationStatus.Certified => "Certified",
        HouseCertificationStatus.Provisional => "Provisional",
        HouseCertificationStatus.Expired => "Expired",
        _ => "Not certified",
    };

    /// <summary>When the certification runs out, and a badge when it has expired or is due soon.</summary>
    public static (string, Badge?) CertificationLine(HouseDto h)
    {
        // With no expiry day the line is just the certification word and carries no badge.
        if (h.CertificationExpiry is not { } expiry)
        {
            return (CertificationWord(h.Certification), null);
        }

        var days = (expiry.Date - h.Today.Date).TotalDays;
        // A past expiry shows "Expired" whatever the certification status says; expiring today is
        // 0 days and is not yet expired.
        if (days < 0d)
        {
            return ("Expired", new Badge("Expired", "error"));
        }

        // Months are days divided by an average month length, rounded. For example, 45 days gives
        // 1.48, which rounds to 1, so "In 1 month" with a Due soon badge because 45 is under 60.
        // 10 days gives 0 months, "This month". 100 days gives 3 months and no badge.
        var months = (int)Math.Round(days / 30.44);
        return (months < 1 ? "This month" : "In " + Plural(months, "month", "months"), days < 60d ? new Badge("Due soon", "warn") : null);
    }

    /// <summary>The Overview's details card.</summary>
    public static IReadOnlyList<DetailField> OverviewDetails(HouseDto h)
    {
        var address = h.Address;
        // City and postcode are joined by a space into one part, then joined with the other
        // address lines by commas. Blank parts are skipped, and an empty result shows "Not
        // recorded".
        var town = string.Join(" ", new[] { address.City, address.PostCode }.Where(x => !string.IsNullOrWhiteSpace(x)));
        var line = string.Join(", ", new[] { address.Line1, address.Line2, address.Suburb, town }.Where(x => !string.IsNullOrWhiteSpace(x)));
        var (certification, badge) = CertificationLine(h);

        var fields = new List<DetailField>
        {
            new("Address", line.Length > 0 ? line : "Not recorded", null, null, true),
            h.CertificationExpiry is { } expiry
                ? new DetailField("Certified until", Day(expiry), badge?.Word ?? certification.ToLowerInvariant(), badge?.Tone, true)
                : new DetailField("Certified until", certification, null, null, true),
            new(PaneRooms, h.TotalRooms > 0 ? h.TotalRooms.ToString(Nz) : "Not recorded", h.TotalRooms > 0 ? "· " + h.ClientRooms.ToString() + " for residents" : null, null, false),
            VacantBeds(h),
        };

        foreach (var place in h.Funding)
        {
            // The funder's name goes into the label only when there is more than one funding
            // place; a null region reads "Funder's default".
            var label = h.Funding.Count > 1 ? "Region · " + place.Funder : "Funding region";
            fields.Add(new DetailField(label, place.Region ?? "Funder's default", place.Identifier is { } id ? "· facility ID " + id : "· no facility ID", null, true));
        }
        // With no funding place, the card shows a single field pointing to where the region is
        // set.
        if (h.Funding.Count == 0)
        {
            fields.Add(new DetailField("Funding region", "Not set", "· set it on Payments › Rates", null, true));
        }
        if (!string.IsNullOrWhiteSpace(h.Notes))
        {
            fields.Add(new DetailField("Notes", h.Notes.Trim(), null, null, true));
        }
        return fields;
    }

    /// <summary>The beds not taken by a resident who is in, away or moving in.</summary>
    public static DetailField VacantBeds(HouseDto h)
    {
        var taken = h.Residents.Count(r => r.State is PlacementState.Incoming or PlacementState.Current or PlacementState.Away);
        var incoming = h.Residents.Count(r => r.State == PlacementState.Incoming);
        // Vacancy is clamped at zero, so a house over capacity shows "None" rather than a
        // negative. Capacity 4 with one current and one incoming resident gives "2" and "· of 4
        // beds, 1 moving in".
        var vacant = Math.Max(0, h.Capacity - taken);
        return new DetailField(
            "Vacant beds",
            vacant == 0 ? "None" : vacant.ToString(Nz),
            "· of " + Plural(h.Capacity, "bed", "beds") + (incoming > 0 ? ", " + incoming.ToString() + " moving in" : ""),
            vacant > 0 ? "ok" : null,
            false);
    }

    /// <summary>
    /// Only today's date part reaches the stay rule, so the time of day has no effect.
    /// </summary>
    public static string Stay(ResidentRowDto r, DateTime today) => HouseRules.StayLength(r.EntryDate, today.Date);

    public static string ChecklistWord(ResidentRowDto r)
    {
        // The empty case must come first, because All is true on an empty list and would otherwise
        // report "Done". Otherwise, for example, 2 done out of 5 reads "2 of 5 done".
        if (r.Checklist.Count == 0)
        {
            return "None";
        }
        if (r.Checklist.All(c => c.Done))
        {
            return "Done";
        }
        return r.Checklist.Count(c => c.Done).ToString() + " of " + r.Checklist.Count.ToString() + " done";
    }

    /// <summary>
    /// An empty checklist has nothing outstanding.
    /// </summary>
    public static bool ChecklistOutstanding(ResidentRowDto r) => r.Checklist.Any(c => !c.Done);

    public static string RoomStateWord(RoomState s) => s switch
    {
        RoomState.Occupied => "Occupied",
        RoomState.Maintenance => PaneMaintenance,
        RoomState.Reserved => "Reserved",
        _ => "Available",
    };

    public static string AbsenceStateWord(AbsenceState s) => s switch
    {
        AbsenceState.Planned => "Planned",
        AbsenceState.Away => "Away",
        _ => "Returned",
    };

    /// <summary>
    /// The time is appended only when one is given.
    /// </summary>
    public static string When(DateTime day, TimeSpan? time) => Day(day) + (time is { } t ? ", " + Time(t) : "");

    /// <summary>The Overview's staff card: current staff by name.</summary>
    public static IReadOnlyList<StaffLine> StaffCard(HouseDto h)
    {
        // Ended stints are left out and the rest are sorted by name. The company is shown only for
        // contractors, and a user id is passed only when the stint is openable, so a null id means
        // the line links nowhere.
        return h.Staff
            .Where(s => s.State != StintState.Ended)
            .OrderBy(s => s.Name)
            .Select(s => new StaffLine(
                Initials(s.Name),
                s.Name,
                string.Join(" · ", new[] { s.Position, s.Contractor ? s.Company : null }.Where(x => !string.IsNullOrWhiteSpace(x))),
                s.Openable ? s.UserId : null))
            .ToList();
    }

    /// <summary>The Overview's living-with card: the residents who have not left, by name, with
    /// their room and move-in day; away or leaving is flagged.</summary>
    public static IReadOnlyList<LivingLine> Living(HouseDto h) =>
        h.Residents
            .Where(r => r.State != PlacementState.Ended)
            .OrderBy(r => r.Name)
            .Select(r => new LivingLine(
                Initials(r.Name),
                r.Name,
                string.Join(" · ", new[] { r.Room, "since " + Day(r.EntryDate) }.Where(x => !string.IsNullOrWhiteSpace(x))),
                r.AwayNow ? "Away" : r.ExitDate is { } exit ? "Leaving " + Short(exit) : null,
                r.AwayNow,
                r.Manageable ? r.ClientId : null))
            .ToList();

    /// <summary>
    /// Both day formats use the Nz culture, so month names do not follow the machine's culture.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    public static string Short(DateTime d) => d.ToString("d MMM", Nz);
}
