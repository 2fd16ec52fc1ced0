/*
 * Builds one AreaView per manager home card: each Build method awaits ManagerService reads, keeps
 * only the rows for the manager's teams, and turns them into heading text, style classes and a
 * list of AreaCardData made of AreaRow and AreaCount entries. Most methods start by awaiting Team,
 * and its ids are passed to the team-scoped reads and stored on the view; BuildVisits and
 * BuildOverdue read without it and pass null instead. Calls to the same service run one after
 * another, never in parallel. The third AreaRow argument marks a row as needing attention, and
 * HideWhenEmpty lets a card drop out when it has no rows.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Appointments;
using Raldalio.Client.Funding;
using Raldalio.Client.Governance;
using Raldalio.Client.Property;
using Raldalio.Core.People;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

// The reads behind the manager's home dashboard cards: what the teams hold,
// the pool cars, payroll waiting on sign-off, funding and forms held up,
// visitors in, the houses, reviews, missing records and visits. The
// arithmetic lives in the client rules these read through, so a card and the
// list behind it agree.
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Pool cars and held items for the manager's teams, built from three separate reads: the
    /// property overview for today's bookings and held items, the clean queue for overdue returns,
    /// and the team pool bookings for what is still to come.
    /// </summary>
    public async Task<AreaView> BuildDueNow(ManagerService managers, CancellationToken ct)
    {
        var teamIds   = await Team(managers, ct);
        var staff     = await managers.YourStaffAsync(ct);
        var properties = await managers.PropertyOverviewAsync(teamIds, ct);
        var clean     = await managers.CleanQueueAsync(teamIds, ct);
        var bookings  = await managers.PoolBookingsForTeamsAsync(teamIds, ct);
        // Only top-level items are counted, grouped by lower-cased type, so "Laptop" and "laptop"
        // fall into one count of two.
        var mine      = properties.Items.Where(i => i.TopLevelId is null)
                       .GroupBy(i => i.Type.ToLowerInvariant())
                       .Select(g => new AreaCount(g.Key.ToLowerInvariant(), N(g.Count()), false));
        // Today's bookings in start order; the three tallies below count them all, including
        // cancelled ones, while the card rows leave cancelled bookings out.
        var today     = properties.Bookings.Where(b => PropertyBookingRules.OnDay(b, Today))
                       .OrderBy(b => b.Start).ToList();
        var notBack   = today.Count(b => b.NotBroughtBack);
        var booked    = today.Count(b => b.State == PropertyBookingState.Booked);
        var outNow    = today.Count(b => b.State == PropertyBookingState.Out);
        // Upcoming bookings come from the team pool read, not the overview, and keep anything
        // booked or out whose end is not yet past, so a booking that ends later today still shows.
        var coming    = bookings.Where(b => b.End >= NzClock.Now && b.State is (PropertyBookingState.Booked or PropertyBookingState.Out))
                       .OrderBy(b => b.Start).ToList();
        return new AreaView(teamIds,
            $"{staff.Count} on your books", $"across {teamIds.Count} {(teamIds.Count == 1 ? "team" : "teams")}",
            "#6b3fa0", "card accent info", "#eef3fb",
            [new AreaCardData("Things you hold", mine.ToList(), 1),
             new AreaCardData("Pool cars", $"{N(outNow)} out · {N(booked)} booked · {N(notBack)} not brought back",
                today.Where(b => b.State != PropertyBookingState.Cancelled)
                    .Select(b => (AreaRow)new AreaRow(b.CarIdent + " · " + b.BookedBy,
                        PropertyBookingRules.Span(b) + " · " + (b.NotBroughtBack ? "not brought back" : b.State switch { Raldalio.Application.DTOs.Property.PropertyBookingState.Out => "out", Raldalio.Application.DTOs.Property.PropertyBookingState.Returned => "back", _ => "booked" })
                            , b.NotBroughtBack)).ToList()) { HideWhenEmpty = true },
             new AreaCardData("Gone past seven days but never brought back", "try the next one",
                clean.People.Where(r => r.DueTone == "error")
                    .Select(r => new AreaRow(r.Kind + " · " + r.Ident,
                        r.Due ?? string.Join(" · ", new[] { r.Model, r.Since is { } since ? "since " + Day(since) : null }.Where(x => x is not null)),
                        r.DueTone == "error")).ToList()) { HideWhenEmpty = true },
             new AreaCardData("Pool cars booked", "soonest first",
                coming.Select(b => new AreaRow("Pool car · " + b.CarIdent, Day(b.Start) + " · " + PropertyBookingRules.Span(b), false)).ToList()) { HideWhenEmpty = true }]);
    }

    /// <summary>
    /// Lists staff who still have shifts left to lock, most left first; staff with Left of zero or
    /// less are neither counted in the heading nor listed.
    /// </summary>
    public async Task<AreaView> BuildPayrollLocking(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        var staff   = await managers.YourStaffAsync(ct);
        return new AreaView(teamIds, $"{staff.Count(x => x.Left > 0)} locking left", "on your payroll", "#8a5a14", "card card-alert1", "#fce8e7",
            [new AreaCardData("How payroll is being locked", "staff with the most left go first",
                (from x in staff where x.Left > 0 orderby x.Left descending
                 select        (AreaRow)new AreaRow(x.Name, Plural(x.Left, "shift", "shifts") + " left" + (x.Oldest is { } oldest ? " · oldest " + Day(oldest) : ""), false)).ToList())]);
    }

    // The shifts that are waiting on sign-off, grouped by the staff member;
    // anyone with an overdue shift goes first.
    public async Task<AreaView> BuildNeedsDoing(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        var outcome = await managers.OutcomeDueAsync(teamIds, ct);
        // One group per StaffId; the row takes its name from the first item in the group, so rows
        // for one staff member are expected to share a name.
        var unsigned = outcome.Unsigned.GroupBy(i => i.StaffId).ToList();
        // The heading counts overdue shifts, not people: two overdue shifts for one person read as
        // two.
        var late = outcome.Unsigned.Count(i => i.Overdue);
        // Groups are ordered by any overdue shift first, then by more shifts, then by earliest
        // start; a person with one overdue shift goes ahead of one with three that are on time.
        return new AreaView(teamIds, $"{unsigned.Count} waiting", late > 0 ? $"{N(late)} overdue" : "on your payroll", "#8a5a14", "card card-alert1", "#fce8e7",
            [new AreaCardData("Staff you owe a decision on", "oldest first - the call is theirs",
                unsigned.OrderByDescending(g => g.Any(i => i.Overdue)).ThenByDescending(g => g.Count()).ThenBy(g => g.Min(i => i.Start))
                    .Select(g => (AreaRow)new AreaRow(g.First().StaffName, Plural(g.Count(), "shift", "shifts") + " · oldest " + Day(g.Min(i => i.Start)), g.Any(i => i.Overdue))).ToList()) { HideWhenEmpty = true }]);
    }

    // Funding sets waiting on the manager, allocations being spent faster than
    // allowed, and the forms the manager owes.
    public async Task<AreaView> BuildFundingWaiting(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        var due  = await managers.ManagerFormsDueAsync(teamIds, ct);
        var pace = await managers.FundingPacingAsync(teamIds, ct);
        var back = await managers.FundingReviewQueueAsync(teamIds, ct);
        // Rows with no WaitingSince sort as DateTime.MaxValue, so they come after every dated row.
        var stuck = back.Where(r => InTeams(r.TeamIds))
                        .OrderBy(r => r.WaitingSince ?? DateTime.MaxValue).ToList();
        var sentBack = stuck.Count(r => r.SentBack);
        // Known kinds get a plural label; any other kind key is shown exactly as it comes.
        var kinds = stuck.GroupBy(r => r.Kind)
                         .Select(g => new AreaCount(g.Key switch
                         {
                             "payment" => "payments",
                             "claim" => "claims",
                             "writeoff" => "write-offs",
                             _ => g.Key,
                         }, N(g.Count()), false)).ToList();
        var paced = pace.Where(r => InTeams(r.TeamIds)).ToList();
        // Stopped rows are ranked by spent over allowed-to-date, and an allowance of zero or less
        // ranks as 1; spending 1200 of 1000 gives 1.2 and goes above it. DistinctBy then keeps
        // each client's first, that is highest, row.
        var slipping = paced.Where(r => r.Status == FundingPaceStatus.Stopped)
                          .OrderByDescending(r => r.AllowedToDate <= 0m ? 1m : r.Spent / r.AllowedToDate)
                          .DistinctBy(r => r.ServiceClientId).ToList();
        // Counts distinct clients who are slowing, so a client with two slowing services counts
        // once.
        var slowing = paced.Where(r => r.Status == FundingPaceStatus.Slowing)
                           .Select(r => r.ServiceClientId).Distinct().Count();
        // Review reasons are left out; true sorts before false in the descending order, so overdue
        // forms lead, then urgent, then the earliest due date, falling back to Since when there is
        // none.
        var owed = due.Where(f => f.Reason != FormOwedReason.Review)
                     .OrderByDescending(f => f.Overdue).ThenByDescending(f => f.Urgent).ThenBy(f => f.DueAt ?? f.Since)
                     .ToList();
        var overdueForms = owed.Count(f => f.Overdue);
        var urgentForms  = owed.Count(f => f.Urgent);
        // The heading counts every stuck set, while the subtitle joins the slowing client count
        // with all owed forms, not only the overdue ones.
        return new AreaView(teamIds, $"{stuck.Count} funding sets waiting on you",
                                   $"{slowing} slowing down · {owed.Count} forms owed",
                "#6b3fa0", "card card-alert2", "#fce8e7",
            [new AreaCardData("Waiting on you", kinds, 1),
            new AreaCardData("Waiting too long", sentBack > 0 ? $"{N(sentBack)} sent back" : "a manager who asked for more holds any of these up",
                stuck.Select(r => (AreaRow)new AreaRow(r.ClientName + " · " + r.Item,
                    string.Join(" · ", new[] { r.Reason, r.WaitingSince is { } since ? "since " + Day(since) : null }.Where(x => !string.IsNullOrEmpty(x))),
                    r.SentBack)).ToList()) { HideWhenEmpty = true },
            new AreaCardData("Paying its way", "people whose allocation is going faster than used",
                slipping.Select(r => (AreaRow)new AreaRow(r.ClientName + " · " + r.ServiceName, Raldalio.Client.Funding.FundingText.Percent(r.Spent, r.AllowedToDate) + "% of what is allowed so far spent · " + Plural(r.WeeksLeft, "week", "weeks") + " left", false)).ToList()) { HideWhenEmpty = true },
            new AreaCardData("Forms you owe", $"{N(overdueForms)} overdue · {N(urgentForms)} urgent",
                owed.Select(f => (AreaRow)new AreaRow((f.TypeName ?? "") + (f.ClientName is null ? "" : " · " + f.ClientName), OwedWord(f.Reason) + (f.DueAt is { } dueAt ? " · due " + Day(dueAt) : ""), f.Overdue || f.Urgent)).ToList())]);
    }

    // Who is in the building now, who they are seeing, and whether they are
    // staff, a client or someone else.
    public async Task<AreaView> BuildTodaySoFar(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        // Keeps only visitors not yet signed out, in sign-in order, so the longest here is listed
        // first.
        var visitors = (await managers.VisitorsInAsync(ct))
                       .Where(v => v.SignedOutAt is null)
                       .OrderBy(v => v.SignedInAt).ToList();
        var help      = visitors.Count(v => v.NeedsAssistance);
        // "Other" is anyone who is neither staff nor client; a visitor flagged as both would count
        // in both staff and client, so the three counts need not add up to the total.
        var other     = visitors.Count(v => !v.IsStaff && !v.IsClient);
        var staffIn   = visitors.Count(v => v.IsStaff);
        var clientsIn = visitors.Count(v => v.IsClient);
        // With nobody needing help the subtitle and both colour values stay empty and only the
        // plain card class is used.
        return new AreaView(teamIds, $"{visitors.Count } visitors in now", help > 0 ? $"{N(help)} need help" : "", "", "card", "",
            [new AreaCardData("Who is here and who they are seeing", "name, company, who signed them in, since",
                visitors.Select(v => new AreaRow(v.FullName + (string.IsNullOrEmpty(v.Company) ? "" : " · " + v.Company),
                            (v.NeedsAssistance ? "Needs help · " : "") + "Seeing " + v.HostName + " · since " + v.SignedInAt.ToString("h:mmtt"), v.NeedsAssistance)).ToList()),
             new AreaCardData("Visitors today",
                [new AreaCount("staff", N(staffIn), false), new AreaCount("client", N(clientsIn), false), new AreaCount("other", N(other), false)], 1)]);
    }

    // The houses in your teams: the jobs that want a look, soonest first, and
    // the occupancy of each house on its own line.
    public async Task<AreaView> BuildHouses(ManagerService managers, CancellationToken ct)
    {
        var teamIds  = await Team(managers, ct);
        var houses   = await managers.ManagerHousesAsync(teamIds, ct);
        var attends  = await managers.HouseAttentionAsync(teamIds, ct);
        // House ids in the manager's teams; attention items are kept only for these houses, and
        // undated items sort last.
        var ids      = houses.Where(h => InTeams(h.TeamIds)).Select(h => h.Id).ToHashSet();
        var needs    = attends.Where(a => ids.Contains(a.HouseId)).OrderBy(a => a.Due ?? DateTime.MaxValue).ToList();
        var mine     = houses.Where(h => InTeams(h.TeamIds)).ToList();
        var current  = mine.Sum(h => h.Current);
        var capacity = mine.Sum(h => h.Capacity);
        var movingIn = mine.Sum(h => h.MovingIn);
        var away     = mine.Sum(h => h.AwayNow);
        // All is true for an empty list, so with no houses the card keeps the plain class; one
        // house over capacity switches it to the alert class.
        var fits     = mine.All(h => h.Current <= h.Capacity);
        return new AreaView(teamIds, $"{mine.Count} {(mine.Count == 1 ? "house" : "houses")}",
            $"{N(current)} of {N(capacity)} beds" + (movingIn > 0 ? $" · {N(movingIn)} moving in" : "") + (away > 0 ? $" · {N(away)} away" : ""),
            "#6b3fa0", fits ? "card" : "card card-alert1", "#eef3fb",
            [new AreaCardData("House jobs that want a look", "keys, maintenance, a car on site, the furniture and the bills",
                needs.Select(a => new AreaRow(a.HouseName + " · " + a.Title, a.State + (a.Due is { } due ? " · " + Day(due) : ""),
                    a.Due is { } d && d < Today)).ToList()) { HideWhenEmpty = true },
             new AreaCardData("How the houses are standing", "occupancy at each your team runs",
                mine.OrderBy(h => h.Name)
                    .Select(h => new AreaRow(h.Name + (h.SiteHouseCount > 1 && !string.IsNullOrEmpty(h.SiteName) ? " · " + h.SiteName : ""),
                        $"{N(h.Current)} of {N(h.Capacity)} beds" + (h.MovingIn > 0 ? $" · {N(h.MovingIn)} moving in" : "") + (h.AwayNow > 0 ? $" · {N(h.AwayNow)} away" : ""), h.Current > h.Capacity)).ToList())]);
    }

    // Appraisals in your teams that are still with the staff member and come
    // due within thirty days, earliest first.
    public async Task<AreaView> BuildReviews(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        var due = await managers.ReviewsDueAsync(ct);
        var ours = due.Where(r => InTeams(r.TeamIds)).ToList();
        // A null DueOn fails the thirty-day comparison, so only dated reviews still with the staff
        // member and due by today plus thirty days are listed.
        var mine = ours.Where(r => !r.WithReviewer && r.DueOn <= Today.AddDays(30))
                       .OrderBy(r => r.DueOn).ToList();
        var late = mine.Count(r => r.DueOn < Today);
        // Counted across all team reviews, without the thirty-day limit, since these are the ones
        // already with the reviewer.
        var withYou = ours.Count(r => r.WithReviewer);
        return new AreaView(teamIds, $"{mine.Count} to close off", "appraisals, audits and progress sign-offs",
            "#6b3fa0", "card card-alert2", "#fce8e7",
            [new AreaCardData("With your staff, and coming up", $"{N(late)} late · {N(withYou)} with you",
                mine.Select(r => (AreaRow)new AreaRow(r.Name + " · " + r.ReviewName, r.DueLine, r.DueOn is { } d && d < Today)).ToList()) { HideWhenEmpty = true }]);
    }

    // Records staff in your teams still owe: those coming due first, soonest
    // expiry first, then the ones already overdue.
    public async Task<AreaView> BuildMissing(ManagerService managers, CancellationToken ct)
    {
        var teamIds = await Team(managers, ct);
        // The window passed is the thirty days up to today.
        var missing = await managers.MissingStaffAsync(480, Today.AddDays(-30), Today, ct);
        // The heading counts every team row whose state is not None.
        var outstanding = missing.Where(r => InTeams(r.TeamIds))
                                 .Where(r => r.State != MissingState.None).ToList();
        // Rows are due-soon items by soonest expiry, undated ones last, followed by pending and
        // locked items in the order they arrive; every row that is not due-soon is flagged.
        var rows = outstanding.Where(r => r.State == MissingState.DueSoon)
                              .OrderBy(r => r.Expires ?? DateTime.MaxValue)
                              .Concat(outstanding.Where(r => r.State is MissingState.Pending or MissingState.Locked))
                              .Select(r => new AreaRow(r.Name + " · " + r.Item,
                                  r.Caption ?? (r.Expires is { } expires
                                      ? (r.State == MissingState.DueSoon ? "Expires" : "Expired") + " " + Day(expires)
                                      : r.State.ToString()),
                                  r.State != MissingState.DueSoon)).ToList();
        return new AreaView(teamIds, $"{outstanding.Count} to chase", "", "#8a5a14", "card card-alert1", "#fce8e7",
            [new AreaCardData("Coming due", "still with them to hand in", rows) { HideWhenEmpty = true }]);
    }

    /// <summary>
    /// Upcoming visits from the manager's schedule, with no team filter; the view carries null
    /// where other cards pass team ids.
    /// </summary>
    public async Task<AreaView> BuildVisits(ManagerService managers, CancellationToken ct)
    {
        var visits = await managers.ScheduleAsync(ct);
        // Visits whose end is not yet past, earliest start first; a visit in progress reads "Now"
        // instead of its day and time.
        var visiting = visits.Where(v => v.End >= NzClock.Now)
                             .OrderBy(v => v.Start)
                             .Select(v => (AreaRow)new AreaRow(
                                 (v.IsNow ? "Now" : $"{Day(v.Start)}, {v.Start:h:mmtt}") + " · " + (v.CancelledWhy ?? v.StaffName ?? "Support worker to be confirmed"),
                                 string.Join(" · ", new[] { v.TypeName, v.Place }.Where(x => !string.IsNullOrEmpty(x))), false)).ToList();
        return new AreaView(null, $"{visiting.Count} to come", "upcoming visits", "#6b3fa0", "card accent info", "#eef3fb",
            [new AreaCardData("Next visits and who has them", "most overdue first", visiting)]);
    }

    // Forms owed, overdue and urgent first; reviews waiting on somebody else
    // are listed apart and do not count toward the heading.
    public async Task<AreaView> BuildOverdue(ManagerService managers, CancellationToken ct)
    {
        // Owed forms are split by reason: everything but Review goes to the first card in overdue,
        // urgent, due-date order, and Review forms go to their own card.
        var owed = await managers.FormsOwedAsync(ct);
        var out_ = owed.Where(f => f.Reason != FormOwedReason.Review)
                       .OrderByDescending(f => f.Overdue).ThenByDescending(f => f.Urgent).ThenBy(f => f.DueAt ?? f.Since)
                       .Select(f => (AreaRow)new AreaRow((f.TypeName ?? "") + (f.ClientName is null ? "" : " · " + f.ClientName),
                           OwedWord(f.Reason) + (f.DueAt is { } due ? " · due " + Day(due) : ""), f.Overdue || f.Urgent)).ToList();
        var reviews = owed.Where(f => f.Reason == FormOwedReason.Review).ToList();
        // The heading counts only non-review forms that are overdue or urgent, while the first
        // card lists every non-review form.
        var meaning = owed.Where(f => f.Reason != FormOwedReason.Review && (f.Overdue || f.Urgent)).ToList();
        return new AreaView(null, $"{meaning.Count} to do", "forms owed", "#8a5a14", "card card-alert1", "#fce8e7",
            [new AreaCardData("Forms that are owed", "an overdue incident or grievance, and a care plan that needs its next look", out_),
             new AreaCardData("Reviews waiting on somebody", "not you, but worth knowing", reviews.Select(f =>
                (AreaRow)new AreaRow((f.TypeName ?? "") + (f.ClientName is null ? "" : " · " + f.ClientName),
                    OwedWord(f.Reason) + (f.DueAt is { } due ? " · due " + Day(due) : ""), f.Overdue)).ToList())
             { AccentTone = reviews.Count > 0 ? "accent info" : "", ExtraClass = reviews.Count > 0 ? "card" : "" }]);
    }
}
