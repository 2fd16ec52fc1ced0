using Raldalio.Application.DTOs.Governance;
using Raldalio.Client.Modules;
using Raldalio.Core.Governance;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Governance;

/// <summary>
/// The view of the governance centre worth testing without a browser — which tabs a person is
/// offered, which view a named tab opens, and the badge each tab carries. The centre itself is
/// markup; every judgement in it is here.
/// </summary>
public static partial class GovernanceCentreRules
{
    public const string Overview = "overview", Plan = "plan", Risks = "risks",
        Incidents = "incidents", Compliance = "compliance", Documents = "documents",
        Contracts = "contracts",
        Meetings = "meetings", Actions = "actions", Interests = "interests",
        Finance = "finance", History = "history";

    public const string ViewIncidents = "inc", ViewComplaints = "cmp";
    public const string ViewMeetings = "mtg", ViewCurrent = "cur", ViewArchived = "arc",
        ViewDecisions = "dec", ViewResolutions = "wr";

    /// <summary>
    /// Who a tab is for. Shared registers show to anyone who may view them; the
    /// Board's working papers show only to board members.
    /// </summary>
    public enum TabGate { Either, Shared, Board }

    /// <summary>
    /// The tabs this view offers, in order, filtered by what is switched on and who is asking.
    /// A divider falls where the first shown tab after it moves.
    /// </summary>
    public static IReadOnlyList<GovTab> For(GovViewerDto viewer, ModuleSet? modules = null)
    {
        var m = modules ?? ModuleSet.Everything;
        var shown = new List<GovTab>();
        var divider = false;
        // Either lets in anyone who may view the shared registers or sits on the Board. This keeps
        // Overview, Contracts and History open to a board member without shared access.
        foreach (var t in All.Where(t => t.Gate switch
        {
            TabGate.Shared => viewer.CanView,
            TabGate.Board => viewer.Board,
            _ => viewer.CanView || viewer.Board,
        }))
        {
            // Module switches are checked after the viewer gate, so a hidden tab's divider is
            // carried forward rather than lost.
            if (!ModuleSurfaces.TabOn("governance", t.Key, m)) { divider |= t.Divider; continue; }
            // A divider on a hidden tab moves to the next tab shown, and is dropped when nothing
            // is shown yet, so the list never opens with a divider. If Meetings is switched off,
            // Actions takes its divider.
            shown.Add(divider && !t.Divider && shown.Count > 0 ? t with { Divider = true } : t);
            // The pending divider is cleared by any shown tab, so it never jumps past a tab to
            // reach a later one.
            divider = false;
        }
        return shown;
    }

    /// <summary>
    /// The tab an URL asks for, settled. An unknown key is overview, or the first tab shown
    /// when overview is not; no tab shown at all gives null.
    /// </summary>
    public static string? Pick(GovViewerDto viewer, string? asked, ModuleSet? modules = null)
    {
        var shown = For(viewer, modules);
        // With no tab shown, null tells the caller there is nothing to open. It is not a key to
        // fall back on.
        if (shown.Count == 0) return null;
        // The asked key is matched case-insensitively, but the key returned is always the
        // canonical one from the tab list. "RISKS" settles to "risks".
        return shown.FirstOrDefault(t => string.Equals(t.Key, asked, StringComparison.OrdinalIgnoreCase))?.Key
            ?? (shown.Any(t => t.Key == Overview) ? Overview : shown[0].Key);
    }

    /// <summary>The second menu a tab opens, in the order shown.</summary>
    public static IReadOnlyList<(string Key, string Label)> ViewsFor(string tab) => tab switch
    {
        Incidents => [(ViewIncidents, "Incidents"), (ViewComplaints, "Complaints")],
        Meetings => [(ViewMeetings, "Meetings"), (ViewDecisions, "Decisions"), (ViewResolutions, "Written resolutions")],
        Documents => [(ViewCurrent, "Current"), (ViewArchived, "Archived")],
        _ => [],
    };

    /// <summary>
    /// The view a tab shows when the URL names none. An empty string for the tabs with no
    /// second menu <em>is</em> their view, so the same place is always "the same page".
    /// </summary>
    public static string DefaultView(string tab) => tab switch
    {
        Incidents => ViewIncidents,
        Meetings => ViewMeetings,
        Documents => ViewCurrent,
        _ => string.Empty,
    };

