using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Agreements;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

// The words and numbers behind the Service Manager's dashboard: the team bars, a staff grid,
// a client grid and the plan work grid, one row per person.
public static partial class SmDashboardWords
{
    public const string TeamLabel = "Your team";
    public const string PlansLabel = "Clients with plan work outstanding";
    public const string PlansTitle = "Plan work outstanding";
    public const string FundLabel = "Clients overspending";
    public const string BackToTeam = "← Your team";
    // How soon silence is worth naming.
    public const int QuietDays = 7;
    public const string NoTeamRecorded =
        "You are not recorded as leading a team with anyone in it. If that is not right, ask your manager to change it in the Teams centre.";

    // A person or client with nothing to compare sorts below everyone who has dates.
    private const int Undated = 100000;

    /// <summary>
    /// Any filter without its own wording, All included, falls back to the section title.
    /// </summary>
    public static string FilterLabel(PlanFilter f) => f switch
    {
        PlanFilter.AssessmentsOverdue => "Assessments overdue",
        PlanFilter.AssessmentsDue => "Assessments due",
        PlanFilter.Authorisations => "Service authorisations expired or expiring",
        PlanFilter.Agreements => "Agreements not finalised",
        PlanFilter.YearlyReviews => "Yearly reviews due or overdue",
        _ when StepOf(f) is { } step => AgreementChaseRules.Filter(step),
        _ => PlansTitle,
    };

    /// <summary>
    /// Only the three agreement-step filters map to a chase step. Every other filter gives null.
    /// </summary>
    public static AgreementChase? StepOf(PlanFilter f) => f switch
    {
        PlanFilter.AgreementsNotPublished => AgreementChase.NotPublished,
        PlanFilter.AgreementsNotSigned => AgreementChase.NotSigned,
        PlanFilter.AgreementsToFinalise => AgreementChase.NotFinalised,
        _ => null,
    };

    // The dates one client's row is read from, as the chain rules want them.
    public static ChainFacts Facts(SmClientDto c) => new(
        c.Clock, c.DaysPastDeadline, c.DeadlineOn, c.AuthorisationEnds,
        c.NextAgreementSigned, c.AgreementStep, c.AgreementSince, c.AgreementOwed, c.YearlyReviewOn);

    // Every client with some plan record out of date, narrowed to the one kind of trouble a
    // card was opened for, the most urgent first.
    public static IReadOnlyList<SmClientDto> Outstanding(IEnumerable<SmClientDto> clients, PlanFilter f,
        DateTime today) => clients.Where(c => Matches(c, f, today)).OrderBy(
            c => PlanChainRules.UrgencyKey(Facts(c), today)).ThenBy(c => c.Name).ToList();

    // Whether a client's plan record is out of date in the way the filter names: All is any light
    // that is not clear, and an agreement step filter is the client's own chase step.
    internal static bool Matches(SmClientDto c, PlanFilter f, DateTime today)
    {
        var facts = Facts(c);
        return f switch
        {
            PlanFilter.All => PlanChainRules.Outstanding(facts, today),
            PlanFilter.AssessmentsOverdue => PlanChainRules.Assessment(facts, today).State == ChainState.Overdue,
            PlanFilter.AssessmentsDue => PlanChainRules.Assessment(facts, today).State == ChainState.AttentionSoon,
            PlanFilter.Authorisations => PlanChainRules.Authorisation(facts, today).State > ChainState.Done,
            PlanFilter.Agreements => PlanChainRules.Agreement(facts, today).State > ChainState.Done,
            PlanFilter.YearlyReviews => PlanChainRules.YearlyReview(facts, today).State > ChainState.Done,
            _ => StepOf(f) is { } step && c.AgreementStep == step,
        };
    }

    /// <summary>
    /// The longer wording describing every kind of trouble is used only for the unfiltered view.
    /// </summary>
    public static string PlansSub(int clients, PlanFilter f) => f == PlanFilter.All
        ? JournalQueueWords.Plural(clients, "client", "clients") + " with something overdue, expiring or unsigned, most urgent first"
        : JournalQueueWords.Plural(clients, "client", "clients") + ", most urgent first";

