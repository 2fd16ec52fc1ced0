using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Manager;
using Raldalio.Core.Time;
using Raldalio.Core;

namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// The figures the Administrator dashboard draws, worked out where they can be
    /// tested rather than in the page. The Administrator uses no other view than the
    /// organisational one, so these are the whole model: the fortnight, the order
    /// cards, the headline the cards turn into, the streams and the runs.
    /// </summary>
    public static class AdminDashboardFigures
    {
        #region Notes and panels

        /// <summary>The standing note above the runs table.</summary>
        public const string RunsNote =
            "Your organisation's recurring tasks and where each one stands. Marking one done stamps today and rolls it to its next date; overdue counts from the day it was due. A task that names a centre opens it — nothing runs from this list.";

        /// <summary>What the open cell says when it opens nothing.</summary>
        public const string NothingToOpen = "Nothing to open";

        /// <summary>
        /// These keys match the panel tiles' keys, so Cards can mark a tile selected by comparing
        /// its key with the open panel.
        /// </summary>
        public const string PanelRuns = "runs";
        public const string PanelFunding = "fund";
        public const string PanelExpiring = "auth";
        public const string PanelCredentials = "creds";

        #endregion

        #region The line under the heading

        /// <summary>"Administrator · the whole organisation · ddd d MMM yy · fortnight d MMM–d MMM, week n · direct credit week"</summary>
        public static string MetaLine(AdminDashboardDto data)
        {
            string line = "Administrator · the whole organisation · " + data.AsOf.ToString("ddd d MMM yy", NzCulture.Nz);

            if (data.FortnightStart is { } start && data.FortnightEnd is { } end)
            {
                // With no week from the server, the week is counted from the fortnight start.
                // Eight days after a Monday 4 May start (Tuesday 12 May) gives week 2, and six
                // days gives week 1.
                int week = data.WeekOfFortnight
                    ?? ((data.AsOf.Date - start.Date).Days >= 7 ? 2 : 1);

                line += $" · fortnight {start.ToString("d MMM", NzCulture.Nz)}–{end.ToString("d MMM", NzCulture.Nz)}, week {week}";

                // Direct credit week is shown only when the week worked out above equals the
                // server's pay week.
                if (week == data.PayWeek)
                {
                    line += " · direct credit week";
                }
            }
            return line;
        }

        /// <summary>
        /// The fortnight the payment cycle card shows — the processing period
        /// taking the claims for the current fortnight, e.g.
        /// "Fortnight Mon 4 May – Sun 17 May".
        /// </summary>
        public static string PayCycleFortnight(AdminDashboardDto data)
        {
            if (data.FortnightStart is not { } start || data.FortnightEnd is not { } end)
            {
                return "No processing period covers today, so the fortnight cannot be shown.";
            }
            return "Fortnight " + start.ToString("ddd d MMM", NzCulture.Nz)
                 + " – " + end.ToString("ddd d MMM", NzCulture.Nz);
        }

        /// <summary>
        /// The two weeks of the payment cycle the filter offers. A tuple per week
        /// (the week itself, its label, its span) so the page can lay them out
        /// without parsing them; with no fortnight the spans are described in words.
        /// </summary>
        public static IReadOnlyList<(int Week, string Label, string Tip)> PayCycleOptions(AdminDashboardDto data)
        {
            // Only the start is needed here. Without it the tips fall back to words.
            if (data.FortnightStart is not { } start)
            {
                return new[] { (Week: 1, Label: "Week 1", Tip: "The first week of the fortnight"), (Week: 2, Label: "Week 2", Tip: "The second week") };
            }

            // A week runs seven days inclusive, from its start to six days on. Week 2 starts seven
            // days after the fortnight start.
            static string Span(DateTime weekStart)
            {
                return weekStart.ToString("ddd d MMM", NzCulture.Nz) + " – "
                     + weekStart.AddDays(6).ToString("ddd d MMM", NzCulture.Nz);
            }

            return new[]
            {
                (Week: 1, Label: "Week 1", Tip: Span(start)),
                (Week: 2, Label: "Week 2", Tip: Span(start.AddDays(7))),
            };
        }

        #endregion

        #region The order cards

        /// <summary>
        /// The order cards: the claims to pay, the periods to invoice, the clients
        /// over their allocation, the expiring service authorisations and what is
        /// waiting on the Administrator.
        /// </summary>
        public static IReadOnlyList<AdminTile> Tiles(AdminDashboardDto d)
        {
            var tiles = new List<AdminTile>
            {
                new AdminTile("queue", Count(ReadyCount(d)), ReadyLabel(d),
                    QueueLine(d, false), false, "Open the Payments centre, the queue", "/payments?tab=queue"),
                new AdminTile("invoice", Count(d.ReadyToInvoiceRuns), "Periods ready to invoice",
                    d.ReadyToInvoiceRuns == 0
                        ? "Every generated period has been invoiced."
                        : "Generated and not yet invoiced to the funder.",
                    false, "Open the Payments centre, invoices", "/payments?tab=invoices"),
            };
            if (d.OverFunding is { } overRows)
            {
                // Single throws unless the tile builder returns exactly one tile. An empty route
                // makes this card open the over-allocation panel in place rather than navigate.
                var tile = GmDashboardFigures.OverFundingTile(overRows).Single();
                tiles.Add(new AdminTile(tile.Key, Count(tile.Number), tile.Label,
                    tile.Sub, false,
                    "Show the clients over their allocation for the period so far, in place of the schedule", string.Empty));
            }
            else if (d.OverBudgetClients is { } over)
            {
                // The quarter note is added only when some clients are over by more than a
                // quarter.
                tiles.Add(new AdminTile("overbudget", Count(over), "Clients over allocation",
                    over == 0
                        ? "Every QuavaVan client is inside this period's allocation."
                        : "QuavaVan, against this period's allocation."
                          + (d.OverBudgetByAQuarter > 0
                              ? " " + Count(d.OverBudgetByAQuarter) + " of them over by more than a quarter."
                              : ""),
                    false, "Open the Funding centre, the overview", "/funding?tab=overview"));
            }
            // The card warns only when some authorisations have already expired, not just when
            // some are ending.
            tiles.Add(new AdminTile("expiring", Count(d.ExpiringTotal), "Service authorisations expiring",
                d.ExpiringTotal == 0
                    ? "Every service authorisation is current for the next 14 days."
                    : d.ExpiringExpired > 0
                        ? $"{d.ExpiringExpired:N0} have already expired. Support delivered against an expired service authorisation cannot be claimed."
                        : "None past its end date yet. All of them end inside 14 days.",
                d.ExpiringExpired > 0, "Open the People centre, services", "/people?tab=services"));

            int waiting = d.ToDoList.Count;
            // The link title names the item count only when something is waiting.
            tiles.Add(new AdminTile("waiting", Count(waiting), "Waiting on you",
                waiting == 0
                    ? "Nothing is waiting on you."
                    : "Signed service agreements to send to the NASC.",
                false, waiting > 0 ? "Open the To do list: " + Plural(waiting, "item") : "Open the To do list", "/to-do-list"));

            return tiles;
        }

        /// <summary>
        /// The headline count: the confirmed claims once the ledger has reported
        /// them, every claim still in the queue before that.
        /// </summary>
        public static int ReadyCount(AdminDashboardDto d) => d.QueueConfirmed ?? d.QueueClaims;

        /// <summary>
        /// The headline card's label — "Claims ready to be paid" once the ledger
        /// passes have reported which claims are the ones to pay, "Claims waiting
        /// to be paid" before that.
        /// </summary>
        public static string ReadyLabel(AdminDashboardDto d) =>
            d.QueueConfirmed is not null ? "Claims ready to be paid" : "Claims waiting to be paid";

        /// <summary>
        /// The line under the queue card: what sits in the run and, when invoicing,
        /// how many periods are ready to invoice. Once the ledger passes have
        /// reported which claims are ready it speaks of confirmed and in-review;
        /// before that, the run as it stands.
        /// </summary>
        public static string QueueLine(AdminDashboardDto d, bool invoicing)
        {
            string readyToInvoice =
                !invoicing ? "" :
                d.ReadyToInvoiceRuns == 1 ? " 1 period ready to invoice." :
                " " + Count(d.ReadyToInvoiceRuns) + " periods ready to invoice.";

            // An empty queue returns before the invoice count is added, so the invoicing line then
            // says nothing about periods ready to invoice.
            if (d.QueueClaims == 0)
            {
                return "The payments queue is empty.";
            }

            if (d.QueueConfirmed is not { } confirmed)
            {
                // The page transiently shows this, while the ledger pass comes in.
                string hold = d.QueueOnHold > 0 ? Count(d.QueueOnHold) + " on hold." : null;
                // Without a hold, the leading space of the invoice phrase is trimmed so the line
                // does not start with a space.
                return invoicing
                    ? (hold != null ? hold + readyToInvoice : readyToInvoice.TrimStart())
                    : (hold != null ? hold + " The rest are ready for the next run." : "Ready for the next run.");
            }

            int inReview = d.QueueInReview ?? 0;
            // Claims that are neither confirmed, in review nor on hold are the ones still to
            // confirm. For example, 40 claims with 30 confirmed, 4 in review and 2 on hold leave 4
            // to confirm. The result can come out at zero or below, and it is only shown when
            // above zero.
            int toConfirm = d.QueueClaims - confirmed - inReview - d.QueueOnHold;
            var parts = new List<string>();
            if (toConfirm > 0)
            {
                parts.Add(Count(toConfirm) + " to confirm");
            }
            if (inReview > 0)
            {
                parts.Add(Count(inReview) + " in review");
            }
            if (d.QueueOnHold > 0)
            {
                parts.Add(Count(d.QueueOnHold) + " on hold");
            }
            string lead =
                parts.Count == 0 ? "All confirmed and ready for the next run." :
                Sentence(parts) + ".";

            return lead + readyToInvoice;
        }

        static string Sentence(List<string> parts)
        {
            string joined =
                parts.Count == 1 ? parts[0] :
                parts.Count == 2 ? parts[0] + " and " + parts[1] :
                string.Join(", ", parts.Slice(0, parts.Count - 1)) + " and " + parts[parts.Count - 1];

            // Only the first letter is raised, so later parts keep their case. With three parts
            // the result reads "4 to confirm, 2 in review and 1 on hold". It is only called with
            // at least one part.
            return char.ToUpperInvariant(joined[0]) + joined.Substring(1);
        }

        /// <summary>
        /// The cards above the panels — the same items, grouped by what they
        /// are about so each panel can name its headline once above its figures.
        /// A card whose figures have not come in yet shows as pending.
        /// </summary>
        public static IReadOnlyList<AdminTile> PanelTiles(AdminDashboardDto d, AdminDashboardPending pending = null)
        {
            // A missing pending state is treated as everything loaded.
            var p = pending ?? AdminDashboardPending.None;
            var tiles = new List<AdminTile>();

            if (d.ShowsPayments)
            {
                // A failed load also shows a pending card, but with a dash and a retry line
                // instead of figures.
                if (p.Money || p.MoneyFailed)
                {
                    tiles.Add(Pending("runs", "Claims waiting to be paid", p.MoneyFailed,
                        "Show this fortnight's direct credits"));
                }
                else
                {
                    tiles.Add(new AdminTile("runs", Count(ReadyCount(d)), ReadyLabel(d), QueueLine(d, true),
                        false, "Show this fortnight's direct credits", string.Empty));
                }
            }

            // Once the over-funding rows are present they take this card from the plain funding
            // figures, and the pending card is only shown while those rows are absent.
            if (d.ShowsFunding && d.OverFunding == null)
            {
                if (p.Money || p.MoneyFailed)
                {
                    tiles.Add(Pending("fund", "Clients overspending", p.MoneyFailed,
                        "Show the clients over their allocation for the period so far"));
                }
            }
            else if (d.OverFunding is { } overRows)
            {
                // Single throws unless the tile builder returns exactly one tile.
                var tile = GmDashboardFigures.OverFundingTile(overRows).Single();
                tiles.Add(new AdminTile("fund", Count(tile.Number), tile.Label, tile.Sub,
                    false, "Show the clients over their allocation for the period so far", string.Empty));
            }

            if (d.ShowsExpiring)
            {
                if (p.Expiring || p.ExpiringFailed)
                {
                    tiles.Add(Pending("auth", "Service authorisations expiring", p.ExpiringFailed,
                        "Show the service authorisations ending inside 14 days"));
                }
                else
                {
                    tiles.Add(new AdminTile("auth", Count(d.ExpiringTotal), "Service authorisations expiring",
                        d.ExpiringTotal == 0
                            ? "Every service authorisation is current for the next 14 days."
                            : d.ExpiringExpired > 0
                                ? $"{d.ExpiringExpired:N0} have already expired and cannot be claimed against."
                                : "All of them end inside 14 days.",
                        d.ExpiringExpired > 0, "Show the service authorisations ending inside 14 days", string.Empty));
                }
            }

            if (d.Credentials is { } credentialRows)
            {
                // Without a window from the server, the text speaks of "the expiring window"
                // rather than a number of days.
                string days = d.CredentialWindowDays is { } w ? $"{w} days" : "the expiring window";
                // Both expired and failed credentials count as gone and turn the card to a
                // warning.
                int gone = credentialRows.Count(c => c.CredentialState is "expired" or "failed");
                tiles.Add(new AdminTile("creds", Count(credentialRows.Count), "Credentials expiring",
                    credentialRows.Count == 0
                        ? $"Every required credential is current for the next {days}."
                        : gone > 0
                            ? $"{Count(gone)} have expired or failed. The rest expire inside {days}."
                            : $"All of them expire inside {days}.",
                    gone > 0, $"Show the required credentials expiring inside {days}", string.Empty));
            }

            // While the to-do list is loading or has failed, its card is the last one added, so
            // the method returns here.
            if (p.ToDoList || p.ToDoListFailed)
            {
                tiles.Add(Pending("waiting", "Waiting on you", p.ToDoListFailed, "Open the To do list", "/to-do-list"));
                return tiles;
            }

            int waiting = d.ToDoList.Count;
            tiles.Add(new AdminTile("waiting", Count(waiting), "Waiting on you",
                waiting == 0
                    ? "Nothing is waiting on you."
                    : "Agreements to send to the NASC, credentials to chase and permissions to decide.",
                false, "Open the To do list", "/to-do-list"));

            return tiles;
        }

        /// <summary>
        /// The Administrator's cards for the page: each panel card selects its
        /// panel in place; the tiles that open somewhere else keep going there.
        /// </summary>
        public static IReadOnlyList<DashCard> Cards(
            IEnumerable<AdminTile> tiles, string panel, Action<string> open) =>
            tiles.Select(tile => new DashCard
            {
                Key = tile.Key,
                Number = tile.Headline,
                Label = tile.Label,
                Sub = tile.Sub,
                Warn = tile.Warn,
                Title = tile.Title,
                Selected = tile.Route.Length == 0 && tile.Key == panel,
                Href = tile.Route.Length > 0 ? tile.Route : null,
                Open = tile.Route.Length > 0 ? null : () => open(tile.Key),
            }).ToList();

        /// <summary>The headline above a panel's own figures.</summary>
        public static string PanelTitle(string panel) => panel switch
        {
            PanelFunding => "Clients overspending",
            PanelExpiring => "Service authorisations expiring",
            PanelCredentials => "Credentials expiring",
            _ => "Direct credits",
        };

        /// <summary>The direct-credits card's line: the fortnight it covers, then what sits in its ledger.</summary>
        public static string PaymentRunsSub(AdminDashboardDto d)
        {
            int approved = d.PaymentStreams.Sum(s => s.Confirmed);
            int awaiting = d.PaymentStreams.Sum(s => s.Waiting);
            int held = d.PaymentStreams.Sum(s => s.OnHold);

            string period = d.FortnightStart is { } start && d.FortnightEnd is { } end
                ? $"Fortnight {start.ToString("d MMM", NzCulture.Nz)}–{end.ToString("d MMM", NzCulture.Nz)} · "
                : string.Empty;

            // With nothing approved, awaiting or held, the line still leads with the fortnight
            // when one is known.
            if (approved + awaiting + held == 0)
            {
                return period + "nothing waiting to be paid";
            }

            // The ready count is always listed, even at zero, so a stream with only holds reads "0
            // claims ready to be paid, 2 on hold".
            var parts = new List<string> { Plural(approved, "claim") + " ready to be paid" };
            if (awaiting > 0) { parts.Add(Count(awaiting) + " to confirm or review"); }
            if (held > 0) { parts.Add(Count(held) + " on hold"); }

            return period + string.Join(", ", parts);
        }

        #endregion

        #region Streams and runs

        /// <summary>One row per payment stream, its claims as segments: waiting to be paid, on hold, paid.</summary>
        public static IReadOnlyList<StreamRow> Streams(AdminDashboardDto d)
        {
            // The largest stream total sets the scale, and it is floored at 1 so the division
            // below never divides by zero when there are no streams or every stream is empty.
            int max = Math.Max(1, d.PaymentStreams.Select(s => s.Waiting + s.Confirmed + s.OnHold + s.Paid).DefaultIfEmpty(0).Max());

            return d.PaymentStreams.Select(s =>
            {
                // Confirmed claims count as still owed alongside the waiting ones, so both fill
                // the "waiting to be paid" segment.
                int owed = s.Waiting + s.Confirmed;

                var segments = new[]
                {
                    ("pay", owed, "waiting to be paid"),
                    ("hold", s.OnHold, "on hold"),
                    ("paid", s.Paid, "paid"),
                }
                .Where(x => x.Item2 > 0)
                .Select(x => new StreamSegment(x.Item1, x.Item2, Math.Max(1, (int)Math.Round(x.Item2 * 20.0 / max)), Count(x.Item2) + " " + x.Item3))
                .ToList();

                // What is to be done next, and where: a generated period to invoice
                // first, then confirmed claims to pay, then the queue, then the holds.
                var (action, count, warn, route) = s switch
                {
                    _ when s.ReadyToInvoice > 0 => ("Ready to invoice", s.ReadyToInvoice == 1 ? "1 period generated" : Count(s.ReadyToInvoice) + " periods generated", true, "/payments?tab=invoices"),
                    _ when s.Confirmed > 0 => ("Make the direct credit", Count(s.Confirmed) + " confirmed", false, "/payments?tab=credits"),
                    _ when s.Waiting > 0 => ("Confirm in the queue", Count(s.Waiting) + " waiting", false, "/payments?tab=queue"),
                    _ when s.OnHold > 0 => ("Clear the holds", Count(s.OnHold) + " on hold", false, "/payments?tab=queue"),
                    _ => ("Nothing waiting", string.Empty, false, "/payments?tab=queue"),
                };

                // The tab name is read after the '=' in the route. For example,
                // "/payments?tab=credits" gives "credits", shown as "Direct credits". Any route
                // without a known tab reads as "Queue".
                return new StreamRow(s.Name, s.Clients > 0 ? Plural(s.Clients, "client") : "Organisation claims",
                    segments, action, count, warn, route,
                    s.Name + ": " + action + ", on Payments › "
                    + route[(route.IndexOf('=') + 1)..] switch
                    {
                        "invoices" => "Invoices",
                        "credits" => "Direct credits",
                        _ => "Queue",
                    });
            }).ToList();
        }

        /// <summary>
        /// Only the date parts are compared, so any time of day on the end date still reads "Ends
        /// today".
        /// </summary>
        public static string EndsLabel(DateTime end, DateTime today) => end.Date switch
        {
            var d when d < today.Date => "Expired · " + Weekday(end),
            var d when d == today.Date => "Ends today",
            _ => "Ends " + Weekday(end),
        };

        /// <summary>The recurring tasks, each with how its date fell out and where it opens.</summary>
        public static IReadOnlyList<AdminRunRow> Runs(AdminDashboardDto d)
        {
            var today = d.AsOf.Date;
            // ToDictionary throws if two runs share a key, so keys are expected to be unique. The
            // rows follow the calendar's task order, and runs with no matching calendar task are
            // left out.
            var byKey = d.Runs.ToDictionary(r => r.Key);

            return ProcessingCalendar.Tasks
                .Where(t => byKey.ContainsKey(t.Key))
                .Select(t =>
                {
                    var a = byKey[t.Key];
                    // A due date in the past gives a negative count, which DueLabel reads as
                    // overdue.
                    int inDays = (a.NextDue.Date - today).Days;

                    // When the task has never been marked done, the days since last done is
                    // int.MinValue. This keeps it below any real day count.
                    return new AdminRunRow(
                        t.Key, t.Title, t.What, t.Cadence,
                        inDays, DueLabel(a.NextDue, inDays),
                        a.LastDoneOn is { } last ? last.ToStamp("ddd d MMM") : "Not recorded",
                        // A derived mark names where it came from as well as who.
                        a.Derived
                            ? Blank(string.Join(" · ", new[] { a.LastDoneFrom, a.LastDoneByName }.Where(x => !string.IsNullOrWhiteSpace(x))))
                            : a.LastDoneByName,
                        a.LastDoneOn is { } done ? (done.Date - today).Days : int.MinValue,
                        t.Opens ?? NothingToOpen,
                        t.Route,
                        a.NextCycleKey,
                        a.Derived,
                        d.CanMarkRuns);
                })
                .ToList();
        }

        /// <summary>When a recurring task falls due, read from the day's point of view.</summary>
        public static string DueLabel(DateTime due, int inDays) => inDays switch
        {
            < 0 => "Overdue · was " + Weekday(due),
            0 => "Due today",
            1 => "Due tomorrow · " + Weekday(due),
            _ => Weekday(due),
        };

        /// <summary>The table's foot note: how many have run past their due date.</summary>
        public static string TotalNote(IReadOnlyList<AdminRunRow> rows)
        {
            int overdue = rows.Count(r => r.Overdue);
            // A row counts here only when it reports itself as overdue.
            return overdue > 0 ? $"recurring tasks, {overdue} overdue" : "recurring tasks, all on schedule";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Counts use grouped digits with no decimals in the NZ culture, so 1234 reads "1,234".
        /// </summary>
        private static string Count(int n) => n.ToString("N0", NzCulture.Nz);
        private static string Blank(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
        private static string Weekday(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);
        /// <summary>
        /// Only exactly 1 takes the singular; 0 reads "0 claims".
        /// </summary>
        private static string Plural(int n, string noun) => n == 1 ? "1 " + noun : n.ToString("N0", NzCulture.Nz) + " " + noun + "s";

        /// <summary>
        /// A card whose figures have not come in yet, or did not load.
        /// </summary>
        internal static AdminTile Pending(string key, string label, bool failed, string title, string route = "") =>
            new(key, failed ? "—" : "…", label,
                failed ? "Did not load. Refresh to try again." : "Loading…", false, title, route);

        #endregion
    }
}
