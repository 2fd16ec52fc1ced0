using System;
using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// "A community or supported living pool went over" as ONE To do list row, shown to the
    /// manager of the pool's WEEK. It is a factory, not a component: it only turns the report
    /// row into a To do list row.
    /// <para>
    /// The key is the week, not the roster row, so re-rostering the week does not duplicate it.
    /// </para></summary>
    public static class PoolToDoListRows
    {
        public const string Kind = "residentialpool";
        public const string What = "Hours over the pool";
        public const string Tile = "Residential hours";

        public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
        {
            // A pool row with no end date is keyed and labelled as today's week, so two such rows
            // on one day share a key.
            DateTime week = (dto.EndsOn ?? today).Date;
            // The week counts as late from its own day onward, so a week ending today is already
            // late.
            bool late = week <= today.Date;
            // Week, site and client make the key; a null site prints as nothing, giving
            // "residentialpool::42:20250101"-style keys for site-less rows.
            string key = $"{Kind}:{dto.PoolSiteId}:{dto.ClientId}:{week:yyyyMMdd}";
            // Without a site the row opens the residential list rather than a site page.
            string open = dto.PoolSiteId is null ? "/residential?in=1"
                : EvtaRel.UI.Residential.ResidentialCentre.SiteUrl(dto.PoolSiteId.Value, false);
            return new ToDoListRow(
                key,
                What,
                dto.ClientId,
                dto.ClientName,
                dto.ServiceName ?? string.Empty,
                dto.TeamIds,
                $"{Pool(dto)} · week of {week:ddd d MMM}",
                Sub(dto),
                dto.ServiceName ?? "Residential",
                dto.SubmittedOn,
                Raldalio.Client.Funding.FundingText.Stamp(dto.SubmittedOn),
                Why(week, today),
                age,
                ToDoListRows.AgeLabel(age, late),
                late,
                open,
                null, null, "Client", null, true, dto.SubmittedOn,
                null, null, null, null, null, null, null,
                null, null, null, null, null, null, null,
                null, null, null, null, null, null, null);
        }

        /// Which roster is over, for the row and the drawer.
        public static string Pool(ManagerToDoListRowDto dto) =>
            dto.ClientId != 0 ? "Own staff, " + (dto.PoolRatio ?? "own")
            : "Site pool";

        /// Rostered against funded, worked out here so the staffing panel and this row print
        /// the same subtitle.
        public static string Sub(ManagerToDoListRowDto dto)
        {
            double funded = dto.PoolFundedHours ?? 0;
            double rostered = dto.PoolRosteredHours ?? 0;
            // Missing hours count as zero, so funded null and rostered 40 prints "Rostered 40 h of
            // 0 h, 40 h over".
            return $"Rostered {Hours(rostered)} of {Hours(funded)}, {Hours(rostered - funded)} over";
        }

        /// Whether the week has started decides the advice. Worded here and nowhere else.
        public static string Why(DateTime week, DateTime today) =>
            week <= today.Date
                ? "This week's roster uses more hours than are funded. Take shifts off, or check the hours funded in Staffing."
                : "That week's roster uses more hours than are funded. Change it before the week starts, or check the hours funded in Staffing.";

        /// <summary>
        /// Rounds to one place and drops a trailing zero: 37.96 prints "38 h", 37.44 prints "37.4
        /// h".
        /// </summary>
        private static string Hours(double h) => $"{Math.Round(h, 1):0.#} h";
    }
}