    /// <summary>
    /// With zero clients the note says the teams are empty rather than claiming everything is
    /// current.
    /// </summary>
    public static string PlansEmptyNote(int clients) => clients == 0
        ? "No clients in your teams yet."
        : "Every client's assessment, service authorisation, agreement and yearly review is current.";

    // The card's line under the count: what is wrong, or the empty note when nothing is.
    public static string PlansCardSub(int outstanding, int clients) => outstanding != 0
        ? "Overdue, expiring or unsigned"
        : PlansEmptyNote(clients);

    /// <summary>
    /// Service types win. With none, an in-service client contributes nothing and an out-of-service
    /// one says so. Empty parts are dropped, so no stray separator is left.
    /// </summary>
    public static string ClientSub(SmClientDto c) => string.Join(" · ", new[] {
        c.ServiceTypes.Length > 0 ? string.Join(", ", c.ServiceTypes) : c.InService ? null : "Not in service",
        c.Team }.Where(s => !string.IsNullOrEmpty(s)));

    // "12 Mar", or "12 Mar 2024" when the date is in another year.
    public static string Date(DateTime d, DateTime today) =>
        d.ToString(d.Year == today.Year ? "d MMM" : "d MMM yyyy", CultureInfo.InvariantCulture);

    // 0 stays 0; anything non-zero gets at least 1 so the eye registers it.
    public static int Width(int n, int max) => n > 0
        ? Math.Max(1, (int)Math.Round(n * 20.0 / Math.Max(1, max)))
        : 0;

    public static string LastWrote(DateTime? last, DateTime today)
    {
        // No date at all reads as quiet. This agrees with IsQuiet, which also treats null as
        // quiet.
        if (last is not { } at) return "Nothing in 90 days · quiet";
        // A last-written time later than today is clamped to 0 and reads "Today", never a negative
        // count.
        int days = Math.Max(0, (today.Date - at.Date).Days);
        var when = days switch { 0 => "Today", 1 => "Yesterday", _ => $"{days} days ago" };
        // The threshold is inclusive. Exactly 7 days ago is already quiet, matching IsQuiet.
        return days >= QuietDays ? when + " · quiet" : when;
    }

    public static bool IsQuiet(DateTime? last, DateTime today) =>
        last is not { } at || (today.Date - at.Date).Days >= QuietDays;

    public sealed record TeamSegment(string Key, int Number, int Width, string Title);
    public sealed record TeamRow(int Id, string Name, string Sub, IReadOnlyList<TeamSegment> Segments,
        string Right, string RightSub, bool Warn, bool Late, string Title);

    // The same two bars - journals and notes - for each member of each team, the quietest
    // first. The right side is what each role is accountable for: when reviewing, the count
    // of entries waiting on the manager's sign-off.
    public static IReadOnlyList<TeamRow> StaffRows(SmDashboardDto dash, CaseloadFeedDto? feed,
        JournalReviewQueueDto? queue, bool reviews, DateTime today, int max)
    {
        // A missing feed acts as an empty one, so every count is 0 and every bar has no segments.
        var items = feed?.Items ?? [];
        // Staff with nothing written sort as int.MaxValue days, so they come first as the
        // quietest. Ties fall back to name, which keeps the order stable between renders.
        return dash.Staff.OrderByDescending(s => s.LastWrote is { } a ? (today.Date - a.Date).Days : int.MaxValue)
            .ThenBy(s => s.Name).Select(s => {
            // Only kinds spelled exactly "Journal" or "Note" are drawn. Other kinds still count
            // towards TeamScale.
            int j = items.Count(i => i.AuthorId == s.Id && i.Kind == "Journal");
            int n = items.Count(i => i.AuthorId == s.Id && i.Kind == "Note");
            // A missing queue means nothing is counted as waiting.
            int waiting = queue?.ToReview.Count(r => r.AuthorId == s.Id) ?? 0;
            return new TeamRow(s.Id, s.Name, string.Join(" · ", new[] { s.Position, s.Team }.Where(x => !string.IsNullOrEmpty(x))),
                Segments(j, n, max), LastWrote(s.LastWrote, today),
                reviews ? waiting > 0 ? $"{waiting} waiting on your review" : "Nothing waiting on you" : string.Empty,
                IsQuiet(s.LastWrote, today), false,
                reviews ? $"Open {s.Name}'s entries in your review queue" : $"Open what {s.Name} wrote in the caseload feed");
        }).ToList();
    }