    /// <summary>The number printed on a tab — how many records the index holds for it.</summary>
    public static string Count(string tab, GovIndex g) => tab switch
    {
        Overview => Attention(g).Count > 0 ? Attention(g).Count.ToString(GovIndex.Nz) : string.Empty,
        Plan => g.PlanActions.Count.ToString(GovIndex.Nz),
        Risks => g.Centre.Risks.Count.ToString(GovIndex.Nz),
        Compliance => g.Centre.Compliance.Count.ToString(GovIndex.Nz),
        Documents => g.Centre.Documents.Count.ToString(GovIndex.Nz),
        Contracts => g.Centre.Contracts.Count.ToString(GovIndex.Nz),
        Meetings => g.Centre.Meetings.Count.ToString(GovIndex.Nz),
        Actions => g.Centre.Actions.Count(a => a.Status == GovActionStatus.Open).ToString(GovIndex.Nz),
        Interests => g.Centre.Interests.Count(i => !i.CeasedOn.HasValue).ToString(GovIndex.Nz),
        _ => string.Empty,
    };

    /// <summary>Whether a tab carries the warning colour — overdue work, a breach, or a record that lapses.</summary>
    public static bool Warn(string tab, GovIndex g) => tab switch
    {
        Overview => Attention(g).Count > 0,
        Compliance => g.Centre.Compliance.Any(c => g.State(c) == ComplianceState.Overdue),
        Documents => g.Centre.Documents.Any(g.ReviewOverdue),
        Contracts => g.Centre.Contracts.Any(c => ContractState(g, c).Ending),
        Actions => g.Centre.Actions.Any(g.Overdue),
        _ => false,
    };

    /// <summary>
    /// A board member's view includes the Board registers on top of the management ones.
    /// </summary>
    public static string MetaLine(GovViewerDto viewer)
        => viewer.Board ? "Management and Board registers" : "Management registers";

    /// <summary>The chip in the header — the official year the registers run over.</summary>
    public static string YearChip(GovIndex g) => GovernanceRules.YearLabel(g.Centre.YearStart);

    /// <summary>
    /// Overview and History have no list of their own to export.
    /// </summary>
    public static bool CanExport(string tab) => tab is not (Overview or History);

    public static string ExportTitle(string tabLabel)
        => $"Export the {tabLabel.ToLowerInvariant()} list as it is filtered";

    /// <summary>
    /// What a tab's button opens. A tab without one gets an empty label and <c>PrimaryKind.None</c>.
    /// </summary>
    public static (string Label, PrimaryKind Kind) Primary(string tab, string? view, GovViewerDto viewer) => tab switch
    {
        Plan when viewer.CanChange => ("Add action", PrimaryKind.PlanAction),
        Risks when viewer.CanChange => ("Add risk", PrimaryKind.Risk),
        Compliance when viewer.CanChange => ("Add requirement", PrimaryKind.Compliance),
        Documents when viewer.CanChange => ("New policy", PrimaryKind.Policy),
        Contracts when viewer.CanChangeContracts => ("Add contract", PrimaryKind.Contract),
        Actions when viewer.CanBoardChange => ("Add action", PrimaryKind.Action),
        Interests when viewer.CanBoardChange => ("Record an interest", PrimaryKind.Interest),
        Meetings when viewer.CanBoardChange && view == ViewResolutions => ("Add resolution", PrimaryKind.Resolution),
        Meetings when viewer.CanBoardChange && view == ViewMeetings => ("New meeting", PrimaryKind.Meeting),
        Finance when viewer.CanBoardChange => ("Add setting", PrimaryKind.Finance),
        _ => ("", PrimaryKind.None),
    };

