/*
 * Small holder classes that carry captured state for the card reads, so their methods can be
 * passed as method groups to LINQ queries and chart builders instead of closures. The caller
 * assigns each scope's public fields first, then hands its predicates, selectors or row builders
 * to a query, because the methods read those fields directly. The team and client hours scopes
 * turn grouped hours lines into chart bars and status counts, the check-ins scope turns weekly
 * rows into columns and axis ticks, and the property scopes turn item rows into area rows. The
 * remaining scopes filter by date or wrap API reads.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Property;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    private sealed partial class TeamHoursScope
    {
        /// <summary>
        /// Planned, rostered and worked hours are summed over planned lines only, while unplanned
        /// hours come from the other lines, so a team's percentage ignores work nobody planned.
        /// </summary>
        internal (int? Pct, DsChartBar Bar) TeamBar(IGrouping<string, ApptPeopleHoursLineDto> g)
        {
            // The group scope keeps the key and planned total so that IsTeam and PercentOfPlan can
            // be used as method groups below.
            var group = new TeamGroupScope { g = g };
            var plannedLines = group.g.Where(Selectors.IsPlannedLine).ToList();
            // Planned must be stored on the group before the chart parts are built, because
            // PercentOfPlan reads it.
            group.planned = plannedLines.Sum(Selectors.PlannedOf);
            double rostered = plannedLines.Sum(Selectors.RosteredOf);
            double worked = plannedLines.Sum(Selectors.WorkedOf);
            double unplanned = group.g.Where(Selectors.IsUnplannedLine).Sum(Selectors.UnplannedHoursOf);
            string name = group.g.Key ?? "No team";
            // Null when nothing is planned, which shows as a dash and never warns; 30 rostered of
            // 40 planned gives 75.
            int? pct = group.planned > 0d ? (int)Math.Round(100d * rostered / group.planned) : null;
            double diff = rostered - group.planned;
            // A team id is looked up only for a named group, taking the first active team with the
            // same name; without one the link opens the unfiltered hours tab.
            int? teamId = group.g.Key != null ? teams.FirstOrDefault(group.IsTeam)?.Id : null;
            string? leader = group.g.Select(Selectors.LeaderOf).FirstOrDefault(Selectors.IsNamed);
            string?[] parts =
            [
                name,
                $"{Hrs(worked)} worked, {Hrs(Math.Max(0d, rostered - worked))} still to come, {Hrs(group.planned)} planned",
                pct is int p ? $"{p}% rostered of planned" : "Nothing planned",
                unplanned > 0d ? Hrs(unplanned) + " on lines with no hours planned" : null,
            ];
            // The null unplanned part is dropped before joining, so the sentence has three or four
            // clauses and always ends with a full stop.
            string says = string.Join(". ", parts.Where(Selectors.IsPart)) + ".";
            // Plan is drawn as 100 and the other parts as percentages of it, so with nothing
            // planned there is nothing to scale and the bar is empty.
            IReadOnlyList<DsChartPart> chart = group.planned > 0d
                ? [new DsChartPart("plan", 100d, null), new DsChartPart("rost", group.PercentOfPlan(rostered), null), new DsChartPart("work", group.PercentOfPlan(worked), null)]
                : [];
            var bar = new DsChartBar(name, chart)
            {
                Sub = unplanned > 0d ? (leader ?? "No leader") + " · +" + Hrs(unplanned) + " not planned" : leader,
                End = pct is int e ? $"{e}%" : "–",
                EndSub = group.planned <= 0d ? "nothing planned" : diff < 0d ? Hrs(-diff) + " short" : Hrs(diff) + " over",
                Marker = group.planned > 0d ? 100d : null,
                Says = says,
                Opens = teamId is int id ? $"/appointments?tab=hours&team={id}" : "/appointments?tab=hours",
                Warn = pct.HasValue && pct.GetValueOrDefault() < 75,
            };
            return (pct, bar);
        }

        internal DsChartPart StatusPart((ClientHoursStatus Status, DsChartKey Chart) b)
            => new(b.Chart.Key, CountWith(b.Status), N(CountWith(b.Status)));

        internal string StatusLabel((ClientHoursStatus Status, DsChartKey Chart) b)
            => b.Chart.Label + " " + N(CountWith(b.Status));
    }

    private sealed class TeamGroupScope
    {
        public IGrouping<string, ApptPeopleHoursLineDto> g;
        public double planned;

        internal bool IsTeam(TeamListDto t) => t.IsActive && t.Name == g.Key;

        /// <summary>
        /// Capped at 150 so an overworked team cannot stretch the bar: 70 worked of 40 planned
        /// gives 175, shown as 150. The negated test also returns 0 when planned is NaN.
        /// </summary>
        internal double PercentOfPlan(double h) => !(planned > 0d) ? 0d : Math.Min(150d, 100d * h / planned);
    }

    private sealed class ClientHoursScope
    {
        public List<ApptPeopleHoursLineDto> lines;
        public DsChartKey wellKey;
        public DsChartKey shortKey;

        /// <summary>
        /// Each call scans every line, so one status may be counted several times while a legend
        /// and its parts are built.
        /// </summary>
        internal int CountWith(ClientHoursStatus s) => lines.Count(l => l.Status == s);

        /// <summary>
        /// Lines with no authorisation never get a legend entry, and neither does any status with
        /// no lines.
        /// </summary>
        internal bool IsShown((ClientHoursStatus Status, DsChartKey Chart) b)
            => b.Status != ClientHoursStatus.NoAuthorisation && CountWith(b.Status) > 0;

        internal DsChartBar ShortBar(ApptPeopleHoursLineDto l)
        {
            // DifferenceHours is negated so that a shortfall reads as a positive number of hours;
            // Value throws if it is null, so only lines with a difference may be passed here.
            double shortBy = -l.DifferenceHours.Value;
            bool wellShort = l.Status == ClientHoursStatus.WellShort;
            double planned = l.PlannedHours.GetValueOrDefault();
            // The drawn part is capped at 100 while End shows the uncapped figure, and a line with
            // no plan shows 0%.
            int pct = planned > 0d ? (int)Math.Round(100d * l.RosteredHours / planned) : 0;
            return new DsChartBar(l.Name, [new DsChartPart("plan", 100d, null), new DsChartPart(wellShort ? wellKey.Key : shortKey.Key, Math.Min(100, pct), null)])
            {
                Sub = RosterBits.Join(new[] { l.Service, l.TeamName }),
                End = $"{pct}%",
                EndSub = Hrs(shortBy) + " short",
                Marker = 100d,
                Says = $"{l.Name}, {l.Service}: {RosterTenths(shortBy)} short, {RosterTenths(l.RosteredHours)} rostered of {RosterTenths(l.PlannedHours.GetValueOrDefault())} planned. {(wellShort ? wellKey.Label : shortKey.Label)}.",
                Opens = "/appointments?tab=hours",
                Warn = wellShort,
            };
        }

        internal string LegendLabel((ClientHoursStatus Status, DsChartKey Chart) b)
            => b.Chart.Label + " " + N(CountWith(b.Status));

        internal DsChartPart StatusPart((ClientHoursStatus Status, DsChartKey Chart) b)
            => new(b.Chart.Key, CountWith(b.Status), N(CountWith(b.Status)));

        internal string PartLabel((ClientHoursStatus Status, DsChartKey Chart) b)
            => b.Chart.Label + " " + N(CountWith(b.Status));
    }

    private sealed class HistoryScope
    {
        public IRaldalioApiClient api;
        public List<ApptHistoryRowDto> rows;

        /// <summary>
        /// Only the first page of 50 rows is read.
        /// </summary>
        internal Task<List<ApptHistoryRowDto>> FirstPage() => api.GetApptHistoryPageAsync(1, 50, null);

        internal int CountIn(ChangeArea a) => rows.Count(x => x.Area == a);
    }

    private sealed class VisitScope
    {
        public DateTime visit;

        internal bool IsNew(ToDoListRow r) => ToDoListRows.IsNew(r, visit);
    }

    private sealed class SubmittedScope
    {
        public DateTime from;

        /// <summary>
        /// Value throws for a form with no submission time, so only submitted forms may be tested.
        /// </summary>
        internal bool IsThisPeriod(FormListRowDto f) => f.SubmittedAt.Value >= from;

        /// <summary>
        /// The prior period covers the 30 days just before from, including its start but excluding
        /// from itself.
        /// </summary>
        internal bool IsPriorPeriod(FormListRowDto f)
            => f.SubmittedAt.Value >= from.AddDays(-30d) && f.SubmittedAt.Value < from;
    }

    private sealed class PeriodScope
    {
        public DateTime from;
        public DateTime now;
    }

    private sealed class ReadScope<T> where T : class
    {
        public Func<Task<T>> read;

        /// <summary>
        /// Awaiting and returning as object lets reads of different result types share one return
        /// type.
        /// </summary>
        internal async Task<object> ReadAsync() => await read();
    }

    private sealed class CheckInsScope
    {
        public CheckInsChartDto data;
        public List<CheckInsWeekRowDto> rows;
        public List<(DateTime Week, int OnTime, int Late, int Missed)> perWeek;
        public int top;
        public int step;

        /// <summary>
        /// Week i starts i times seven days after the chart's start.
        /// </summary>
        internal DateTime WeekStart(int i) => data.From.AddDays(7 * i);

        internal (DateTime Week, int OnTime, int Late, int Missed) WeekTotals(DateTime w)
        {
            // Rows are matched on the date part only, so a time of day on either side does not
            // split a week.
            var week = rows.Where(r => r.WeekFrom.Date == w.Date).ToList();
            return (w, week.Sum(r => r.OnTime), week.Sum(r => r.Late), week.Sum(r => r.Missed));
        }

        internal DsChartColumn WeekColumn((DateTime Week, int OnTime, int Late, int Missed) w, int i)
        {
            int total = w.OnTime + w.Late + w.Missed;
            // Late check-ins count as checked in: 8 on time, 1 late and 1 missed passes 9 of 10 to
            // Percent. The stacked column draws only late and missed.
            int? pct = total != 0 ? TrendRules.Percent(w.OnTime + w.Late, total) : null;
            // The first column and any column starting a new month show day and month; the rest
            // show just the day. perWeek must be in the same order as the column index.
            string label = i != 0 && w.Week.Month == perWeek[i - 1].Week.Month ? w.Week.Day.ToString() : w.Week.ToString("d MMM");
            return new DsChartColumn(label, [new DsChartPart(CheckInLateKey.Key, w.Late, N(w.Late)), new DsChartPart(CheckInMissedKey.Key, w.Missed, N(w.Missed))])
            {
                Cap = pct is int p ? $"{p}%" : "–",
                Says = total == 0
                    ? "Week from " + Day(w.Week) + ": no shift asked for a check-in."
                    : $"Week from {Day(w.Week)}: {Plural(total, "shift", "shifts")} asked for a check-in, {N(w.OnTime)} on time, {N(w.Late)} late, {N(w.Missed)} missed, {pct}% checked in.",
                Opens = "/appointments?review=team",
            };
        }

        /// <summary>
        /// Integer division: with top 23, a step of 5 gives 4 ticks and fits, while a step of 2
        /// gives 11 and does not.
        /// </summary>
        internal bool FitsSteps(int x) => top / x <= 5;

        internal double Tick(int i) => i * step;
    }

    private sealed class AttentionScope
    {
        public bool fleet;
        public PropertyIndex index;

        /// <summary>
        /// In fleet mode only the vehicle dates group is shown; otherwise every attention item is.
        /// </summary>
        internal bool IsShown(PropertyAttentionDto a) => !fleet || a.Group == "Vehicle dates";

        internal AreaRow Row(PropertyAttentionDto a)
        {
            var item = index.Item(a.ItemId);
            // An item missing from the index is still listed under a generic name, and an error
            // tone marks the row.
            return new AreaRow(item is not null ? index.KindName(item) + " " + item.Ident : "An item", a.Need + " · " + a.When, a.Tone == "error");
        }
    }

    private sealed class StatusScope
    {
        public PropertyStatus status;
        public PropertyIndex index;
        public int offices;

        internal bool HasStatus(PropertyItemRowDto i) => i.Status == status;

        internal bool IsStaying(PropertyItemRowDto i) => index.Leaving(i) == null;

        internal AreaRow HeldRow(PropertyItemRowDto i)
        {
            string name = index.KindName(i) + " " + i.Ident;
            string heldBy = index.HeldBy(i);
            string since = i.Since is DateTime d ? " · since " + Day(d) : "";
            string leaving = index.Leaving(i);
            // Items that are leaving have the leaving line appended and are flagged.
            return new AreaRow(name, heldBy + since + (leaving != null ? " · " + PropertyIndex.LeavingLine(leaving) : ""), index.Leaving(i) != null);
        }

        /// <summary>
        /// With more than one office the count is split by office, ordered by the office ordering
        /// in descending order; with one office only the total is shown.
        /// </summary>
        internal AreaRow StoreRow(IGrouping<string, PropertyItemRowDto> g)
            => new AreaRow(g.Key, N(g.Count()) + " in store" + (offices > 1 ? " · " + string.Join(", ", g.GroupBy(Selectors.OfficeIdOf).OrderByDescending(Selectors.OfficeOrder).Select(OfficeCount)) : ""), false);

        internal string OfficeCount(IGrouping<int?, PropertyItemRowDto> o)
            => N(o.Count()) + " " + (!o.Key.HasValue ? "with no office" : "at " + index.OfficeName(o.Key));
    }

    private sealed class BookingsScope
    {
        public IRaldalioApiClient api;
        public List<PropertyBookingDto> live;

        internal Task<List<PropertyBookingDto>> TodaysBookings() => api.GetPropertyBookingsAsync(Today, Today.AddDays(1d));

        /// <summary>
        /// A car is free when no booking that is still live names it; with no live bookings every
        /// car is free.
        /// </summary>
        internal bool IsFree(PropertyItemRowDto c) => live.All(b => b.CarItemId != c.Id);
    }

    private sealed class PersonScope
    {
        public IRaldalioApiClient api;
        public int me;

        internal Task<PropertyPersonCardDto> PersonCard() => api.GetPropertyPersonCardAsync(me);
    }

    private sealed partial class RoutinesScope
    {
        public RoutinesDoneChartDto data;
    }
}
