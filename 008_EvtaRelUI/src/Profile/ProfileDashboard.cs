/*
 * Turns a client dashboard DTO, an optional user detail, optional services and per-line funding
 * figures into one record that the Profile home renders. Build is the way in. It makes the full
 * list of live lines first, keeps the first two as panels, and passes the full list to the tile
 * builders, so the funding tile also covers lines that have no panel. Failed gives the empty shape
 * that carries only the error. The read-only members then work out captions, refusal text and
 * which feed opens first from the stored fields.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.People;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Everything the Profile home needs, reduced to what it shows.
/// </summary>
public sealed record ProfileDashboard(
    int ClientId,
    IReadOnlyList<DashboardTile> Tiles,
    IReadOnlyList<CurrencyRowDto> Currency,
    IReadOnlyList<VisitDto> Visits,
    bool RosterIsUnread,
    bool RosterWithheld,
    IReadOnlyList<DashboardLeaf> Leaves,
    DateTime? DomainsRatedOn,
    double? DomainAverage,
    IReadOnlyList<RoutineDto> Routines,
    int RoutineCount,
    IReadOnlyList<AttentionRiskDto> Risks,
    int OpenRiskCount,
    IReadOnlyList<IncidentSummaryDto> Incidents,
    int OpenIncidentCount,
    int IncidentsThisYear,
    IReadOnlyList<FeedEntryDto> Journals,
    IReadOnlyList<FeedEntryDto> Notes,
    int JournalsLast30,
    int NotesLast30,
    string? Coordinator,
    IReadOnlyList<SupportStaffDto> SupportStaff,
    IReadOnlyList<DashboardContact> Contacts,
    IReadOnlyList<DashboardLine> Lines,
    int EarlierLineCount,
    string? EarlierLineNote,
    int ExtraLineCount,
    string? ExtraLineNote,
    string? LoadFailure)
{
    // A client carries a primary and a secondary; the rest are on Services.
    private const int MaxPanels = 2;

    /// <summary>
    /// The shape every read failure reduces to: nothing loaded, so nothing
    /// renders and the error shows.
    /// </summary>
    public static ProfileDashboard Failed(int clientId, string failure) =>
        new(clientId, Array.Empty<DashboardTile>(), Array.Empty<CurrencyRowDto>(), Array.Empty<VisitDto>(),
            true, false, Array.Empty<DashboardLeaf>(), null, null,
            Array.Empty<RoutineDto>(), 0, Array.Empty<AttentionRiskDto>(), 0,
            Array.Empty<IncidentSummaryDto>(), 0, 0,
            Array.Empty<FeedEntryDto>(), Array.Empty<FeedEntryDto>(), 0, 0, null,
            Array.Empty<SupportStaffDto>(), Array.Empty<DashboardContact>(), Array.Empty<DashboardLine>(),
            0, null, 0, null, failure);

    /// <summary>
    /// The money dictionary is keyed by line id, and a line with no entry is treated as unfunded.
    /// Today is passed in rather than read here, so expiry distances and plan review distances are
    /// measured from the caller's date. LoadFailure is always null on this path.
    /// </summary>
    public static ProfileDashboard Build(
        ClientDashboardDto dashboard,
        UserDetailDto? user,
        ProfileServices? services,
        IReadOnlyDictionary<int, DashboardLineMoney> lineMoney,
        DateTime today)
    {
        // The full list is kept because the tiles and the extra-line count both need the lines
        // that get no panel.
        var allLines = BuildLines(services, lineMoney, today);
        // With three live lines, Lines holds the first two and ExtraLineCount is 3 - 2 = 1.
        var lines = allLines.Take(MaxPanels).ToList();
        var leaves = BuildLeaves(dashboard.Domains);
        // Zero ratings are left out of the average. Ratings of 4, 3, 0 and 2 give (4+3+2)/3 = 3.0,
        // which is stored as 3.
        return new ProfileDashboard(
            ClientId: dashboard.ClientId,
            Tiles: BuildTiles(dashboard, services, allLines, today),
            Currency: dashboard.Currency,
            Visits: dashboard.NextVisits,
            RosterIsUnread: dashboard.RosterIsUnread,
            RosterWithheld: dashboard.RosterWithheld,
            Leaves: leaves,
            DomainsRatedOn: dashboard.DomainsRatedOn,
            DomainAverage: dashboard.Domains.Any(d => d.Rating > 0)
                ? Math.Round(dashboard.Domains.Where(d => d.Rating > 0).Average(d => (double)d.Rating), 1)
                : null,
            Routines: dashboard.Routines,
            RoutineCount: dashboard.RoutineCount,
            Risks: dashboard.Risks,
            OpenRiskCount: dashboard.OpenRiskCount,
            Incidents: dashboard.Incidents,
            OpenIncidentCount: dashboard.OpenIncidentCount,
            IncidentsThisYear: dashboard.IncidentsThisYear,
            Journals: dashboard.Journals,
            Notes: dashboard.Notes,
            JournalsLast30: dashboard.JournalsLast30,
            NotesLast30: dashboard.NotesLast30,
            Coordinator: services?.TeamLeader,
            SupportStaff: dashboard.SupportStaff,
            Contacts: BuildContacts(user),
            Lines: lines,
            EarlierLineCount: services?.EarlierCount ?? 0,
            EarlierLineNote: EarlierNote(services),
            ExtraLineCount: allLines.Count - lines.Count,
            ExtraLineNote: ExtraNote(allLines.Count - lines.Count),
            LoadFailure: null)
        {
            // These two flags are set in the initializer after the constructor runs. Withheld
            // needs both a load failure and a refusal, so services that loaded are never marked
            // withheld.
            ServicesUnread = ServicesAreUnread(services),
            ServicesWithheld = services is not null && services.LoadFailure is not null && services.Refused,
        };
    }

    /// <summary>
    /// True when the services were not read: missing, or their load failed.
    /// </summary>
    public bool ServicesUnread { get; init; }

    /// <summary>
    /// The one refusal this page may show.
    /// </summary>
    public static string ServicesNotOpen(bool own) => own
        ? "Your services are not open to you on this sign-in. Ask your service manager."
        : "Their services are not open to you.";

    /// <summary>
    /// Whether the unread services were refused rather than failed. Only
    /// consulted when the chips are unread.
    /// </summary>
    public bool ServicesWithheld { get; init; }

    /// <summary>
    /// This is only meaningful while ServicesUnread is true. `own` selects the wording spoken to
    /// the person whose profile it is.
    /// </summary>
    public string ServicesNotShown(bool own) => ServicesWithheld
        ? ServicesNotOpen(own)
        : "The services did not load. Reload the profile and try again.";

    /// <summary>
    /// A withheld roster gets refusal text. Any other unread roster is described as not yet on the
    /// app.
    /// </summary>
    public string RosterNotShown(bool own) => RosterWithheld
        ? own
            ? "Your shifts are not open to you on this sign-in. Ask your service manager."
            : "Their roster is not open to you."
        : own
            ? "Your shifts are not on this app yet."
            : "Their shifts are not on this app yet.";

    /// <summary>
    /// Ghost leaves come from the petal builder, so this is true when at least one petal is drawn
    /// as a real rating.
    /// </summary>
    public bool HasRatings => Leaves.Any(l => !l.IsGhost);

    /// <summary>
    /// "3 of 4 rated 2 Aug 2025 · average 3.5", "not yet rated".
    /// </summary>
    public string DomainsCaption
    {
        get
        {
            // The count of non-ghost leaves is the number of domains shown as rated.
            var rated = Leaves.Count(l => !l.IsGhost);
            if (rated == 0) return "not yet rated";

            var date = DomainsRatedOn is { } d ? " " + NzStamp.ToStamp(d, "d MMM yyyy") : string.Empty;
            // When every leaf is rated, the count is dropped. Three rated of four gives "3 of 4
            // rated", four of four gives just "rated".
            var count = rated == Leaves.Count
                ? "rated" + date
                : $"{rated} of {Leaves.Count} rated{date}";
            // The "0.#" format drops a trailing zero, so 3.0 shows as "3" and 3.5 as "3.5".
            return DomainAverage is { } a ? count + " · average " + a.ToString("0.#") : count;
        }
    }

    /// <summary>
    /// Only the first entry of each feed is compared. Two empty feeds compare MinValue with
    /// MinValue, and the journal opens.
    /// </summary>
    public bool JournalsOpenFirst
    {
        // The better-dated entry opens, and a tie goes to the journal.
        get
        {
            var journal = Journals.Count > 0 ? Journals[0].Date : DateTime.MinValue;
            var note = Notes.Count > 0 ? Notes[0].Date : DateTime.MinValue;
            return journal >= note;
        }
    }

    /// <summary>
    /// Missing services and services whose load failed are both treated as unread.
    /// </summary>
    private static bool ServicesAreUnread(ProfileServices? services) =>
        services is null || services.LoadFailure is not null;

    /// <summary>The funding left across the current funded lines.</summary>
    public static DashboardTile FundingTile(IReadOnlyList<DashboardLine> lines)
    {
        // The Count guard is needed because All is true on an empty list, so without it a client
        // with no lines would read as closed.
        if (lines.Count > 0 && lines.All(l => l.ClaimsClosed))
            return new DashboardTile("Funding", "Funding", "Not open", "The funding on this record is not open to you", false);

        var open = lines.Where(l => l.IsFunded && l.EndedOn is null).ToList();
        // If nothing open is funded and some line's money failed to load, the tile reports no
        // authorisation in force rather than not funded.
        if (open.Count == 0 && lines.Any(l => l.LoadFailure is not null))
            return new DashboardTile("Funding", "Funding", "None in force", "No service authorisation is in force", false);

        if (open.Count == 0) return new DashboardTile("Funding", "Services", "Not funded", "No current line carries a funding record", false);

        // Two open lines with 100 and 250 remaining, one of them overspending, show Money(350)
        // with "2 service authorisations" and "1 overspending".
        var total = open.Sum(l => l.RemainingRaw);
        var over = open.Count(l => l.IsOverspending);
        return new DashboardTile("Funding left", "Funding",
            FundingText.Money(total),
            ProfileFormat.JoinMeta(
                $"{open.Count} service authorisation{(open.Count == 1 ? "" : "s")}",
                over > 0 ? $"{over} overspending" : null), false);
    }

    /// <summary>
    /// Tiles come in a fixed order: service expiry, funding, this week, plan review.
    /// </summary>
    private static List<DashboardTile> BuildTiles(ClientDashboardDto dashboard, ProfileServices? services,
        IReadOnlyList<DashboardLine> lines, DateTime today)
    {
        var rowTiles = new List<DashboardTile>(4);
        if (ServicesAreUnread(services))
        {
            // A refusal and a failure both blank out the two service tiles with a gap marker. Only
            // the reason text differs.
            var unread = services is { Refused: true } ? "Not open to you" : "Did not load";
            rowTiles.Add(new DashboardTile("Next service expiry", "Services", "—", unread, IsGap: true));
            rowTiles.Add(new DashboardTile("Funding", "Services", "—", unread, IsGap: true));
        }
        else
            AddServiceTiles(rowTiles, services!, lines, today);
        // The roster and plan tiles do not depend on services and are added in both branches.
        AddRosterAndPlanTiles(rowTiles, dashboard, today);
        return rowTiles;
    }

    private static void AddServiceTiles(List<DashboardTile> tiles, ProfileServices services,
        IReadOnlyList<DashboardLine> lines, DateTime today)
    {
        // A line ending today is excluded, because the end date must fall strictly after today.
        // The soonest remaining end date wins.
        var expiry = services.Source
            .Where(l => ClientServicesRules.IsLive(l) && l.EndDate > today)
            .OrderBy(l => l.EndDate)
            .FirstOrDefault();
        tiles.Add(expiry is null
            ? new DashboardTile("Next service expiry", "Services", "Not recorded", "No current line carries an end date", false)
            : new DashboardTile("Next service expiry", "Services", ProfileFormat.Day(expiry.EndDate),
                ProfileFormat.JoinMeta(expiry.ServiceTypeName, ClientPlanRules.HowFarOff(expiry.EndDate, today)), false));
        // The funding tile gets every live line, not only the two panels.
        tiles.Add(FundingTile(lines));
    }

    private static void AddRosterAndPlanTiles(List<DashboardTile> tiles, ClientDashboardDto dashboard, DateTime today)
    {
        var week = dashboard.ThisWeek;
        // 37.5 authorised hours gives "of 37.5 hrs authorised", and 40 gives "of 40 hrs
        // authorised".
        var authorised = week.AuthorisedHours is { } h ? $"of {h:0.#} hrs authorised" : null;
        // An unread roster is not shown as an empty week.
        if (dashboard.RosterIsUnread)
        {
            tiles.Add(new DashboardTile("This week", "Shifts", "—",
                ProfileFormat.JoinMeta(dashboard.RosterWithheld ? "Not open to you" : "No roster yet", authorised), IsGap: true));
        }
        else
        {
            // One visit of 2.5 hours reads "1 shift · 2.5 hrs". Zero visits reads "No shifts".
            tiles.Add(new DashboardTile("This week", "Shifts",
                week.Visits == 0 ? "No shifts" : $"{week.Visits} shift{(week.Visits == 1 ? "" : "s")} · {week.Hours:0.#} hrs",
                ProfileFormat.JoinMeta(authorised, week.StaffCount > 0 ? $"{week.StaffCount} staff" : null), false));
        }

        // With no review date, the pending assessment's status is shown instead.
        tiles.Add(dashboard.NextPlanReview is { } next
            ? new DashboardTile("Next plan review", "Plan", ProfileFormat.Day(next),
                ProfileFormat.JoinMeta(ClientPlanRules.HowFarOff(next, today), dashboard.PlanOwnerName), false)
            : new DashboardTile("Next plan review", "Plan", "Not set", dashboard.PendingAssessmentStatus switch
            {
                "Awaiting approval" => "An assessment is awaiting approval",
                "Approved" => "Approved, waiting for the service agreement",
                _ => "No finalised assessment",
            }, false));
    }

    /// <summary>
    /// The ring leaves, in the domains' sort order.
    /// </summary>
    private static List<DashboardLeaf> BuildLeaves(IReadOnlyList<DashboardDomainDto> domains)
    {
        // Leaf positions follow the sort index, so the order here decides where each petal and
        // label sits on the ring.
        var ordered = domains.OrderBy(d => d.SortOrder).ToList();
        // The scale is five, or more when a rating or target goes past it.
        var scaleMax = ordered.Count > 0 ? Math.Max(5, ordered.Max(d => d.TargetRating ?? d.Rating)) : 5;
        // Each domain counts its target when it has one and its rating otherwise. A target of 7
        // makes the scale 7, while values all at or below 5 leave it at 5.
        return ordered
            .Select((domain, index) =>
            {
                var petal = ClientPlanRules.Petal(index, domain.Rating, domain.TargetRating, scaleMax, ordered.Count);
                // The label position depends only on the index, not on the rating.
                var (labelX, labelY) = ClientPlanRules.RingLabel(index);
                return new DashboardLeaf(domain.LifeDomainId, domain.Name, domain.Rating, domain.StageWord,
                    petal.DomainKey, petal.Path, petal.TargetPath, petal.IsGhost, petal.DigitX, petal.DigitY,
                    labelX, labelY, ClientPlanRules.IsEastWest(index));
            })
            .ToList();
    }

    private static List<DashboardLine> BuildLines(
        ProfileServices? services,
        IReadOnlyDictionary<int, DashboardLineMoney> lineMoney,
        DateTime today)
    {
        // Without services there are no lines, so the panels and extra count are empty and the
        // funding tile is not reached, because the unread branch takes over.
        if (services is null) return [];
        var result = new List<DashboardLine>();
        foreach (var chip in services.LiveLines)
        {
            // TryGetValue leaves money null on a miss. Every money-derived field then falls back
            // to unfunded, zero or false.
            lineMoney.TryGetValue(chip.LineId, out var money);
            // The document id is kept only for a line that has money and has not ended.
            result.Add(new DashboardLine(
                chip.LineId, chip.Rank, chip.Service, chip.Code, chip.Status, chip.ToneKey, chip.Period,
                money?.IsFunded == true,
                money?.Facts ?? [],
                money?.SpentPercent ?? 0,
                money?.PendingPercent ?? 0,
                money?.CanAddClaims ?? false,
                money is not null && money.EndedOn is null ? money.DocumentId : null,
                money?.LoadFailure)
            {
                RemainingRaw = money?.Remaining ?? 0,
                IsOverspending = money?.IsOverspending ?? false,
                Between = money?.Between,
                ClaimsClosed = money?.ClaimsClosed == true,
                EndedOn = money?.EndedOn,
                ProjectedPercent = money?.ProjectedPercent ?? 0
            });
        }
        return result;
    }

    /// <summary>
    /// Zero or negative extra gives no note. Two extra lines give "2 more current lines, not
    /// shown." followed by the rule sentence.
    /// </summary>
    private static string? ExtraNote(int extra) =>
        extra <= 0
            ? null
            : $"{extra} more current line{(extra == 1 ? "" : "s")}, not shown. " +
              "A client carries a primary and a secondary; the rest are on Services.";

    private static string? EarlierNote(ProfileServices? services)
    {
        // The null-forgiving use of services below holds because a non-zero count can only come
        // from non-null services.
        var count = services?.EarlierCount ?? 0;
        if (count == 0) return null;

        // Casting to a nullable DateTime makes Max return null when there are no non-live lines,
        // instead of throwing.
        var last = services!.Source
            .Where(l => !ClientServicesRules.IsLive(l))
            .Max(l => (DateTime?)l.EndDate);
        // The year check leaves out dates in or before 1900, such as a default DateTime. A count
        // of 2 with no usable date reads "2 earlier lines.".
        return $"{count} earlier line{(count == 1 ? "" : "s")}" +
               (last is { Year: > 1900 } date ? $", the last ended {ProfileFormat.Day(date)}" : "") + ".";
    }

    private static List<DashboardContact> BuildContacts(UserDetailDto? user)
    {
        var result = new List<DashboardContact>(2);
        if (user is null) return result;
        var names = new ClientOwnContact.Names(user.FirstName, user.LastName, user.FullName, user.AlsoKnownAs);
        // The client's own entry is filtered out only when the user is a client. The rest are
        // sorted primary first, then emergency, and only two are taken.
        foreach (var contact in user.Contacts
                     .Where(c =>
                         !(user.UserType == Raldalio.Core.Enums.UserType.Client &&
                           ClientOwnContact.IsTheClient(c.IsSelf, c.Name, names)))
                     .OrderByDescending(c => c.IsPrimaryContact)
                     .ThenByDescending(c => c.IsEmergencyContact)
                     .Take(2))
        {
            // The two are taken before this check, so a nameless contact in the top two leaves
            // fewer than two contacts rather than letting a third one in.
            if (string.IsNullOrEmpty(contact.Name)) continue;
            List<string> labels = [];
            if (contact.IsPrimaryContact) labels.Add("Primary contact");
            if (contact.IsEmergencyContact) labels.Add("Emergency contact");
            // One contact can carry several labels, for example both primary and emergency.
            if (contact.HasDecisionMakingAuthority) labels.Add("EPA in place");
            // The phone is the first of mobile, home and work that is not null.
            result.Add(new DashboardContact(contact.Name, contact.RelationshipDisplay,
                contact.MobilePhone ?? contact.HomePhone ?? contact.WorkPhone, labels));
        }
        return result;
    }
}