    /// <summary>The tiles at the top of the overview. A tile to a tab the viewer cannot open is not offered.</summary>
    public static IReadOnlyList<Tile> Tiles(GovIndex g)
    {
        var tiles = new List<Tile>();
        // Each group of tiles follows the same rule as the tab it links to: shared tiles need
        // CanView, and the actions tile needs Board.
        if (g.Viewer.CanView)
        {
            var high = g.Centre.Risks.Count(r => GovernanceRules.IsHigh(GovIndex.Rating(r)));
            // Complaints and incidents may be null on the centre. Their tiles then print "—"
            // instead of a count, which keeps an absent register apart from an empty one.
            var open = g.Centre.Complaints?.Count(c => !c.Resolved);
            var recent = g.Centre.Incidents?.Count(i => g.InQuarter(i.Date));
            // This counts every requirement that is not Current, both due soon and overdue. The
            // tile warns only when at least one is overdue.
            var due = g.Centre.Compliance.Count(c => g.State(c) != ComplianceState.Current);
            tiles.Add(new Tile(high.ToString(GovIndex.Nz), "High or extreme risks", high > 0, Risks, null));
            tiles.Add(new Tile(open?.ToString(GovIndex.Nz) ?? "—", "Open complaints", false, Incidents, ViewComplaints));
            tiles.Add(new Tile(recent?.ToString(GovIndex.Nz) ?? "—",
                "Incidents in " + GovernanceRules.QuarterLabel(g.Today), false, Incidents, ViewIncidents));
            tiles.Add(new Tile(due.ToString(GovIndex.Nz), "Compliance due in 90 days",
                g.Centre.Compliance.Any(c => g.State(c) == ComplianceState.Overdue), Compliance, null));
        }
        if (g.Board)
        {
            var open = g.Centre.Actions.Count(a => a.Status == GovActionStatus.Open);
            var overdue = g.Centre.Actions.Count(g.Overdue);
            tiles.Add(new Tile(open.ToString(GovIndex.Nz),
                "Open Board actions" + (overdue > 0 ? $" · {overdue} overdue" : ""), overdue > 0, Actions, null));
        }
        return tiles;
    }

    /// <summary>
    /// Low and any unlisted rating carry no colour.
    /// </summary>
    public static Tone ToneOf(RiskRating r) => r switch
    {
        RiskRating.Medium => Tone.Warn,
        RiskRating.High or RiskRating.Extreme => Tone.Error,
        _ => Tone.None,
    };

    public static Tone ToneOf(PlanProgress p) => p switch
    {
        PlanProgress.Working => Tone.Warn,
        PlanProgress.Done => Tone.Ok,
        _ => Tone.None,
    };

    public static Tone ToneOf(ComplianceState s) => s switch
    {
        ComplianceState.DueSoon => Tone.Warn,
        ComplianceState.Overdue => Tone.Error,
        _ => Tone.None,
    };

    /// <summary>
    /// The contract's state depends on today's date, so Warn can change from one day to the next
    /// with no edit to the data.
    /// </summary>
    public static ContractRules.State ContractState(GovIndex g, GovContractDto c) =>
        ContractRules.StateOf(c.Start, c.End, c.FollowedBy, g.Today);

    /// <summary>The class a styled span takes.</summary>
    public static string? Attr(Tone t) => t switch
    {
        Tone.Warn => "warn", Tone.Error => "error", Tone.Ok => "ok", Tone.Muted => "muted", _ => null,
    };

    /// <summary>The report heading for a register.</summary>
    public static string RegisterWord(GovRegister r) => r switch
    {
        GovRegister.Plan or GovRegister.PlanActions => "Annual plan",
        GovRegister.Risks => "Risks",
        GovRegister.Compliance => "Compliance",
        GovRegister.Policies => "Policies and documents",
        GovRegister.Meetings => "Meetings",
        GovRegister.Actions => "Actions",
        GovRegister.Interests => "Interests",
        GovRegister.Resolutions => "Written resolutions",
        GovRegister.Finance => "Financial resilience",
        GovRegister.Contracts => "Contracts",
        _ => r.ToString(),
    };