    // One bar per client showing what journals and notes have been added about them.
    public static IReadOnlyList<TeamRow> ClientRows(SmDashboardDto dash, CaseloadFeedDto? feed,
        DateTime today, int max)
    {
        var items = feed?.Items ?? [];
        return dash.Clients.Select(c => {
            int j = items.Count(i => i.AboutId == c.Id && i.Kind == "Journal");
            int n = items.Count(i => i.AboutId == c.Id && i.Kind == "Note");
            // The one question a manager opens this box asking: whose assessment is due or
            // overdue. A client who is not in service is shown as such instead.
            var a = c.InService ? PlanChainRules.Assessment(Facts(c), today)
                : new ChainCell(ChainState.Done, "Not in service", string.Empty);
            // An in-service client with a current assessment gets a fixed phrase. Everyone else,
            // including "Not in service", shows the rule's own word.
            var right = c.InService && a.State == ChainState.Done ? "Assessment current" : a.Word;
            // The due date line appears only when there is a deadline and the state is not Done. A
            // not-in-service client is built as Done, so it never gets one.
            var rightSub = c.DeadlineOn is { } deadline && a.State > ChainState.Done
                ? (a.State == ChainState.Overdue ? "Was due " : "Due ") + Date(deadline, today)
                : string.Empty;
            return new TeamRow(c.Id, c.Name, ClientSub(c),
                Segments(j, n, max), right, rightSub,
                a.State == ChainState.AttentionSoon, a.State == ChainState.Overdue,
                $"Open the caseload feed about {c.Name}");
        }).OrderByDescending(r => r.Late).ThenByDescending(r => r.Warn).ThenBy(r => r.Name).ToList();
    }

    // What one bar is made of: journals first, then notes. A segment with nothing in it is
    // skipped.
    private static IReadOnlyList<TeamSegment> Segments(int journals, int notes, int max) =>
        new[] { ("j", journals, "journals"), ("n", notes, "notes") }.Where(x => x.Item2 > 0)
            .Select(x => new TeamSegment(x.Item1, x.Item2, Width(x.Item2, max), $"{x.Item2} {x.Item3}"))
            .ToList();

    // The shared activity scale: the busiest author or client in the feed, so the person rows
    // and the client rows use one set of bars on one scale.
    public static int TeamScale(SmDashboardDto dash, CaseloadFeedDto? feed)
    {
        var items = feed?.Items ?? [];
        // The scale counts every feed item by author and by subject, whatever its kind. So the
        // bars share one maximum, and a person can sit below full width even when they have no
        // other kinds of entry. DefaultIfEmpty(1) and Math.Max(1) keep the scale at least 1 for an
        // empty or missing feed, so Width never divides by zero.
        return Math.Max(1, items.GroupBy(i => i.AuthorId).Select(g => g.Count())
            .Concat(items.GroupBy(i => i.AboutId).Select(g => g.Count())).DefaultIfEmpty(1).Max());
    }

    public static string TeamSub(SmDashboardDto dash, DateTime today)
    {
        // With neither staff nor clients, the whole line is replaced by the no-team note.
        if (dash.Staff.Count == 0 && dash.Clients.Count == 0) return NoTeamRecorded;
        int quiet = dash.Staff.Count(s => IsQuiet(s.LastWrote, today));
        // Staff counts use "staff" for the plural. Zero staff with some clients still gets the
        // counts, followed by the no-staff phrase.
        return JournalQueueWords.Plural(dash.Staff.Count, "staff member", "staff") + " · " +
            JournalQueueWords.Plural(dash.Clients.Count, "client", "clients") + " · " +
            (dash.Staff.Count == 0 ? "no staff in your teams yet"
             : quiet == 0 ? "everyone has written in the past 7 days"
             : $"{quiet} with nothing written in 7 days");
    }

