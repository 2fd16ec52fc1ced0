namespace EvtaRel.UI.Manager
{
    using System.Collections.Generic;
    using System.Linq;
    using Raldalio.Application.DTOs.Manager;
    using Raldalio.Core;

    /// <summary>
    /// How the Admin Assistant's dashboard reads the two panels it can show, and the tiles that
    /// open them
    /// </summary>
    public static class AssistantDashboardFigures
    {
        /// <summary>The reports an Admin Assistant has, and so the panels one can show</summary>
        public const string PanelSend = "send";
        public const string PanelExpiring = "auth";

        /// <summary>What sits under the four tiles on every role dashboard</summary>
        public const string MetaLine = "Admin Assistant · the clients you can see";

        /// <summary>
        /// What shows where this position has reminders but no cards — a dashboard should not be
        /// a bare band when the right column is holding something all day
        /// </summary>
        public const string NoCards =
            "Nothing else is on this dashboard for your position yet. Your reminders are on the right.";

        /// <summary>
        /// Any panel key other than the send one gets the expiring title.
        /// </summary>
        public static string PanelTitle(string panel) => panel == PanelSend ?
            "Agreements to send" : "Service authorisations expiring";

        /// <summary>
        /// The tiles, in the order they read: agreements to send, then the service
        /// authorisations that run out inside fourteen days — the two things this position is
        /// paid for
        /// </summary>
        public static IReadOnlyList<AdminTile> Tiles(AssistantDashboardDto d,
            IReadOnlyList<ToDoListRow>? toSend)
        {
            var tiles = new List<AdminTile>();

            // A null list means there is no send report, so the tile is left out. An empty list
            // still shows the tile, with its all-sent line.
            if (toSend is not null)
            {
                // Rows a week old or older both make the sub-line and turn the tile's flag on. A
                // row exactly 7 days old already counts.
                var first = toSend.Count(r => r.AgeDays >= 7);
                tiles.Add(new AdminTile(PanelSend, Count(toSend.Count), "Agreements to send",
                    toSend.Count == 0 ? "Every signed agreement has gone to its NASC." :
                        first > 0 ? Count(first) + " signed more than a week ago." :
                            "All signed inside the last week.", first > 0,
                    "Show the signed agreements waiting to go to the NASC"));
            }

            // A missing expiring list leaves the tile out, while an empty one shows it as all
            // current.
            if (d.ExpiringAuthorisations is { } expiring)
            {
                tiles.Add(new AdminTile(PanelExpiring, Count(expiring.Count),
                    "Service authorisations expiring",
                    expiring.Count == 0 ? "Every service authorisation is current for the next 14 days." :
                        d.ExpiringExpired > 0 ?
                            Count(d.ExpiringExpired) + " have already expired and cannot be claimed against." :
                            "All of them end inside 14 days.",
                    d.ExpiringExpired > 0, "Show the service authorisations ending inside 14 days"));
            }

            return tiles;
        }

        /// <summary>
        /// Counts use New Zealand grouping, so 1234 reads "1,234".
        /// </summary>
        private static string Count(int n) => n.ToString("N0", NzCulture.Nz);
    }
}
