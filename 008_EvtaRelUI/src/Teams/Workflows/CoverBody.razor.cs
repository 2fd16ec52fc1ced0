/*
 * Draws one of three screens from the CoverWorkflow in Flow, chosen by Flow.Step: 1 collects the
 * manager and the leave dates, 2 lists teams to toggle with a coverer picker for each, and any
 * other value shows a read-only summary per chosen team. The component keeps no state of its own.
 * Every click, search keystroke and date change calls a Flow method, and the next render reads
 * Flow again. Each callback is created with this component as receiver, so ComponentBase
 * re-renders it after the handler finishes. Sequence numbers are fixed per source position, as the
 * render tree diff expects, so they repeat inside loops and must stay constants.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// What the leave-cover drawer shows, step by step. Step 1 is the manager and their dates; step 2 is each team with who covers it;
/// step 3 is what happens next. This only ever renders the middle of the drawer.
/// </summary>
public class CoverBody : ComponentBase
{
    /// <summary>The drawer's state.</summary>
    [Parameter, EditorRequired] public CoverWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// The tree is built by hand, and each Open call is matched by a Close call within the same
    /// branch. Adding an element means adding both calls, or the nesting shifts for everything
    /// rendered after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Flow.Step is read once at the top, so one render never mixes parts of two steps.
        if (Flow.Step == 1)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");
            // When Behalf is true the viewer must search for and pick the manager on leave.
            // Otherwise the viewer is the one on leave, and only a fixed tile names them.
            if (Flow.Behalf)
            {
                builder.AddMarkupContent(2, "<div class=\"wf-f\"><span>Manager on leave</span></div>\r\n            ");
                builder.OpenElement(3, "label");
                builder.AddAttribute(4, "class", "wf-srch");
                builder.AddMarkupContent(5, "<span>⌕</span>\r\n                ");
                builder.OpenElement(6, "input");
                builder.AddAttribute(7, "type", "search");
                builder.AddAttribute(8, "placeholder", "Search people who lead a team");
                builder.AddAttribute(9, "value", Flow.ManagerSearch);
                // A null event value becomes an empty string, so SetManagerSearch never receives
                // null. The typed text lands in Flow.ManagerSearch and is written back into value
                // on the next render.
                builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetManagerSearch(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(11, "aria-label", "Search people who lead a team");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n            ");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "wf-list");
                builder.AddAttribute(15, "data-cards", "1");
                builder.AddAttribute(16, "role", "radiogroup");
                builder.AddAttribute(17, "aria-label", "Manager on leave");
                // The loading placeholder appears only while Loading is true and Options is still
                // null. A later load with options already present keeps the current rows on screen
                // instead. The manager loop below runs whether or not the placeholder is shown.
                if (Flow.Loading && Flow.Options is null)
                {
                    builder.OpenComponent<DsStateLoading>(18);
                    builder.AddComponentParameter(19, "Lines", 3);
                    builder.AddComponentParameter(20, "Label", "Loading the managers");
                    builder.CloseComponent();
                }
                foreach (var manager in Flow.Managers)
                {
                    // A row counts as chosen when its UserId equals Flow.ManagerUserId. That one
                    // value drives both the data-on styling hook and aria-checked for screen
                    // readers, so the two cannot disagree.
                    var chosen = Flow.ManagerUserId == manager.UserId;
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "type", "button");
                    builder.AddAttribute(23, "class", "wf-prow");
                    builder.AddAttribute(24, "data-on", chosen ? "1" : "0");
                    builder.AddAttribute(25, "role", "radio");
                    builder.AddAttribute(26, "aria-checked", chosen ? "true" : "false");
                    // The lambda captures this pass's manager, and C# foreach gives a fresh
                    // variable on each pass, so each row picks its own user.
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Flow.PickManager(manager.UserId)));
                    builder.AddMarkupContent(28, "<span class=\"wf-rad\"></span>\r\n                        ");
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "wf-av");
                    // TeamHierarchyRules.Abbr turns the name into the avatar text, and the full
                    // name follows in the wf-pnm span.
                    builder.AddContent(31, TeamHierarchyRules.Abbr(manager.Name));
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\r\n                        ");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "wf-pn");
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "wf-pnm");
                    builder.AddContent(37, manager.Name);
                    builder.CloseElement();
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "wf-pmeta");
                    builder.AddContent(40, manager.Teams);
                    builder.CloseElement();
                    builder.CloseElement();
                    // A null Flag adds no badge. Any string, even an empty one, still renders the
                    // wf-oc span.
                    if (manager.Flag is string flag)
                    {
                        builder.OpenElement(41, "span");
                        builder.AddAttribute(42, "class", "wf-oc");
                        builder.AddContent(43, flag);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "wf-tile");
                builder.AddMarkupContent(46, "<span class=\"wf-tk\">On leave</span>");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "wf-tv");
                // A non-empty ViewerName N gives "You, N", and an empty name gives just "You".
                builder.AddContent(49, Flow.ViewerName.Length > 0 ? "You, " + Flow.ViewerName : "You");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "wf-two");
            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "wf-f");
            builder.AddMarkupContent(54, "<span>First day away</span>\r\n                ");
            builder.OpenComponent<DsDateField<string>>(55);
            // The date goes to DsDateField as yyyy-MM-dd text, or as null when Flow.From is unset.
            builder.AddComponentParameter(56, "Value", Flow.From?.ToString("yyyy-MM-dd"));
            // ParseDate runs DateTime.TryParse on the event text and keeps only the date part.
            // Text that does not parse, or no text, reaches SetFrom as null instead of throwing.
            builder.AddComponentParameter(57, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetFrom(ParseDate(e.Value))));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n            ");
            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "wf-f");
            builder.AddMarkupContent(61, "<span>Last day away</span>\r\n                ");
            builder.OpenComponent<DsDateField<string>>(62);
            builder.AddComponentParameter(63, "Value", Flow.To?.ToString("yyyy-MM-dd"));
            // The last day takes the same path. This component never compares From with To, so any
            // ordering rule belongs to Flow.
            builder.AddComponentParameter(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetTo(ParseDate(e.Value))));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n        ");
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "wf-hint");
            // DatesHint comes from Flow and is shown under both date boxes, whether or not the
            // viewer acts for someone else.
            builder.AddContent(68, Flow.DatesHint);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Flow.Step == 2)
        {
            // Step 2 emits one card per entry in Flow.Teams inside a box marked data-fill, which
            // only this step sets.
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "wf-sc");
            builder.AddAttribute(71, "data-fill", "1");
            foreach (var team in Flow.Teams)
            {
                // Included is read once per team and reused for the styling hook, aria-pressed and
                // whether the card body renders. All three therefore agree within one render.
                var included = Flow.Included(team.TeamId);
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "wf-tcard");
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "type", "button");
                builder.AddAttribute(76, "class", "wf-prow");
                builder.AddAttribute(77, "data-on", included ? "1" : "0");
                // aria-pressed marks this row as a toggle, while the manager and coverer rows use
                // radio roles.
                builder.AddAttribute(78, "aria-pressed", included ? "true" : "false");
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Flow.ToggleTeam(team.TeamId)));
                builder.AddMarkupContent(80, "<span class=\"wf-chk\" style=\"margin:0\"></span>\r\n                    ");
                builder.OpenElement(81, "span");
                builder.AddAttribute(82, "class", "wf-pn");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "wf-pnm");
                builder.AddContent(85, team.Name);
                builder.CloseElement();
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "wf-pmeta");
                builder.AddContent(88, Flow.LeadLine(team));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // A team that is not included shows only its header row. An included team shows
                // either a clash warning or a coverer picker, never both.
                if (included)
                {
                    // A non-null Clash replaces the picker entirely. No coverer can be chosen for
                    // that team on this screen while Clash holds text.
                    if (team.Clash is string clash)
                    {
                        builder.OpenElement(89, "div");
                        builder.AddAttribute(90, "class", "wf-warn");
                        builder.AddMarkupContent(91, "<span class=\"wf-tag\">Taken</span>");
                        builder.OpenElement(92, "span");
                        builder.AddContent(93, clash);
                        builder.AddContent(94, " Pick other dates, or leave this team out.");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(95, "<div class=\"wf-f\"><span>Covered by</span></div>\r\n                        ");
                        builder.OpenElement(96, "label");
                        builder.AddAttribute(97, "class", "wf-srch");
                        builder.AddMarkupContent(98, "<span>⌕</span>\r\n                            ");
                        builder.OpenElement(99, "input");
                        builder.AddAttribute(100, "type", "search");
                        builder.AddAttribute(101, "placeholder", "Search staff");
                        // Every included team's search box reads and writes the same Flow.Search,
                        // so typing in one changes the text shown in all of them.
                        builder.AddAttribute(102, "value", Flow.Search);
                        builder.AddAttribute(103, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Flow.SetSearch(e.Value?.ToString() ?? string.Empty)));
                        builder.AddAttribute(104, "aria-label", "Search staff");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(105, "\r\n                        ");
                        builder.OpenElement(106, "div");
                        builder.AddAttribute(107, "class", "wf-list");
                        builder.AddAttribute(108, "data-cards", "1");
                        builder.AddAttribute(109, "role", "radiogroup");
                        builder.AddAttribute(110, "aria-label", "Who covers " + team.Name);
                        // CoverersFor is called once per team per render. Its result serves both
                        // the empty check and the loop.
                        var coverers = Flow.CoverersFor(team.TeamId);
                        // An empty list adds a hint instead of rows. The radiogroup element is
                        // still emitted, so the card keeps its layout.
                        if (coverers.Count == 0)
                        {
                            builder.AddMarkupContent(111, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody matches. Keep typing, or clear the search.</span>");
                        }
                        foreach (var person in coverers)
                        {
                            // Pick gives the team's current choice or null. With no pick the left
                            // side is null, so rows with a real UserId stay unchecked.
                            var picked = Flow.Pick(team.TeamId)?.UserId == person.UserId;
                            builder.OpenElement(112, "button");
                            builder.AddAttribute(113, "type", "button");
                            builder.AddAttribute(114, "class", "wf-prow");
                            builder.AddAttribute(115, "data-on", picked ? "1" : "0");
                            builder.AddAttribute(116, "role", "radio");
                            builder.AddAttribute(117, "aria-checked", picked ? "true" : "false");
                            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => Flow.PickCoverer(team.TeamId, person.UserId)));
                            builder.AddMarkupContent(119, "<span class=\"wf-rad\"></span>\r\n                                    ");
                            builder.OpenElement(120, "span");
                            builder.AddAttribute(121, "class", "wf-av");
                            builder.AddContent(122, TeamHierarchyRules.Abbr(person.Name));
                            builder.CloseElement();
                            builder.AddMarkupContent(123, "\r\n                                    ");
                            builder.OpenElement(124, "span");
                            builder.AddAttribute(125, "class", "wf-pn");
                            builder.OpenElement(126, "span");
                            builder.AddAttribute(127, "class", "wf-pnm");
                            builder.AddContent(128, person.Name);
                            builder.CloseElement();
                            builder.OpenElement(129, "span");
                            builder.AddAttribute(130, "class", "wf-pmeta");
                            builder.AddContent(131, person.Role);
                            builder.CloseElement();
                            builder.CloseElement();
                            if (person.Flag is string flag)
                            {
                                builder.OpenElement(132, "span");
                                builder.AddAttribute(133, "class", "wf-oc");
                                // FlagWarns selects the warn tone. Passing null as the value makes
                                // Blazor leave data-tone off the element rather than render it
                                // empty.
                                builder.AddAttribute(134, "data-tone", person.FlagWarns ? "warn" : null);
                                builder.AddContent(135, flag);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            // NotIncluded entries from all teams are flattened into one list, in team order. They
            // are listed once at the bottom rather than under each team.
            var notIncluded = Flow.Teams.SelectMany(t => t.NotIncluded).ToList();
            if (notIncluded.Count > 0)
            {
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "wf-nots");
                builder.AddMarkupContent(138, "<span class=\"wf-tk\">Not included</span>");
                foreach (var child in notIncluded)
                {
                    builder.OpenElement(139, "span");
                    builder.AddAttribute(140, "class", "wf-hint");
                    builder.OpenElement(141, "b");
                    builder.AddContent(142, child.Name);
                    builder.CloseElement();
                    // A null LeaderName adds an empty string, so the row is just the bold name.
                    // Otherwise it reads " · led by " plus the leader.
                    builder.AddContent(143, child.LeaderName is string leader ? " · led by " + leader : "");
                    builder.CloseElement();
                }
                builder.OpenElement(144, "span");
                builder.AddAttribute(145, "class", "wf-hint");
                // ChildHint is added once, after all entries, and only when at least one entry
                // exists.
                builder.AddContent(146, Flow.ChildHint);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Any Step other than 1 or 2 lands here, not only 3. This branch renders one block per
            // entry in Flow.Chosen.
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "wf-sc");
            // Chosen yields team and coverer pairs, and the loop deconstructs each one. Every
            // block is therefore about exactly one team and the person picked for it.
            foreach (var (team, coverer) in Flow.Chosen)
            {
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "wf-three");
                builder.OpenElement(151, "span");
                builder.AddAttribute(152, "class", "wf-tile");
                builder.AddMarkupContent(153, "<span class=\"wf-tk\">Team</span>");
                builder.OpenElement(154, "span");
                builder.AddAttribute(155, "class", "wf-tv");
                builder.AddContent(156, team.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(157, "\r\n                ");
                builder.OpenElement(158, "span");
                builder.AddAttribute(159, "class", "wf-tile");
                builder.AddMarkupContent(160, "<span class=\"wf-tk\">Covered by</span>");
                builder.OpenElement(161, "span");
                builder.AddAttribute(162, "class", "wf-tv");
                builder.AddContent(163, coverer.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(164, "\r\n                ");
                builder.OpenElement(165, "span");
                builder.AddAttribute(166, "class", "wf-tile");
                builder.AddMarkupContent(167, "<span class=\"wf-tk\">Dates</span>");
                builder.OpenElement(168, "span");
                builder.AddAttribute(169, "class", "wf-tv");
                // From and To are unwrapped with ! and .Value, so this branch relies on both dates
                // being set before it renders. The same pair feeds WillOpen below.
                builder.AddContent(170, LeaveCoverBoard.Compact(Flow.From!.Value, Flow.To!.Value));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(171, "\r\n            ");
                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", "wf-dchg");
                builder.OpenElement(174, "div");
                builder.AddAttribute(175, "class", "wf-dline");
                builder.AddMarkupContent(176, "<span class=\"wf-eye2\">↗</span>");
                builder.OpenElement(177, "span");
                builder.AddContent(178, LeaveCoverAsk.GoesLine(coverer));
                builder.CloseElement();
                builder.CloseElement();
                // The behalf line is added only when AsksForSomeoneElse is true, and it names
                // Flow.ManagerName rather than the viewer.
                if (Flow.AsksForSomeoneElse)
                {
                    builder.OpenElement(179, "div");
                    builder.AddAttribute(180, "class", "wf-dline");
                    builder.AddMarkupContent(181, "<span class=\"wf-eye2\">↗</span>");
                    builder.OpenElement(182, "span");
                    builder.AddContent(183, LeaveCoverAsk.BehalfLine(Flow.ManagerName));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                // RankLine receives the coverer, the team and Flow.ManagerUserId. A null result
                // adds no Check block, while any string shows under the Check tag.
                if (LeaveCoverAsk.RankLine(coverer, team, Flow.ManagerUserId) is string rankLine)
                {
                    builder.OpenElement(184, "div");
                    builder.AddAttribute(185, "class", "wf-warn");
                    builder.AddMarkupContent(186, "<span class=\"wf-tag\">Check</span>");
                    builder.OpenElement(187, "span");
                    builder.AddContent(188, rankLine);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(189, "div");
                builder.AddAttribute(190, "class", "wf-will");
                builder.OpenElement(191, "span");
                builder.AddAttribute(192, "class", "wf-wt");
                // The closing block is a title followed by three lines from WillOpen, WillToDoList
                // and WillEnd. Each is given the coverer, plus whichever Flow values it needs,
                // such as MovingKinds or the behalf flag and manager name.
                builder.AddContent(193, LeaveCoverAsk.WillTitle(coverer));
                builder.CloseElement();
                builder.AddMarkupContent(194, "\r\n                ");
                builder.OpenElement(195, "span");
                builder.AddAttribute(196, "class", "wf-wl");
                builder.AddMarkupContent(197, "<span>›</span>");
                builder.OpenElement(198, "span");
                builder.AddContent(199, LeaveCoverAsk.WillOpen(coverer, team, Flow.From!.Value, Flow.To!.Value,
                    Flow.AsksForSomeoneElse, Flow.ManagerName));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(200, "\r\n                ");
                builder.OpenElement(201, "span");
                builder.AddAttribute(202, "class", "wf-wl");
                builder.AddMarkupContent(203, "<span>›</span>");
                builder.OpenElement(204, "span");
                builder.AddContent(205, LeaveCoverAsk.WillToDoList(coverer, Flow.MovingKinds));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(206, "\r\n                ");
                builder.OpenElement(207, "span");
                builder.AddAttribute(208, "class", "wf-wl");
                builder.AddMarkupContent(209, "<span>›</span>");
                builder.OpenElement(210, "span");
                builder.AddContent(211, LeaveCoverAsk.WillEnd(coverer, Flow.AsksForSomeoneElse, Flow.ManagerName));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    // A date box hands back text in the browser's own format.
    private static DateTime? ParseDate(object? value) =>
        DateTime.TryParse(value?.ToString(), out var d) ? d.Date : null;
}