    // Days since something was last written, for sorting a grid; nothing written sorts as
    // Undated.
    public static int DaysSince(DateTime? last, DateTime today) =>
        last is { } at ? Math.Max(0, (today.Date - at.Date).Days) : Undated;

    // ---------- The two grids ----------------------------------------------------------

    public sealed record GridCell(ChainState State, string Word, string Sub, int Sort);
    /// <summary>
    /// DaysSince holds the Undated value for someone who has never written. That keeps them
    /// sortable alongside real day counts.
    /// </summary>
    public sealed record StaffGridRow(int Id, string Name, string Position, string Team, int Journals,
        int Notes, int Waiting, int DaysSince, string LastWord, bool Quiet);
    public sealed record ClientGridRow(int Id, string Name, string Sub, string Team, int Journals,
        int Notes, GridCell Assessment);
    /// <summary>
    /// Each cell carries its own Sort, so any of the four columns can order the grid.
    /// </summary>
    public sealed record PlanGridRow(int Id, string Name, string Sub, string Team, GridCell Assessment,
        GridCell Authorisation, GridCell Agreement, GridCell YearlyReview);

    // One row per staff member with raw counts: journals and notes written, entries waiting
    // on review, and how long since they last wrote.
    public static IReadOnlyList<StaffGridRow> StaffGrid(SmDashboardDto dash, CaseloadFeedDto? feed,
        JournalReviewQueueDto? queue, DateTime today)
    {
        var items = feed?.Items ?? [];
        return dash.Staff.Select(s => new StaffGridRow(
            s.Id, s.Name, s.Position ?? string.Empty, s.Team ?? string.Empty,
            items.Count(i => i.AuthorId == s.Id && i.Kind == "Journal"),
            items.Count(i => i.AuthorId == s.Id && i.Kind == "Note"),
            queue?.ToReview.Count(r => r.AuthorId == s.Id) ?? 0,
            DaysSince(s.LastWrote, today), LastWrote(s.LastWrote, today), IsQuiet(s.LastWrote, today))).ToList();
    }

    public static IReadOnlyList<ClientGridRow> ClientGrid(SmDashboardDto dash, CaseloadFeedDto? feed,
        DateTime today)
    {
        var items = feed?.Items ?? [];
        return dash.Clients.Select(c => new ClientGridRow(
            c.Id, c.Name, ServiceLine(c), c.Team ?? string.Empty,
            items.Count(i => i.AboutId == c.Id && i.Kind == "Journal"),
            items.Count(i => i.AboutId == c.Id && i.Kind == "Note"),
            AssessmentCell(c, today))).ToList();
    }

    /// <summary>
    /// This gives the same service wording as ClientSub, without the team.
    /// </summary>
    public static string ServiceLine(SmClientDto c) => c.ServiceTypes.Length > 0
        ? string.Join(", ", c.ServiceTypes)
        : c.InService ? string.Empty : "Not in service";

    // The outstanding clients, in the same order as Outstanding, four columns deep.
    public static IReadOnlyList<PlanGridRow> PlanGrid(IEnumerable<SmClientDto> clients, PlanFilter f, DateTime today)
    {
        // The grid reuses Outstanding, so its filter and order are the card's.
        var rows = Outstanding(clients, f, today);
        return rows.Select(c => new PlanGridRow(
            c.Id, c.Name, ServiceLine(c), c.Team ?? string.Empty,
            AssessmentCell(c, today), AuthorisationCell(c, today),
            AgreementCell(c, today), YearlyReviewCell(c, today))).ToList();
    }

    // Which column a narrowed view sorts by.
    public static string PlanSortKey(PlanFilter f) => f switch
    {
        PlanFilter.Authorisations => "auth",
        PlanFilter.Agreements => "agree",
        PlanFilter.YearlyReviews => "year",
        _ when StepOf(f) is not null => "agree",
        _ => "asm",
    };