    /// <summary>
    /// What the overview lists under "Needs attention": requirements due or overdue, documents
    /// past review, contracts ending, and (for the Board) overdue Board actions. Each register
    /// shows only to a viewer who may open its tab; Order is days to the date, most pressing first.
    /// </summary>
    public static IReadOnlyList<AttentionRow> Attention(GovIndex g)
    {
        var rows = new List<AttentionRow>();
        string When(DateTime d) => g.DaysTo(d) < 0 ? "Overdue since " + GovIndex.Day(d) : "Due " + GovIndex.Day(d);
        if (g.Viewer.CanView)
        {
            foreach (var c in g.Centre.Compliance)
            {
                var s = g.State(c);
                if (s == ComplianceState.Current) continue;
                rows.Add(new("c" + c.Id, "Compliance", c.Requirement, s == ComplianceState.Overdue ? "Overdue" : "Due soon",
                    ToneOf(s), g.Names(c.OwnerIds), When(c.NextDue), g.DaysTo(c.NextDue), new(ComplianceTarget, c.Id)));
            }
            foreach (var d in g.Centre.Documents.Where(g.ReviewOverdue))
                rows.Add(new("d" + d.Id, "Document", d.Title, "Review overdue", Tone.Error, g.OwnerOf(d),
                    When(d.NextReview!.Value), g.DaysTo(d.NextReview!.Value), new(DocumentTarget, d.Id)));
            foreach (var c in g.Centre.Contracts)
            {
                var s = ContractState(g, c);
                if (!s.Ending) continue;
                rows.Add(new("k" + c.Id, "Contract", c.Name, s.Word, s.Tone == "error" ? Tone.Error : Tone.Warn, c.Funder,
                    (s.DaysToEnd < 0 ? "Ended " : "Ends ") + GovIndex.Day(c.End), s.DaysToEnd, new(ContractTarget, c.Id)));
            }
        }
        if (g.Board)
            foreach (var a in g.Centre.Actions.Where(g.Overdue))
                rows.Add(new("a" + a.Id, "Board action", a.What, "Overdue", Tone.Error, g.Names(a.OwnerIds),
                    When(a.Due), g.DaysTo(a.Due), new(ActionTarget, a.Id)));
        return rows.OrderBy(r => r.Order).ToList();
    }

    private const string ComplianceTarget = "compliance", DocumentTarget = "document", ContractTarget = "contract", ActionTarget = "action";

    /// <summary>One row under "Needs attention", with the date.</summary>
    public sealed record AttentionRow(string Id, string What, string Item, string State,
        Tone Tone, string Owner, string When, int Order, GovTarget Target);

    public sealed record GovTab(string Key, string Label, string Glyph,
        TabGate Gate = TabGate.Shared, bool Divider = false);

    public sealed record Tile(string Count, string Label, bool Warn, string Tab, string? View);

    /// <summary>Which dialogue a tab's primary button opens.</summary>
    public enum PrimaryKind
    {
        /// <summary>
        /// New members belong at the end when values are stored or compared as numbers, since
        /// inserting one shifts the numbers of those after it.
        /// </summary>
        None, PlanAction, Risk, Compliance, Document, Action, Interest,
        Resolution, Meeting, Finance, Contract, Policy,
    }

    /// <summary>Which tab an "Open" link lands on, and the row it scrolls to.</summary>
    public sealed record GovTarget(string Kind, long Id);

    /// <summary>The colour a badge or row carries.</summary>
    public enum Tone { None, Warn, Error, Ok, Muted, Ink = None, Bad = Error, Good = Ok, Notice = Warn, Quiet = Muted }

    /// <summary>
    /// The order here is the order the tabs are shown in, and Pick's fallback takes the first
    /// shown. Tabs without a gate default to Shared.
    /// </summary>
    private static readonly GovTab[] All =
    [
        new(Overview, "Overview", "dashboard", TabGate.Either),
        new(Plan, "Annual plan", "chart"),
        new(Risks, "Risks", "alert"),
        new(Incidents, "Incidents and complaints", "flag"),
        new(Compliance, "Compliance", "calendar"),
        new(Documents, "Policies and documents", "document"),
        new(Contracts, "Contracts", "document", TabGate.Either),
        new(Meetings, "Meetings", "meet", TabGate.Board, Divider: true),
        new(Actions, "Actions", "tick", TabGate.Board),
        new(Interests, "Interests", "link", TabGate.Board),
        new(Finance, "Financial resilience", "money", TabGate.Board),
        new(History, "History", "clock", TabGate.Either, Divider: true),
    ];
}
