/*
 * Renders the left team pane straight into a RenderTreeBuilder. The header holds a count chip, the
 * filter box and an archive tab. The body holds a loading or empty state or the tree, then the
 * former-staff row, the system teams and the archived section. The tree comes from Rows, a flat
 * list in which each row carries a depth: Roots picks the depth-0 indexes, ChildrenOf finds a
 * row's direct children by scanning forward, and Node renders each row and recurses into its
 * children. The pane keeps no state of its own; every click or keystroke goes to the parent
 * through an EventCallback, and the parent then supplies new parameters.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams;

/// <summary>The left pane: a filter over the hierarchy tree, expand and collapse, coordination chips,
/// and, below the tree, the teams parked outside it: former staff, system teams, then archived ones.
/// The disclosures and rows are real buttons, with their expanded and pressed state exposed.</summary>
public class TeamHierarchyPane : ComponentBase
{
    /// <summary>
    /// Supplies the ManagesStructure flag, which gates both the archive tab and the archived
    /// section, and the SeesFormer flag, which gates the former-staff row.
    /// </summary>
    [Parameter, EditorRequired] public TeamsModel Model { get; set; } = default!;
    /// <summary>
    /// Order carries the tree's shape, because only depths are stored: each child must come after
    /// its parent and before that parent's next sibling. Rows.Count is also the number shown in the
    /// header chip, so it counts every row in the list, nested ones included.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<VisibleTeamNode> Rows { get; set; } = Array.Empty<VisibleTeamNode>();

    /// <summary>The filter as it is typed, so a server round trip never resets the box mid-keystroke.</summary>
    [Parameter] public string Filter { get; set; } = string.Empty;

    /// <summary>
    /// Compared with each row's Id in Node; null matches no row, so no row is shown pressed.
    /// </summary>
    [Parameter] public int? SelectedId { get; set; }

    /// <summary>True until the first load returns. The pane draws a few skeleton rows for that spell.</summary>
    [Parameter] public bool Loading { get; set; }
    /// <summary>
    /// Receives the raw, untrimmed text on every input event.
    /// </summary>
    [Parameter] public EventCallback<string> FilterChanged { get; set; }
    /// <summary>
    /// OnPick and OnToggle both receive the team Id; the pane neither selects nor expands anything
    /// itself.
    /// </summary>
    [Parameter] public EventCallback<int> OnPick { get; set; }
    [Parameter] public EventCallback<int> OnToggle { get; set; }

    // --- the archive ---

    /// <summary>Whether the section below the tree is open.</summary>
    [Parameter] public bool ShowArchived { get; set; }

    /// <summary>The archived rows; null until the section has been opened once.</summary>
    [Parameter] public List<TeamListDto>? Archived { get; set; }

    /// <summary>
    /// ArchivedLoading is checked before ArchivedFailure, so an earlier failure message is hidden
    /// while a reload is running.
    /// </summary>
    [Parameter] public bool ArchivedLoading { get; set; }
    [Parameter] public string? ArchivedFailure { get; set; }

    /// <summary>Toggles the open or closed state. Only ever wired for someone who manages structure.</summary>
    [Parameter] public EventCallback OnToggleArchived { get; set; }

    /// <summary>Restores a team.</summary>
    [Parameter] public EventCallback<TeamListDto> OnRestore { get; set; }

    /// <summary>The system teams banked beside the hierarchy; empty when there are none. Beside the
    /// hierarchy, not in it.</summary>
    [Parameter] public List<SystemTeamDto>? SystemTeams { get; set; }

    /// <summary>
    /// Receives the whole system-team DTO of the row whose Open button was clicked.
    /// </summary>
    [Parameter] public EventCallback<SystemTeamDto> OnOpenSystem { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The trimmed copy only decides which state shows and is quoted in the no-match message;
        // the input box still shows the untrimmed Filter. A filter of only spaces therefore counts
        // as no filter: with no rows it shows "No teams are visible to you", and the sections
        // below the tree stay visible.
        var filter = Filter.Trim();

        // This outer div closes at the very end of the method; the header div closes before the
        // body opens, and the body closes just before the outer div.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-hp");
        builder.AddAttribute(2, "data-tour", "teams-hierarchy");

        // Header: title, count, filter box and the archive toggle.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tm-hh");
        builder.AddMarkupContent(5, "<span class=\"tm-ht\">Hierarchy</span>\r\n        ");
        builder.OpenComponent<DsChip>(6);
        builder.AddComponentParameter(7, "Kind", "count");
        // Counts all rows passed in, not only roots; 2 roots with 3 visible children each give 8.
        builder.AddComponentParameter(8, "Label", Rows.Count.ToString());
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "tm-fil");
        builder.OpenElement(12, "span");
        builder.OpenComponent<DsStrokeIcon>(13);
        builder.AddComponentParameter(14, "Kind", "search");
        builder.AddComponentParameter(15, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n            ");
        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "type", "search");
        builder.AddAttribute(19, "placeholder", "Filter teams");
        builder.AddAttribute(20, "aria-label", "Filter teams by name or leader");
        // Only the parent's Filter is written back into the box. The pane holds no local copy, so
        // the parent has to return the typed text as Filter.
        builder.AddAttribute(21, "value", Filter);
        // A null event value becomes an empty string, so FilterChanged always receives a string.
        builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => FilterChanged.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
        builder.CloseElement();
        builder.CloseElement();
        // The same flag also guards the archived section below, so a true ShowArchived alone never
        // opens it for someone who lacks the flag.
        if (Model.ManagesStructure)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "dks");
            builder.AddAttribute(25, "data-bare", "1");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "dks-row");
            builder.OpenComponent<DsStripTab>(28);
            builder.AddComponentParameter(29, "Label", "Archived");
            builder.AddComponentParameter(30, "Pressed", true);
            builder.AddComponentParameter(31, "On", ShowArchived);
            // Archived is null until the section is first opened, which leaves Count null and
            // shows the tab with no number. N0 groups thousands in the current culture, e.g. 1234
            // becomes "1,234" in English.
            builder.AddComponentParameter(32, "Count", Archived?.Count.ToString("N0"));
            builder.AddComponentParameter(33, "Title", "Archived teams, out of the hierarchy");
            builder.AddComponentParameter(34, "OnClick", OnToggleArchived);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n\r\n    ");

        // Body: the tree, then what sits beside it.
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "tm-hb");
        // The branches are ordered loading first, then no match for a filter, then nothing visible
        // at all, and only then the tree.
        if (Loading)
        {
            builder.OpenComponent<DsStateLoading>(38);
            builder.AddComponentParameter(39, "Lines", 5);
            builder.AddComponentParameter(40, "Label", "Loading the teams");
            builder.CloseComponent();
        }
        else if (Rows.Count == 0 && filter.Length > 0)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tm-empty");
            builder.AddMarkupContent(43, "\r\n                No team or leader matches “");
            // AddContent writes the filter as encoded text, so whatever the user typed is shown as
            // typed and never becomes markup.
            builder.AddContent(44, filter);
            builder.AddMarkupContent(45, "”.\r\n                ");
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "tm-slink");
            // Clearing goes through FilterChanged with an empty string, the same path as typing,
            // so the parent resets the filter and supplies new rows.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterChanged.InvokeAsync(string.Empty)));
            builder.AddContent(50, "Clear the filter");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Rows.Count == 0)
        {
            builder.AddMarkupContent(51, "<div class=\"tm-empty\">No teams are visible to you.</div>");
        }
        else
        {
            // Only roots start here; Node renders every deeper row by recursing into its children.
            foreach (var r in Roots()) builder.AddContent(52, Node(r));
        }

        // A fixed, non-clickable row shown only to users with SeesFormer, and hidden while loading
        // or while a filter is active, because it is not a team that could match.
        if (Model.SeesFormer && !Loading && filter.Length == 0)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tm-arch");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tm-arow");
            builder.AddMarkupContent(57, "<span class=\"tm-sqi\">FS</span>\r\n                    ");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "tm-pbody");
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "tm-badges");
            builder.AddMarkupContent(62, "<span class=\"tm-nm\">Former staff and clients</span>");
            builder.OpenComponent<DsChip>(63);
            builder.AddComponentParameter(64, "Label", "System");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                        ");
            builder.AddMarkupContent(66, "<span class=\"tm-k\">Everyone who has left and finished offboarding. Beside the hierarchy, not in it, so no team sees them; only positions with View people who have left do. Find them in People, on Ended.</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The property pattern skips both null and empty lists and binds the list for the loop.
        if (!Loading && filter.Length == 0 && SystemTeams is { Count: > 0 } systemTeams)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "tm-arch");
            foreach (var st in systemTeams)
            {
                // Picks the singular only for exactly one, e.g. 1 gives "1 member" and 0 gives "0
                // members".
                var members = st.Members.Count == 1 ? "1 member" : $"{st.Members.Count} members";
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "tm-arow");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "tm-sqi");
                builder.AddContent(73, st.Badge);
                builder.CloseElement();
                builder.AddMarkupContent(74, "\r\n                        ");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "tm-pbody");
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "tm-badges");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "tm-nm");
                builder.AddContent(81, st.Name);
                builder.CloseElement();
                builder.OpenComponent<DsChip>(82);
                builder.AddComponentParameter(83, "Label", "System");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(84, "\r\n                            ");
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "tm-k");
                builder.AddContent(87, st.Job + " · " + members + ". Beside the hierarchy, not in it, so it gives nobody reach. Staff can choose it under To in Skywire.");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(88, "\r\n                        ");
                builder.OpenComponent<DsButtonControl>(89);
                builder.AddComponentParameter(90, "Label", "Open");
                builder.AddComponentParameter(91, "Title", "Open " + st.Name);
                // A C# foreach gives each pass its own st, so every Open button raises its own
                // team rather than the last one in the loop.
                builder.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create(this, () => OnOpenSystem.InvokeAsync(st)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Needs both the open state and the structure permission; the tab that sets ShowArchived
        // is itself shown only under the same permission.
        if (ShowArchived && Model.ManagesStructure)
        {
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tm-arch");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "tm-archh");
            builder.AddMarkupContent(97, "<span class=\"tm-archt\">Archived</span>");
            // The count chip appears only once Archived has been loaded; during the first load it
            // is still null, so no chip is shown.
            if (Archived is { } counted)
            {
                builder.OpenComponent<DsChip>(98);
                builder.AddComponentParameter(99, "Kind", "count");
                builder.AddComponentParameter(100, "Label", counted.Count.ToString());
                builder.CloseComponent();
            }
            builder.AddMarkupContent(101, "<span class=\"tm-gap\"></span>\r\n                    ");
            builder.AddMarkupContent(102, "<span class=\"tm-k\">Out of the hierarchy. History kept.</span>");
            builder.CloseElement();

            // Loading wins over failure, and failure wins over the list. If Archived is still
            // null, with no load running and no failure, only the header is drawn.
            if (ArchivedLoading)
            {
                builder.OpenComponent<DsStateLoading>(103);
                builder.AddComponentParameter(104, "Lines", 2);
                builder.AddComponentParameter(105, "Label", "Loading the archived teams");
                builder.CloseComponent();
            }
            else if (ArchivedFailure is { Length: > 0 })
            {
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "dbad");
                builder.AddContent(108, ArchivedFailure);
                builder.CloseElement();
            }
            else if (Archived is { Count: 0 })
            {
                // Shown only for a loaded, empty list, which is different from null, meaning not
                // yet loaded.
                builder.AddMarkupContent(109, "<span class=\"tm-k\">Nothing is archived. Archiving a team puts it here; its history stays readable and it can be restored.</span>");
            }
            else if (Archived is { } archived)
            {
                // Sorted on every render without changing the list, by ordinal comparison that
                // ignores case, so "alpha" comes before "Beta".
                foreach (var t in archived.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
                {
                    builder.OpenElement(110, "div");
                    builder.AddAttribute(111, "class", "tm-arow");
                    builder.OpenElement(112, "span");
                    builder.AddAttribute(113, "class", "tm-sqi");
                    builder.AddContent(114, TeamHierarchyRules.Badge(t.BadgeInitials, t.Name));
                    builder.CloseElement();
                    builder.AddMarkupContent(115, "\r\n                            ");
                    builder.OpenElement(116, "span");
                    builder.AddAttribute(117, "class", "tm-pbody");
                    builder.OpenElement(118, "span");
                    builder.AddAttribute(119, "class", "tm-badges");
                    builder.OpenElement(120, "span");
                    builder.AddAttribute(121, "class", "tm-nm");
                    builder.AddContent(122, t.Name);
                    builder.CloseElement();
                    builder.OpenComponent<DsChip>(123);
                    builder.AddComponentParameter(124, "Label", "Archived");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(125, "\r\n                                ");
                    builder.OpenElement(126, "span");
                    builder.AddAttribute(127, "class", "tm-k");
                    builder.AddContent(128, ArchivedMeta(t));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(129, "\r\n                            ");
                    builder.OpenElement(130, "button");
                    builder.AddAttribute(131, "type", "button");
                    builder.AddAttribute(132, "class", "tm-abtn");
                    // Each pass captures its own t, so Restore hands the parent the DTO of that
                    // row.
                    builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRestore.InvokeAsync(t)));
                    builder.AddContent(134, "Restore");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    // Every node at depth 0 is a root in the flat preorder walk.
    private IEnumerable<int> Roots() => Enumerable.Range(0, Rows.Count).Where(i => Rows[i].Row.Depth == 0);

    /// <summary>
    /// Scans forward from the row after i for as long as depths stay deeper than i's, and stops at
    /// the first row at the same depth or shallower, which is a sibling or belongs to a higher
    /// branch. Only rows exactly one level deeper are direct children. With depths [0,1,2,1,0],
    /// ChildrenOf(0) looks at 1, 2 and 3, keeps 1 and 3, and stops at 4.
    /// </summary>
    private List<int> ChildrenOf(int i)
    {
        var d = Rows[i].Row.Depth;
        var kids = new List<int>();
        for (var p = i + 1; p < Rows.Count && Rows[p].Row.Depth > d; p++)
        {
            if (Rows[p].Row.Depth == d + 1) kids.Add(p);
        }
        return kids;
    }

    /// <summary>
    /// Returns a fragment instead of writing to the caller's builder, so the body and a parent node
    /// can both add it with AddContent. Its fixed sequence numbers, 135 to 191, are kept apart from
    /// those in BuildRenderTree.
    /// </summary>
    private RenderFragment Node(int i) => builder =>
    {
        var v = Rows[i];
        var t = v.Row;
        var kids = ChildrenOf(i);
        // An int compared with a null int? gives false, so with no selection no row is pressed.
        var selected = t.Id == SelectedId;

        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "tm-node");
        // Taken from the row as given and not worked out here.
        builder.AddAttribute(137, "data-last", v.IsLastChild ? "1" : "0");
        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "tm-nwrap");
        // Whether a disclosure button is drawn depends on the row's HasChildren. Whether nested
        // nodes are drawn depends on rows actually following it in Rows, which is checked further
        // down.
        if (t.HasChildren)
        {
            builder.OpenElement(140, "button");
            builder.AddAttribute(141, "type", "button");
            builder.AddAttribute(142, "class", "tm-disc");
            builder.AddAttribute(143, "aria-expanded", v.IsExpanded ? "true" : "false");
            builder.AddAttribute(144, "title", v.IsExpanded ? "Hide the teams inside" : "Show the " + t.KidLabel);
            builder.AddAttribute(145, "aria-label", v.IsExpanded ? "Hide the teams inside " + t.Name : "Show the " + t.KidLabel + " " + t.Name);
            // The pane does not flip IsExpanded; the ▾ or ▸ arrow changes only once the parent
            // passes in rows with the new state.
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggle.InvokeAsync(t.Id)));
            builder.AddContent(147, v.IsExpanded ? "▾" : "▸");
            builder.CloseElement();
        }
        else
        {
            // An empty placeholder of the disclosure's width keeps leaf rows lined up with rows
            // that have a button.
            builder.AddMarkupContent(148, "<span class=\"tm-discp\"></span>");
        }
        builder.OpenElement(149, "button");
        builder.AddAttribute(150, "type", "button");
        builder.AddAttribute(151, "class", "tm-nrow");
        builder.AddAttribute(152, "data-sel", selected ? "1" : "0");
        // aria-pressed mirrors the data-sel flag, so assistive technology reads the same selection
        // that the styling shows.
        builder.AddAttribute(153, "aria-pressed", selected ? "true" : "false");
        builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(t.Id)));
        builder.OpenElement(155, "span");
        builder.AddAttribute(156, "class", "tm-sqi");
        builder.AddContent(157, t.Abbr);
        builder.CloseElement();
        builder.AddMarkupContent(158, "\r\n                    ");
        builder.OpenElement(159, "span");
        builder.AddAttribute(160, "style", "display:grid;gap:1px;min-width:0");
        builder.OpenElement(161, "span");
        builder.AddAttribute(162, "class", "tm-badges");
        builder.OpenElement(163, "span");
        builder.AddAttribute(164, "class", "tm-nm");
        builder.AddContent(165, t.Name);
        builder.CloseElement();
        if (t.ShowSystemTag)
        {
            builder.OpenComponent<DsChip>(166);
            builder.AddComponentParameter(167, "Label", "System");
            builder.CloseComponent();
        }
        if (t.IsCoordination)
        {
            builder.OpenComponent<DsChip>(168);
            builder.AddComponentParameter(169, "Label", "Coordination");
            builder.CloseComponent();
        }
        if (t.YourTag is { } yt)
        {
            builder.OpenComponent<DsChip>(170);
            builder.AddComponentParameter(171, "Label", yt);
            builder.AddComponentParameter(172, "Tone", "info");
            builder.CloseComponent();
        }
        // The children's label is shown next to the name only while collapsed; when expanded, the
        // children themselves are visible.
        if (t.HasChildren && !v.IsExpanded)
        {
            builder.OpenElement(173, "span");
            builder.AddAttribute(174, "class", "tm-inside");
            builder.AddContent(175, t.KidLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
        // A LeaderLine of length zero is left out entirely; the check reads Length, so the row
        // must supply a non-null string.
        if (t.LeaderLine.Length > 0)
        {
            builder.OpenElement(176, "span");
            builder.AddAttribute(177, "class", "tm-k tm-sub");
            builder.AddContent(178, t.LeaderLine);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(179, "\r\n                    ");
        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "tm-cnt");
        builder.OpenElement(182, "span");
        builder.AddAttribute(183, "class", "tm-cn");
        // Total and Split are written as given by the row; the pane does no counting of members.
        builder.AddContent(184, t.Total);
        builder.CloseElement();
        builder.OpenElement(185, "span");
        builder.AddAttribute(186, "class", "tm-k");
        builder.AddAttribute(187, "style", "white-space:nowrap");
        builder.AddContent(188, t.Split);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Needs both the expanded state and at least one direct child found by ChildrenOf. Each
        // child is added through Node, which repeats the same steps one level deeper.
        if (v.IsExpanded && kids.Count > 0)
        {
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "tm-kids");
            foreach (var k in kids) builder.AddContent(191, Node(k));
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    // The line under an archived team's name: who archived it and when, and how many people it ended
    // up holding. Nullable end to end, because an older archived team may carry no stamp at all.
    private static string ArchivedMeta(TeamListDto t)
    {
        // ArchivedAt is converted with NzClock.ToNz before formatting as day, short month and
        // four-digit year; without a stamp the fixed text is used instead.
        var when = t.ArchivedAt is { } at ? "Archived " + NzStamp.ToStamp(NzClock.ToNz(at), "d MMM yyyy") : "Archive date not recorded";
        // A null or empty name adds nothing, so the line never ends with a bare "by".
        var by = t.ArchivedByName is { Length: > 0 } who ? " by " + t.ArchivedByName : string.Empty;
        var held = t.MemberCount == 1 ? "1 member at the time" : $"{t.MemberCount} members at the time";
        // A team with no stamp, no name and 3 members gives "Archive date not recorded · 3 members
        // at the time".
        return when + by + " · " + held;
    }
}