    public static GridCell AssessmentCell(SmClientDto c, DateTime today)
    {
        // 200000 sorts a client who is not in service below every other value, Undated included.
        if (!c.InService) return new GridCell(ChainState.Done, "Not in service", string.Empty, 200000);
        var a = PlanChainRules.Assessment(Facts(c), today);
        // Overdue negative, due-soon small, clear far positive, within each state.
        int days = c.DeadlineOn is { } d ? (d.Date - today.Date).Days : 0;
        return a.State switch
        {
            ChainState.Overdue => new GridCell(ChainState.Overdue, a.Word,
                c.DeadlineOn is { } was ? "Was due " + Date(was, today) : string.Empty, -c.DaysPastDeadline),
            ChainState.AttentionSoon => new GridCell(ChainState.AttentionSoon, a.Word,
                c.DeadlineOn is { } soon ? "Due " + Date(soon, today) : string.Empty, days),
            _ => new GridCell(a.State, a.Word, c.DeadlineOn is { } due ? "Due " + Date(due, today) : string.Empty,
                c.DeadlineOn is { } dd ? 50000 + (dd.Date - today.Date).Days : Undated),
        };
    }

    public static GridCell AuthorisationCell(SmClientDto c, DateTime today)
    {
        var a = PlanChainRules.Authorisation(Facts(c), today);
        // With no end date the cell keeps the rule's state and word, has no sub line, and sorts as
        // Undated.
        if (c.AuthorisationEnds is not { } end) return new GridCell(a.State, a.Word, string.Empty, Undated);
        // 30 days: a chase needs a month to act on.
        int days = (end.Date - today.Date).Days;
        // A negative day count reads "Expired". Today itself (0) through 30 days reads "Expires",
        // and anything later reads "Until".
        var authText = days < 0 ? "Expired " + Date(end, today)
            : days <= 30 ? "Expires " + Date(end, today)
            : "Until " + Date(end, today);
        // A next period already signed is the cue the end date no longer matters.
        if (c.NextAgreementSigned && days <= 30) authText += " · next period signed";
        return new GridCell(a.State, a.Word, authText, days);
    }

    public static GridCell AgreementCell(SmClientDto c, DateTime today)
    {
        var a = PlanChainRules.Agreement(Facts(c), today);
        // The period after the current one is already signed.
        if (c.NextAgreementSigned) return new GridCell(a.State, a.Word, "Next period", 9999);
        // "Not generated" sorts at 5000, ahead of the clients with no step at all. Those sort as
        // Undated.
        if (c.AgreementStep is not { } step) return new GridCell(a.State, a.Word, string.Empty, a.Word == "Not generated" ? 5000 : Undated);
        // A missing start day counts as 0. The value is negated below, so a step reached 20 days
        // ago (-20) sorts before one reached 3 days ago (-3).
        int days = AgreementChaseRules.Days(c.AgreementSince, today) ?? 0;
        // The step's own words ("Published", "Signed", "Online") and the day it was reached.
        var word = c.AgreementSince is { } since
            ? AgreementChaseRules.Started(step) + " " + NzStamp.ToStamp(since, "d MMM")
            : string.Empty;
        return new GridCell(a.State, a.Word, word, -days);
    }

    public static GridCell YearlyReviewCell(SmClientDto c, DateTime today)
    {
        var a = PlanChainRules.YearlyReview(Facts(c), today);
        if (c.YearlyReviewOn is not { } due) return new GridCell(a.State, a.Word, string.Empty, Undated);
        int days = (due.Date - today.Date).Days;
        // A review due today reads "Due". Only a past date reads "Was due". The sort is the signed
        // day count, so the most overdue comes first.
        return new GridCell(a.State, a.Word, (days < 0 ? "Was due " : "Due ") + Date(due, today), days);
    }

    /// <summary>
    /// The default value of a PlanFilter is All, the unfiltered view.
    /// </summary>
    public enum PlanFilter
    {
        All = 0,
        AssessmentsOverdue = 1,
        AssessmentsDue = 2,
        Authorisations = 3,
        Agreements = 4,
        AgreementsNotPublished = 5,
        AgreementsNotSigned = 6,
        AgreementsToFinalise = 7,
        YearlyReviews = 8,
    }
}
