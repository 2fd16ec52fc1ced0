using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Teams
{
    /// <summary>
    /// The manager's leave-cover board: absences that want cover, in two columns keyed by
    /// CoverStatus (=NotCoveredYet (0) = the horizon head; =Asked (1) = awaiting reply).
    /// <para>
    /// Read across the WHOLE band (today to the +14-day horizon) with no week parameter and
    /// no paging: a week router would hide a decision in another week, and a single manager's
    /// open asks are a handful of rows. The not-yet-covered queue is the deliberate exception
    /// - it is capped to the oldest ~15 (<see cref="Raldalio.Application.Requests.LeaveCover.LeaveCoverReads.NotCovered"/>),
    /// so a busy company does not swap cells and stretch the board off-screen. That cap
    /// is at serve time, never at authoring, and the Covered/Missed history stays uncapped.
    /// </para>
    /// </summary>
    public sealed record LeaveCoverBoardDto
    {
        /// <summary>
        /// The board's notion of "now", so a test pins the day rather than racing the clock;
        /// every overdue/soon colour and the asked timestamp derive from it.
        /// </summary>
        public DateTime Today { get; init; }

        /// <summary>
        /// The viewer's own id, against which the viewer is put at the head of the managers when
        /// people are ranked.
        /// </summary>
        public int ViewerUserId { get; init; }

        /// <summary>
        /// Whether the viewer can open the new-ask flow, which turns the board into a DECISION
        /// surface. False for a viewer with nobody to ask and nobody they could ask on
        /// behalf of, so the page drops the FAB (and the "Ask someone" group) rather than
        /// greeting them with the red error absence cover sub-bullet 2 otherwise produces.
        /// </summary>
        public bool CanAsk { get; init; }

        /// <summary>
        /// Whether the viewer is an ENTERED manager, who may file an ask for someone else
        /// rather than only ask a manager pick their own emerging setup.
        /// </summary>
        public bool CanAskForOthers { get; init; }

        /// <summary>
        /// True for a lead/HR viewer, who reads every cover rather than only their own
        /// hierarchy - mirroring <see cref="Raldalio.Application.Requests.Leave.LeaveReads.GetTimeOffQueue"/>.
        /// Drives the page's heading wording only; the list itself arrives already scoped.
        /// </summary>
        public bool SeesAll { get; init; }

        /// <summary>
        /// Kinds whose covering REASSIGNS the managing interval rather than merely minding the
        /// team home - the ones the end-transfer CC reaches. Residency (WorkLocation) is
        /// deliberately absent: covering a WFH day asks "who minds the team?", not "who's the
        /// manager?", so it carries the looser hover wording.
        /// </summary>
        public List<string> MovingKinds { get; init; } = new List<string>();

        /// <summary>
        /// Holds both board columns (not yet covered and asked), told apart by CoverStatus rather
        /// than split into separate lists. The not-yet-covered part is capped when served, and the
        /// list arrives already scoped to what the viewer may see, so the page neither trims nor
        /// filters it again.
        /// </summary>
        public List<LeaveCoverDto> Covers { get; init; } = new List<LeaveCoverDto>();
    }

    /// <summary>
    /// One selectable person, pre-digested for the new-ask form so the page never re-derives a
    /// verdict with its own copy of the rule.
    ///
    /// <para><see cref="Rank"/> is the client's own ordering key: managers first, the viewer at
    /// the head of them, then by name; and for a covering list additionally non-conflicted
    /// people before clashing or unknown ones, so asking the person who would genuinely help is
    /// the path of least resistance. The client does NOT re-read <see cref="Flag"/> and
    /// use that as the sort key - doing so buried every available person below every flagged
    /// one regardless of rank; it filters on <see cref="FlagWarns"/> and sorts on
    /// <see cref="Rank"/>.</para>
    /// </summary>
    public sealed record LeaveCoverPersonDto
    {
        /// <summary>
        /// Used as the identity of the picked person when the form sends an ask back, so it must be
        /// the id of a real user and not a display index.
        /// </summary>
        public int UserId { get; init; }
        /// <summary>
        /// Never null, defaulting to an empty string, so the form can render and compare names
        /// without a null check.
        /// </summary>
        public string Name { get; init; } = string.Empty;

        /// <summary>Display casing, so the form never lowercases a SystemRole for its chip.</summary>
        public string Role { get; init; }

        /// <summary>
        /// Sort on this alone, lowest first is not implied here: the client orders by Rank as
        /// given, and filters on FlagWarns rather than sorting on Flag, so available people are not
        /// buried below flagged ones.
        /// </summary>
        public int Rank { get; init; }

        /// <summary>
        /// A move that would leave them opposite their line manager, or null when the move is
        /// clean (or the flag is Unknown - no flag). Leave it to HR, mirroring the
        /// time-off board's own suggestion rule.
        /// </summary>
        public string? Flag { get; init; }

        /// <summary>
        /// Whether <see cref="Flag"/> is a genuine CONFLICT which BLOCKS an ask,
        /// as opposed to leadership cover, which only suggests. A cross-team cover suggests: it can
        /// genuinely be the right call (a manager covering their OWN team's leave is "above" the
        /// absentee because the absentee reports to them, which is the point), so the form shows the
        /// flag and lets the requester go ahead. A genuine conflict (someone signing off their own
        /// leave, or a period clash) still blocks.
        /// </summary>
        public bool FlagWarns { get; init; }

        /// <summary>
        /// Distinct named teams they're an effective member of, comma-joined, or null when
        /// there's genuinely nothing to say. Mirrors the time-off board's suggestion.
        /// </summary>
        public string? Teams { get; init; }
    }

    /// <summary>
    /// One person on a team's roster, as listed under <see cref="LeaveCoverTeamOptionDto.Staff"/>.
    /// </summary>
    /// <param name="UserId">The person's user id.</param>
    /// <param name="Name">The person's name.</param>
    /// <param name="Rank">The person's ordering key within the roster.</param>
    public sealed record LeaveCoverTeamMemberDto(int UserId, string Name, int Rank);

    /// <summary>
    /// A team the absentee sits in but the manager will not be covering - the child of a parent
    /// the manager does (not) lead. Carrying the
    /// leader as well as the name pops out a child whose name repeats a parent the manager DOES
    /// own, which polish on the name alone cannot.
    /// </summary>
    public sealed record LeaveCoverChildTeamDto(int TeamId, string Name, string? LeaderName);

    /// <summary>
    /// One team the manager may cover on, carrying its roster as <see cref="LeaveCoverTeamMemberDto"/>
    /// rows: managers first, then by cover rank, then name, which is what makes autopick's
    /// "one of them" the most central delegate. StaffCount counts the manager's staff
    /// members, and ClientCount the clients: a Client-kind team has no staff, and a count of
    /// zero on an Absence row read as a team with nobody on it.
    /// </summary>
    public sealed record LeaveCoverTeamOptionDto
    {
        /// <summary>
        /// The id the client sends back with the picked team, together with that team's Clash when
        /// dismissing it, so it has to match a team from this same load.
        /// </summary>
        public int TeamId { get; init; }
        /// <summary>
        /// Defaults to an empty string rather than null; a child in NotIncluded may repeat this
        /// name, which is why the child also carries its leader.
        /// </summary>
        public string Name { get; init; } = string.Empty;
        /// <summary>
        /// Counts staff only. A Client-kind team has no staff, so zero here does not mean the team
        /// is empty; read ClientCount alongside it.
        /// </summary>
        public int StaffCount { get; init; }
        /// <summary>
        /// Counted apart from StaffCount, so a team made only of clients still shows a non-zero
        /// total and is not read as a team with nobody on it.
        /// </summary>
        public int ClientCount { get; init; }
        /// <summary>
        /// Held as a flat list already in roster order (managers first, then cover rank, then
        /// name), so the form shows it as given and does not sort it again.
        /// </summary>
        public List<LeaveCoverTeamMemberDto> Staff { get; init; } = new List<LeaveCoverTeamMemberDto>();

        /// <summary>
        /// The team's CHILDREN the manager will not therefore be covering. A manager
        /// leading a parent is not responsible for its children's own rosters, so their membership
        /// of a child is not a claim on the parent, and the form shows the wider coverage as a
        /// footnote: the child teams are absent here and the manager's staff is under
        /// <see cref="Staff"/>. Empty when there are none.
        /// </summary>
        public List<LeaveCoverChildTeamDto> NotIncluded { get; init; } = new List<LeaveCoverChildTeamDto>();

        /// <summary>
        /// The period check WAVED THROUGH for this team: a precomputed run of days this
        /// team's picks opposite-leave, cover for several absentees alike, which form the
        /// requester has decided should not block the ask. The team half of the
        /// LeaveCoverFlagDismissal seam - the server names the dismissible conflict, the client
        /// dismisses it by sending this name back as the picked team's DismissedTeamClash. Comes
        /// back here rather than only having been sent so the banner survives a reload and a
        /// second pick; null when nothing's there to waive through.
        /// </summary>
        public string? Clash { get; init; }
    }

    /// <summary>
    /// Everything the new-ask drawer needs in one load instead of three racing requests:
    /// the managers the viewer may ask, BY the viewer, and, when they enter managers for
    /// anyone, on someone else's behalf too.
    /// <para>
    /// One level deep, not the transitive chain: the sign-off delegates down when it suits the
    /// person it lands on, so the name shown is a good guess rather than the final
    /// word, and the server knows the depth it needs. A viewer with no resolvable manager gets
    /// an empty <see cref="Managers"/> and the form's existing no-manager nudge.
    /// </para>
    /// </summary>
    public sealed record LeaveCoverAskOptionsDto
    {
        /// <summary>
        /// Who the viewer could sign the cover off to.
        /// </summary>
        public List<LeaveCoverPersonDto> Managers { get; init; } = new List<LeaveCoverPersonDto>();

        /// <summary>
        /// Pairs with ManagerName for the one-level-deep guess; the sign-off may land deeper, so
        /// this id is what the form shows, not the final signer.
        /// </summary>
        public int ManagerUserId { get; init; }

        /// <summary>
        /// The one-level-deep chain name for display; empty when nothing is resolvable.
        /// </summary>
        public string ManagerName { get; init; } = string.Empty;

        /// <summary>
        /// The teams the viewer may cover on, each with its roster: a manager sits
        /// on ESTABLISHMENT teams not only a hierarchy they own, so a covering list built from
        /// <see cref="Managers"/> left them without a picker at all. Empty for a viewer who entered
        /// SIGN-OFF managers see no team level and are indifferent to the roster, a director
        /// priced separately, and anyone who has nobody to ask at all, so those
        /// surfaces keep working unchanged.
        /// </summary>
        public List<LeaveCoverTeamOptionDto> Teams { get; init; } = new List<LeaveCoverTeamOptionDto>();

        /// <summary>
        /// Who the viewer could ask ON BEHALF OF: the drawer's "Ask for" gate opens on
        /// the reporting line alone, so this is what an entered manager fills it with rather
        /// than reading straight across it. Empty for an ordinary staff viewer, and for
        /// a manager with nobody beneath them. Each entry's <see cref="LeaveCoverPersonDto.Flag"/>
        /// reads against <i>their</i> line manager, so the hint follows whoever was picked.
        /// </summary>
        public List<LeaveCoverPersonDto> Coverers { get; init; } = new List<LeaveCoverPersonDto>();
    }
}
