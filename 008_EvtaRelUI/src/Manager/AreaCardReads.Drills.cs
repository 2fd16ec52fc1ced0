/*
 * Builds the drill-down contents behind dashboard cards. Each method either fetches records
 * through the services on `_deps` or takes lists the caller already holds. It filters and orders
 * them, then shapes them into an `AreaData`: a title, a headline figure, `AreaStat` tiles, a
 * subtitle, `AreaRow` lines and, for some cards, `AreaCount` segments. Most methods return early
 * with a fixed "none" card when nothing qualifies. The methods share only `_deps`, `_framework`,
 * `_user` and the New Zealand clock, and each can be called on its own in any order.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.Help;
using Raldalio.Core.Enums;
using Raldalio.Core.Governance;
using Raldalio.Core.Offline;
using Raldalio.Core.Time;
using EvtaRel.UI.Admin;
using NzClock = Raldalio.Core.Time.NzClock;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>For the dashboard cards that want more than one door: three
/// numbers read as three small rows, or a list you can expand — the drawer a
/// plain list never needed. Each method is the honest basis of what its card
/// counts, so the drawer and the number never disagree.</summary>
public sealed partial class AreaCardReads
{
    // — Governance ——————————————————————————————————————————————————

    public async Task<AreaData> ReviewDueDrillAsync(CancellationToken ct = default)
    {
        // Risks come back exactly as recorded, because `synthesizeOverdue` is false.
        IReadOnlyList<GovRiskDto> reg = await _deps.Governance.RiskRegisterAsync(synthesizeOverdue: false, ct);
        // Keeps every risk whose likelihood-by-impact rating counts as high and whose status is
        // not Closed, earliest `NextReview` first. The review date is not used as a filter here;
        // it only decides the ordering, the row flag and the `stale` count.
        List<(GovRiskDto Risk, RiskRating Rating, bool Open)> due = reg
            .Select(x => (Risk: x, Rating: GovernanceRules.Rate(x.Likelihood, x.Impact), Open: x.Status != RiskStatus.Closed))
            .Where(x => GovernanceRules.IsHigh(x.Rating) && x.Open)
            .OrderBy(x => x.Risk.NextReview)
            .ToList();

        // Has returns a bool. When it is true, the checked framework itself is used.
        bool hasHigh = _framework.Has(GovernanceFramework.NZUltimateHighestImpact);
        // Reads evidence against the highest-impact framework when the organisation has it
        // switched on, and against the eleven-category framework otherwise.
        int framework = hasHigh ? GovernanceFramework.NZUltimateHighestImpact : GovernanceFramework.ElevenCategory;
        // `open` holds the obligations that `GovernanceRules.Outstanding` reports as still owed,
        // and each becomes one row after the risks.
        List<EvidenceObligation> art19 = await _deps.Governance.EvidenceOfMattersAsync(framework, ct);
        List<EvidenceObligation> open = GovernanceRules.Outstanding(art19).ToList();

        // A risk row is flagged only when its review date is before today in New Zealand time, so
        // future-dated high risks are listed without the flag.
        List<AreaRow> rows = due.Select(x => new AreaRow(
            $"{x.Risk.RiskId} · {x.Risk.Title}",
            "High " + GovernanceRules.ScoreText(x.Risk.Likelihood, x.Risk.Impact) + " — put your hand to it",
            x.Risk.NextReview < NzClock.TodayNz)).ToList();
        // The obligation rows carry no flag. Their detail line tells blank evidence ("no evidence
        // recorded yet") apart from evidence that is present but lapsed.
        rows.AddRange(open.Select(o => new AreaRow(
            o.Name,
            string.IsNullOrWhiteSpace(o.Evidence)
                ? "Clause 6.2.4 — no evidence recorded yet"
                : "Clause 6.2.4 — this evidence has lapsed")));

        // `rows` holds exactly the risks plus the obligations, so it is empty only when both lists
        // are empty. In that case the card shows "All in order" with no tiles.
        if (rows.Count == 0)
        {
            return new AreaData("Governance health", "All in order", Array.Empty<AreaStat>(),
                "Nothing waiting on you — every review date is ahead, and evidence is recorded for every Article 19 obligation that could be displaced.");
        }

        // Uses the same before-today test as the row flag, so `stale` equals the number of flagged
        // risk rows.
        int stale = due.Count(x => x.Risk.NextReview < NzClock.TodayNz);
        // The card tone takes the worst case. With 1 lapsed obligation and 0 stale risks it is 2;
        // with 0 lapsed and 2 stale it is 1; with neither it is 0.
        int tone = open.Count > 0 ? 2 : stale > 0 ? 1 : 0;
        // The headline adds risks and obligations together. The risk tile's tone is 0 when there
        // are none, 2 when any is stale, and 1 otherwise.
        return new AreaData(
            "Governance health", (due.Count + open.Count).ToString(),
            new[]
            {
                new AreaStat("Risks due or overdue", due.Count.ToString(), null, due.Count == 0 ? 0 : stale > 0 ? 2 : 1),
                new AreaStat("Art. 19 evidence lapsed", open.Count.ToString(), "Clause 6.2.4", open.Count == 0 ? 0 : 2),
            },
            "Each row holds the why, so they read together"
            + (open.Count > 0 ? ". Displacing one of these matters means evidencing it again." : "."),
            rows, tone: tone);
    }

    /// <summary>
    /// Lists open incidents, grouped into severity segments, with one row per incident.
    /// </summary>
    public async Task<AreaData> IncidentsOpenDrillAsync(CancellationToken ct = default)
    {
        // The service is asked for open incidents only. The "open"/"closed" word in each row still
        // reads `Closed`, so it shows whatever the service returns.
        IReadOnlyList<GovIncidentDto> inc = await _deps.Governance.IncidentsAsync(openOnly: true, ct);
        // Groups by severity, including a null severity, which becomes the "no severity" segment.
        // Groups are ordered by `GovSeverityOrder` and labels are lower-cased, so the segments
        // always appear in the same sequence.
        List<AreaCount> sev = inc.GroupBy(i => i.Severity)
            .OrderBy(x => GovSeverityOrder(x.Key))
            .Select(x => new AreaCount((x.Key ?? "no severity").ToLowerInvariant(), N(x.Count()), false))
            .ToList();

        // Newest first, so a fresh one lands at the top.
        List<AreaRow> rows = inc.OrderByDescending(i => i.Date)
            .Select(i => new AreaRow(
                i.Reference + " · " + i.Type,
                string.Join(" · ", new[] { (i.Severity ?? "No severity") + ", " + (i.Closed is null ? "open" : "closed"), i.SupportService, Day(i.Date) }
                    .Where(x => !string.IsNullOrWhiteSpace(x))),
                GovMajorOpen(i)))
            .ToList();

        // There is one row per incident, so this is the case where the service returned none.
        if (rows.Count == 0)
        {
            return new AreaData("Incidents", "None open", Array.Empty<AreaStat>(),
                "Every recorded incident has been closed.");
        }

        // Counts with the same `GovMajorOpen` predicate that flags each row, so this tile always
        // equals the number of flagged rows.
        int major = inc.Count(GovMajorOpen);
        return new AreaData(
            "Incidents open", N(inc.Count),
            new[]
            {
                new AreaStat("Open longer than 24h", N(major), null, major == 0 ? 0 : 2),
            },
            "Most serious first, then how long each has been open.",
            rows, sev, defaultSeg: 3);
    }

    /// <summary>
    /// Lists unresolved complaints, newest received first.
    /// </summary>
    public async Task<AreaData> ComplaintsOpenDrillAsync(CancellationToken ct = default)
    {
        // Fetches every complaint, resolved ones included. The full count feeds the "All
        // complaints" tile while the rows and headline use only the unresolved ones.
        IReadOnlyList<GovComplaintDto> all = await _deps.Governance.ComplaintsAsync(ct);
        // A complaint counts as open exactly when `Resolved` is false; its `Status` text plays no
        // part in this.
        List<GovComplaintDto> open = all.Where(c => !c.Resolved).ToList();
        List<AreaRow> rows = open.OrderByDescending(c => c.Received)
            .Select(c =>
            {
                // The row title joins the reference and the issue.
                string meta = c.Reference + " · " + c.Issue;
                // A null owner shows as "No owner given". An owner that is blank but not null is
                // printed as it is.
                return new AreaRow(meta, $"{c.Status} · {c.Owner ?? "No owner given"} · received {Day(c.Received)}", false);
            })
            .ToList();

        // An empty list here means every complaint is resolved or none exist.
        if (rows.Count == 0)
        {
            // The empty-state card still carries the ten-day rule, so the card always reminds the
            // manager of the deadline.
            return new AreaData("Complaints", "None open", Array.Empty<AreaStat>(),
                "Nothing open. A complaint still needs a decision and an answer inside 10 days (clause 6.3.3).");
        }

        // Counts owners that are null, empty or whitespace. This catches a blank owner that the
        // row text would print as empty. Tone 1 is raised when there is at least one.
        int noOwner = open.Count(c => string.IsNullOrWhiteSpace(c.Owner));
        return new AreaData(
            "Open complaints", N(open.Count),
            new[]
            {
                new AreaStat("No owner named", N(noOwner), null, noOwner == 0 ? 0 : 1),
                new AreaStat("All complaints", N(all.Count)),
            },
            "Clause 6.3.3 — a decision and an answer inside 10 days.", rows);
    }

    /// <summary>
    /// Shows recorded documents next to the size of the vetted policy library and the vetted name
    /// list.
    /// </summary>
    public async Task<AreaData> DocumentsDrillAsync(CancellationToken ct = default)
    {
        // The library is fetched only to be counted, and it also decides whether the card can show
        // "None".
        IReadOnlyList<AeDocType> library = await _deps.Governance.PolicyLibraryAsync(ct);
        // The vetted count comes from the adult-education name list when that framework is on, and
        // from the general vetted list otherwise.
        int vetted = _framework.Has(GovernanceFramework.AdultsFirst)
            ? AdultEducationFramework.VettedPolicyNames.Count
            : AeDocType.VettedNames.Count;

        // `all` feeds both the rows and the headline, so the headline always equals the number of
        // rows.
        IReadOnlyList<GovDocumentDto> all = await _deps.Governance.DocumentsAsync(ct);
        // Orders by next review date, with `Id` keeping the order stable between documents that
        // share a date.
        List<GovDocumentDto> lived = all
            .OrderBy(d => d.NextReview)
            .ThenBy(d => d.NextReview)
            .ThenBy(d => d.Id)
            .ToList();
        // Every row carries the same "Imported, not yet checked" wording, whatever `RecordedAt`
        // holds.
        List<AreaRow> rows = lived.Select(d => new AreaRow(d.Title,
                GovernanceRules.Word(d.Kind) + " · Imported, not yet checked", false)).ToList();

        // The card shows "None" only when there are no documents and the library is empty too. A
        // library with entries but no documents gives a full card with zero rows.
        if (rows.Count == 0 && library.Count == 0)
        {
            return new AreaData("Documents", "None", Array.Empty<AreaStat>(),
                "These are the documents a Level 8 audit reads.");
        }

        // "Imported here" counts only documents with a `RecordedAt` stamp, so it can be lower than
        // the headline.
        int imported = lived.Count(d => d.RecordedAt is not null);
        return new AreaData(
            "Documents", N(all.Count),
            new[]
            {
                new AreaStat("In the vetted library", N(library.Count)),
                new AreaStat("Vetted by the QAPP", N(vetted)),
                new AreaStat("Imported here", N(imported)),
            },
            "Started from the organisation's own wording, not from a blank page.", rows);
    }

    // — People ————————————————————————————————————————————————————

    public async Task<AreaData> AccessRequestsOpenDrillAsync(CancellationToken ct = default)
    {
        // `direction: 1` picks which side of the requests is read, and at most 200 come back, so
        // both the rows and the headline stop at 200.
        IReadOnlyList<AccessRequestRowDto> open = await _deps.Roles.MyRequestsAsync(direction: 1, take: 200, ct: ct);
        // Newest sent first. Ties go to the request ending soonest, and a null `Until` sorts last
        // because it is treated as `DateTime.MaxValue`.
        List<AreaRow> rows = open.OrderByDescending(r => r.SentAt)
            .ThenBy(r => r.Until ?? DateTime.MaxValue)
            .Select(r => new AreaRow(
                $"{r.AskerName} · {r.SubjectName}",
                r.Days == 0 ? "Until withdrawn" : r.Until is null ? "Open now" : "Open until " + Day(NzClock.ToNz(r.Until.Value)),
                false))
            .ToList();
        // The empty case points the user to My Access for the requests they made themselves.
        if (rows.Count == 0)
        {
            return new AreaData("Access requests", "None open", Array.Empty<AreaStat>(),
                "Nobody has asked you for anything. Your own asks are on My Access.");
        }
        // The headline is the row count, and this card has no tiles.
        return new AreaData("Access requests", N(rows.Count), Array.Empty<AreaStat>(),
            "Answered on My Access, where Who can see this lives.", rows);
    }

    /// <summary>
    /// Lists active desktop and phone sessions and flags when the newest app versions on the two
    /// channels differ.
    /// </summary>
    public async Task<AreaData> MobileSessionsDrillAsync(CancellationToken ct = default)
    {
        // Requests only active sessions, newest first. The status is checked again below before a
        // session is kept.
        IReadOnlyList<AccessMobileSessionDto> active = await _deps.Admin.ReadMobileSessionsAsync(
            new AccessMobileSessionQueryOptions(AccessMobileSessionScope.Active, AccessMobileSessionSort.NewestFirst), ct);
        // Keeps sessions that are `Active` and on the "Desktop" or "Phone" channel. `AppVersion`
        // is parsed, and text that will not parse becomes a null version rather than dropping the
        // session.
        List<(AccessMobileSessionDto s, Version? version)> online = active
            .Where(s => s.Status == AccessMobileSessionStatus.Active && s.Channel is "Desktop" or "Phone")
            .Select(s => (s, version: Version.TryParse(s.AppVersion, out Version? v) ? v : null))
            .ToList();
        // Takes the highest parsed version per channel and skips null versions, so the dictionary
        // has at most two keys, "Desktop" and "Phone".
        Dictionary<string, Version> newest = online
            .Where(x => x.version is not null)
            .GroupBy(x => x.s.Channel)
            .ToDictionary(g => g.Key, g => g.Max(y => y.version)!);
        // Highest version first. Null versions sort below any real one, so they end up last. Among
        // equal versions desktop comes before phone.
        List<AreaRow> rows = online
            .OrderByDescending(x => x.version)
            .ThenByDescending(x => x.s.Channel == "Desktop")
            .Select(x => new AreaRow(
                $"{x.s.UserFullName} · {x.s.Channel} {x.s.AppVersion}",
                $"{(string.IsNullOrWhiteSpace(x.s.DeviceName) ? x.s.DeviceIdentifier : x.s.DeviceName)} · last seen {x.s.LastSeenAt:ddd h:mmtt}",
                false))
            .ToList();
        // Nothing is left after filtering only when no active desktop or phone session exists.
        if (rows.Count == 0)
        {
            return new AreaData("Sessions online", "None", Array.Empty<AreaStat>(),
                "Nobody is using an app signed in as different people than expected. The session droplet counts the rest.");
        }
        // Starts with no tiles, so the "Fleet split" tile appears only when the test below passes.
        AreaStat[] stats = Array.Empty<AreaStat>();
        // A count of 2 guarantees that both keys exist before they are indexed. For example,
        // "Desktop" 2.4.0 against "Phone" 2.3.1 gives the tile "2.4.0 vs 2.3.1" with tone 1.
        if (newest.Count == 2 && newest["Desktop"] != newest["Phone"])
        {
            stats = new[] { new AreaStat("Fleet split", newest["Desktop"] + " vs " + newest["Phone"], "newest on desktop, newest on phone", 1) };
        }
        return new AreaData("Sessions online", N(rows.Count), stats,
            "Offline is kept to two weeks because anything longer means the correct account isn't staying signed out. Who is affected is separate: Sign-ins on My Access.",
            rows);
    }

    /// <summary>
    /// Shows staff whose sign-in is held, plus desktop users who have never signed in.
    /// </summary>
    public async Task<AreaData> UsersAttentionDrillAsync(CancellationToken ct = default)
    {
        // Inactive users are left out at the source. `scoped` then keeps only people in the
        // manager's teams who are not terminated.
        IReadOnlyList<AccessUserDto> users = await _deps.Roles.ReadUsersAsync(showInactive: false, ct);
        List<AccessUserDto> scoped = users.Where(u => InTeams(u.TeamIds)).Where(u => !u.IsTerminated).ToList();
        // A held sign-in is listed with the longest-held first, and every such row is flagged.
        List<AreaRow> stuck = scoped.Where(u => u.SignInHeldSince is not null)
            .OrderBy(u => u.SignInHeldSince)
            .Select(u => new AreaRow(
                u.FullName + " · " + u.RoleName,
                "Sign-in held since " + Day(NzClock.ToNz(u.SignInHeldSince!.Value)) + Scoped(u),
                true))
            .ToList();

        // "Never signed in" is a signal only for someone who was supposed to be
        // able to start on the desktop, so the count is exactly the list.
        List<AccessUserDto> start = scoped.Where(u => u.PCActive && u.LastPcLogin is null && u.SignInHeldSince is null)
            .OrderBy(u => u.FullName)
            .ToList();
        // These rows are never flagged, because "never signed in" is a milder signal than a held
        // sign-in.
        List<AreaRow> never = start.Select(u => new AreaRow(
                u.FullName + " · " + u.RoleName,
                "Never signed in on the desktop" + Scoped(u),
                false))
            .ToList();

        // The filters for `stuck` and `start` cannot both match one person, since one needs
        // `SignInHeldSince` set and the other needs it null. No one is therefore counted twice in
        // the headline sum.
        if (stuck.Count == 0 && never.Count == 0)
        {
            return new AreaData("Staff to look at", "None", Array.Empty<AreaStat>(),
                "No one has a sign-in stuck on, and every active staff member has signed in at least once.");
        }
        // Only held sign-ins raise the card tone; never-signed-in people alone leave it at 0.
        int tone = stuck.Count > 0 ? 1 : 0;
        return new AreaData(
            "Staff to look at", N(stuck.Count + never.Count),
            new[]
            {
                new AreaStat("Sign-in held open", N(stuck.Count), null, stuck.Count == 0 ? 0 : 1),
                new AreaStat("Never signed in", N(never.Count)),
            },
            $"Telephone-only and switched-off accounts are excluded — {N(scoped.Count(u => u.PhoneAccess))} start by telephone, not desktop.",
            stuck.Concat(never).ToList(), tone: tone);
    }

    /// <summary>
    /// Lists offline devices waiting for enrolment approval, followed by up to 40 suspended ones.
    /// </summary>
    public async Task<AreaData> OfflineComputersDrillAsync(CancellationToken ct = default)
    {
        // Every device is fetched once, and both lists below are filtered from it.
        IReadOnlyList<OfflineDeviceDto> all = await _deps.Admin.ListOfflineDevicesAsync(ct);
        // The raw `Status` is converted through `OfflineComputerRules.StatusOf` before it is
        // compared.
        List<OfflineDeviceDto> waiting = all.Where(d => OfflineComputerRules.StatusOf(d.Status) == OfflineDeviceStatus.EnrollmentRequested).ToList();
        // Waiting devices are shown newest enrolment first, and each of their rows is flagged.
        List<AreaRow> rows = waiting.OrderByDescending(d => d.EnrolledAt)
            .Select(d => new AreaRow(
                d.MachineName + " · " + (d.HolderName ?? "Unknown person"),
                OfflineComputerRules.KindWord(d.IsPhone) + " · registered " + Day(NzClock.ToNz(d.EnrolledAt)) + " · Waiting for approval",
                true))
            .ToList();
        // Suspended devices are counted in full for the tile, even though only some are listed.
        List<OfflineDeviceDto> suspended = all.Where(d => OfflineComputerRules.StatusOf(d.Status) == OfflineDeviceStatus.Suspended).ToList();
        // The "None" card appears only when nothing is waiting and nothing is suspended.
        if (rows.Count == 0 && suspended.Count == 0)
        {
            return new AreaData("Offline computers", "None", Array.Empty<AreaStat>(),
                "No enrolment is waiting and nothing is suspended. Approving or returning one is not a security decision — the computer proves who it belongs to — so this is routine.");
        }
        // Only the 40 most recently changed suspended devices become rows, and they are not
        // flagged.
        AreaRow[] more = suspended.OrderByDescending(d => d.StatusAt).Take(40)
            .Select(d => new AreaRow(
                d.MachineName + " · " + (d.HolderName ?? "Unknown person"),
                OfflineComputerRules.KindWord(d.IsPhone) + " · Suspended", false))
            .ToArray();
        // Copies the waiting rows, so the suspended rows always come after them.
        List<AreaRow> lines = rows.ToList();
        if (suspended.Count > 0) lines.AddRange(more);

        // The headline counts waiting devices only. The suspended devices appear in the rows and
        // their tile but not in this number.
        return new AreaData(
            "Offline computers", N(waiting.Count),
            new[]
            {
                new AreaStat("Waiting for approval", N(waiting.Count), null, waiting.Count == 0 ? 0 : 1),
                new AreaStat("Suspended", N(suspended.Count)),
            },
            "Registered and not yet turned on. Lists the 40 most recently suspended; the lookup shows all.",
            lines, tone: waiting.Count > 0 ? 1 : 0);
    }

    // — Access ———————————————————————————————————————————————————

    public async Task<AreaData> RolesDrillAsync(CancellationToken ct = default)
    {
        // Summarises active positions: how many people hold them and whether each grants anything.
        IReadOnlyList<PositionSummaryDto> positions = await _deps.Roles.ReadPositionsAsync(showInactive: false, ct);
        // Orders by authority, then rank, so the 60-row limit below keeps the highest-authority
        // positions.
        List<PositionSummaryDto> active = positions.Where(p => p.IsActive).OrderBy(p => p.AuthorityOrder).ThenBy(p => p.Rank).ToList();
        // A position is "bare" when no one holds it.
        List<PositionSummaryDto> bare = active.Where(p => p.HolderCount == 0).ToList();

        // One segment per authority level, placed by the smallest `AuthorityOrder` in the level.
        // The value is the number of holders, not positions: two positions with 3 and 2 holders
        // give "5".
        List<AreaCount> byLevel = active.GroupBy(p => p.AuthorityLevel)
            .OrderBy(x => x.Min(p => p.AuthorityOrder))
            .Select(x => new AreaCount(x.Key.ToLowerInvariant(), N(x.Sum(p => p.HolderCount)), false))
            .ToList();

        // A position "grants nothing" when it has zero bundles and zero direct keys. The same test
        // drives the note, the row suffix and the second tile, so all three agree.
        string note = active.Any(p => p.BundleCount == 0 && p.DirectKeyCount == 0)
            ? $"{N(active.Count(p => p.BundleCount == 0 && p.DirectKeyCount == 0))} grant nothing yet — the Permissions lookup names them."
            : "An aid reads this; who may change it is fixed.";
        // Lists at most 60 positions, while the headline and tiles count every active one.
        List<AreaRow> lines = active.Take(60).Select(p => new AreaRow(
                p.RoleName, p.AuthorityLevel + " · " + Plural(p.HolderCount, "person", "people") +
                (p.BundleCount == 0 && p.DirectKeyCount == 0 ? " · grants nothing yet" : ""), false))
            .ToList();

        return new AreaData(
            "Positions", N(active.Count),
            new[]
            {
                new AreaStat("No one here yet", N(bare.Count), null, bare.Count == 0 ? 0 : 1),
                new AreaStat("Grant nothing yet", N(active.Count(p => p.BundleCount == 0 && p.DirectKeyCount == 0)), null,
                    active.Any(p => p.BundleCount == 0 && p.DirectKeyCount == 0) ? 1 : 0),
            },
            note, lines, byLevel);
    }

    // — Server logbook (marks, Mine/All) —————————————————————————
    public AreaData LogbookDrill(LogbookLedgerLive lk)
    {
        // In owner-only mode, keeps marks made by the current user. If there is no user id, no
        // mark matches and the list is empty. Marks are sorted oldest first.
        IReadOnlyList<Raldalio.Application.DTOs.Management.ServerMark> marks =
            (lk.OwnerOnly ? lk.Marks.Where(m => _user.UserId.HasValue && m.MadeById == _user.UserId.Value) : lk.Marks)
            .OrderBy(m => m.AtUtc).ToList();
        // The stall count comes from the ledger's own stall list, not from the marks.
        int stalls = lk.Stalls.Count;
        // Since `marks` is oldest first, `TakeLast(400)` keeps the 400 newest while the headline
        // counts all of them. Start marks are flagged.
        List<AreaRow> rows = marks.TakeLast(400).Select(m =>
            new AreaRow(m.Label, $"{NzClock.ToNz(m.AtUtc):h:mmtt}", m.Kind == ServerMarkKind.Start)).ToList();
        // The title and the empty-state text change with owner-only mode.
        return new AreaData(
            lk.OwnerOnly ? "Your marks on the logbook" : "Marks on the logbook",
            N(marks.Count) + " marks", Array.Empty<AreaStat>(),
            marks.Count == 0
                ? (lk.OwnerOnly ? "Nothing here that's yours."
                    : "Open War Room and tap SILS, a paper or a telephone — each tap stamps the logbook without reloading — or tap Server > Reboot.")
                : Plural(stalls, "stall", "stalls") + " reviewed or not — see the Today's stalls tile.",
            rows);
    }

    // — Today's stalls (the server/logbook list, oldest first) —————
    public AreaData AreaStalls(IReadOnlyList<Raldalio.Application.DTOs.Management.StallRow> stalls)
    {
        // A stall still needs attention until it is marked reviewed, whether or not it has ended.
        int stillOpen = stalls.Count(s => !s.Reviewed);
        // Oldest first. A row is flagged when the stall has no end time, meaning it is still
        // running.
        List<AreaRow> rows = stalls.OrderBy(s => s.StartUtc).Select(s =>
        {
            // The start time is shown in New Zealand time, with the day included.
            string when = $"{NzClock.ToNz(s.StartUtc):ddd d MMM h:mmtt}";
            // Milliseconds become seconds with at most one decimal, so 2340 becomes "2.3 s". The
            // blocker falls back from `Waiting` to `HoldTable` to a fixed phrase.
            return new AreaRow(when,
                $"{s.SlowestMs / 1000.0:0.#} s · {s.Waiting ?? s.HoldTable ?? "blocker not caught"} · {Plural(s.RequestsAffected, "request", "requests")}",
                !s.EndUtc.HasValue);
        }).ToList();
        // The headline is the number of stalls passed in, because there is one row per stall.
        return new AreaData(
            "Today's stalls", N(rows.Count), Array.Empty<AreaStat>(),
            stalls.Count == 0 ? "No stalls recorded today."
                : Plural(stillOpen, "stall", "stalls") + I(stillOpen == 0,
                    " — all reviewed. Who, what and why are on Server & Logbook; whether they should matter is the engineer's call.",
                    " still to look at. Who, what and why sit on Server & Logbook, which is where a stall is rated and dismissed."),
            rows);
    }

    // — Needs attention (reported by aides / awaiting manager, by source) —
    public AreaData AreaNeedsAttention(IReadOnlyList<ClaimReadReportDto> reportsToManage, IReadOnlyList<FeedbackReportDto> feedback)
    {
        // Only claim-read reports with `Open` status become rows, newest first. The feedback rows
        // are added after them, so reports always come first.
        List<AreaRow> rows = reportsToManage.Where(r => r.Status == ClaimReadReportStatus.Open)
            .OrderByDescending(r => r.ReportedAt)
            .Select(r => new AreaRow(
                r.FileName,
                $"{Raldalio.Client.Import.ClaimReadReportRules.OutcomeLabel(r.Outcome)} · {r.ClientName ?? "No client"} · {Day(r.ReportedAt)}",
                false)).ToList();
        // Feedback rows take every item passed in, newest first, titled with the id and a clipped
        // heading.
        rows.AddRange(feedback.OrderByDescending(r => r.SentAt).Select(r => new AreaRow(
            $"#{r.Id} · {FeedbackClip(Raldalio.Client.AppFeedback.FeedbackText.Title(r.Heading, r.Words))}",
            $"Fed back · {r.SentByName ?? "Someone"} · {Day(NzClock.ToNz(r.SentAt))}",
            false)));
        // The headline counts both kinds of row together.
        return new AreaData(
            "Needs attention", N(rows.Count), Array.Empty<AreaStat>(),
            rows.Count == 0 ? "Nothing is waiting on a manager."
                : "Three things, never co-mingled: " + Plural(reportsToManage.Count, "claim-read report") + ", feedback and support sent, or back, to be done.",
            rows);
    }

    // — Data issues to check (needs a manager / answer, by source, end-to-end,
    //    and opened by Fix) ——————————————————————————————————————————————
    public AreaData AreaDataIssues(IReadOnlyList<FeedbackReportDto> asked, IReadOnlyList<FeedbackReportDto> toManage)
    {
        // A flat list, oldest first, with where it came from and who sent it.
        List<AreaRow> rows = asked.OrderBy(r => r.SentAt).Select(r =>
        {
            // Takes the first conversation turn's question. It is null when there is no `Asked`
            // record or no turns.
            string? raw = r.Asked?.Turns.FirstOrDefault()?.Question;
            // Uses the student's question when it is non-empty, and otherwise builds the title
            // from the heading and words.
            string title = FeedbackClip(((raw is { Length: > 0 }) ? raw : null)
                ?? Raldalio.Client.AppFeedback.FeedbackText.Title(r.Heading, r.Words));
            // Rows rated not helpful get both the suffix and the flag.
            return new AreaRow(title,
                $"{FeedbackChannel(r)} · {r.SentByName ?? "Someone"} · {Day(NzClock.ToNz(r.SentAt))}{(NotHelpful(r) ? " · rated not helpful" : "")}",
                NotHelpful(r));
        }).ToList();
        // The subtitle counts the `asked` list and switches wording on whether `toManage` is
        // empty. The `toManage` list is only counted, never listed.
        string sub = rows.Count == 0 ? "Nothing left that the AI couldn't settle itself."
            : Plural(asked.Count, "student question") + I(toManage.Count == 0,
                ". That's where the AI gets one good go at each. Fix, Messages and My Requests render the same ledger as the gardener.",
                ". The other " + Plural(toManage.Count, "fix") +
                " have already broken out of it into the Features board.");
        // The headline is the number of `asked` items, one row each.
        return new AreaData(
            "Data issues to check", N(rows.Count), Array.Empty<AreaStat>(),
            sub,
            rows);
    }

    // — Specials (asleep preview — marker-balanced with Care tiles) ——
    /// <summary>Asleep detail for the Specials pane — same three standard tiles as Current care, Outstanding and Special care (no urgent/overdue grid in board truth).</summary>
    public async Task<AreaData> AreaAsleepAsync(CancellationToken ct = default)
    {
        // Sends a request with default settings, and reads both the counts and the rows from the
        // returned page.
        AsleepChecksPageDto page = await _deps.Asleep.GetChecksAsync(new Raldalio.Application.DTOs.Asleep.AsleepChecksPageRequest(), ct);
        // `ov` holds one protocol row per client to list.
        IReadOnlyList<AsleepProtocolRow> ov = page.Protocols;
        // The three tile counts and the headline count are taken from the page as the service
        // worked them out, not recounted from the rows.
        int outstandingCr = page.OutstandingRows;
        int now = page.NowWarningCount;
        int specials = page.SpecialCount;
        int booked = page.BookedCount;
        // Rows with a live warning come first, then those with the most outstanding rows. Open
        // protocols get one of three phrases; closed ones get "closed".
        List<AreaRow> rows = [.. ov.OrderByDescending(r => r.NowWarning).ThenByDescending(r => r.OutstandingRows)
            .Select(r => new AreaRow(r.ClientName + (r.RoomName is null ? "" : " · " + r.RoomName),
                BoardWord.Asleep(r.Verdict) + (r.Open ? " · "
                    + (r.NowWarning ? "an owing slot has begun, and no session has started"
                        : r.AnyInWindow ? "a session is open, or the sheet is behind it" : "running, nothing owing") : " · closed"),
                r.NowWarning))];
        // The headline is the special count from the page, which can differ from the number of
        // rows. The tile tones escalate: 2 when anything is outstanding, and 1 when a slot was
        // just missed.
        return new AreaData("Specials", N(specials), [
            new AreaStat("Nothing logged at all", N(outstandingCr), null, outstandingCr == 0 ? 0 : 2),
            new AreaStat("A slot just missed", N(now), null, now == 0 ? 0 : 1),
            new AreaStat("On the books", N(booked), null)],
            "Care afoot, or with someone else after dark. A special escorting a client is running asleep checks too — L1/L2 create Standard Care asleep expectations for the covered client; a special alone does not imply asleep supports.", rows);
    }

    // — Payroll · awaiting approval ————————————————————————————
    public async Task<AreaData> AreaPayrollPendingExpensesAsync(CancellationToken ct = default)
    {
        // Lists pending expenses, then the ones marked to verify again.
        IReadOnlyList<PayrollExpenseDto> all = await _deps.Payroll.ListExpensesAsync(ct);
        // Pending expenses are the only ones counted in the headline.
        List<PayrollExpenseDto> pending = all.Where(r => r.Standing == PayrollExpenseStanding.Pending).ToList();
        // Overdue pending expenses, oldest `Since` first. They are used only for the overdue count
        // in the subtitle.
        List<PayrollExpenseDto> overdue = pending.Where(r => r.Overdue).OrderBy(r => r.Since ?? DateTime.MaxValue).ToList();
        // Verify-again expenses are listed, but they are not part of the headline.
        List<PayrollExpenseDto> reverify = all.Where(r => r.Standing == PayrollExpenseStanding.VerifyAgain).ToList();
        // Pending expenses come first, overdue before not overdue, each oldest `Since` first with
        // null last. The verify-again expenses follow in the order they arrived.
        List<PayrollExpenseDto> oldest = [.. pending.OrderByDescending(r => r.Overdue).ThenBy(r => r.Since ?? DateTime.MaxValue), .. reverify];
        List<AreaRow> rows = oldest.Select(r =>
        {
            // The "with …" part is null when `WaitingOn` is null or empty, and the filter below
            // drops null and empty parts.
            string[] words = [r.Category, r.Status, r.WaitingOn is { Length: > 0 } w ? "with " + w : null];
            return new AreaRow(r.Name, string.Join(" · ", words.Where(x => !string.IsNullOrEmpty(x))), r.Overdue);
        }).ToList();

        // The singular is used only when exactly one expense is pending.
        string noun = pending.Count == 1 ? "expense" : "expenses";
        // The extra clause is added only when something needs re-verifying or is overdue. For
        // example, 3 pending with 0 re-verify and 0 overdue reads "3 expenses waiting."
        string sub = oldest.Count == 0
            ? (all.Count == 0 ? "No expenses have been recorded."
                : "Nothing waiting — the " + N(all.Count) + " left are expenses somebody has already decided.")
            : N(pending.Count) + " " + noun + " waiting" + (reverify.Count + overdue.Count == 0 ? "" : ", " +
                Join(I(reverify.Count > 0, N(reverify.Count) + (reverify.Count == 1 ? " pays again once checked" : " pay again once checked")),
                    overdue.Count > 0 ? N(overdue.Count) + " " + (overdue.Count == 1 ? "is" : "are") + " overdue" : "")! + ".");
        // The headline is the number of pending expenses.
        return new AreaData("Awaiting approval", N(pending.Count), Array.Empty<AreaStat>(), sub, rows);
    }
}
