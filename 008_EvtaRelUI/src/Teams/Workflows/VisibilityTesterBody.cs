/*
 * Renders the visibility tester's body from the VisibilityTesterWorkflow given as Flow. Step 1 is
 * a searchable list of people to pick, and any other step shows the picked person, their teams,
 * and the team reach they get in each area. Typing calls Flow.SetPersonSearch and clicking a row
 * calls Flow.PickPerson, after which Blazor redraws from Flow; the component holds no state of its
 * own. The wording for each area's reach, its sensitive areas, its groups and the group headings
 * and notes comes from static helpers on WhoSeesWhatPersonRules. TeamsFor supplies the teams
 * listed for each group.
 */
#pragma warning disable CA1861
using System.Linq;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client.Admin;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The tester's two steps: choosing a person, then the team reach the rule gives them in each area.
/// </summary>
public class VisibilityTesterBody : ComponentBase
{
    /// <summary>
    /// Marked required and treated as never null: both views read Flow without a check.
    /// </summary>
    [Parameter, EditorRequired] public VisibilityTesterWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Only Step 1 shows the picker. Any other value shows the result view, and no loading flag
        // is checked for that view.
        if (Flow.Step == 1)
        {
                __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.AddAttribute(2, "data-fill", "1");
                    __builder.OpenElement(3, "label");
            __builder.AddAttribute(4, "class", "wf-srch");
            __builder.AddMarkupContent(5, "<span>⌕</span>\r\n            ");
                    __builder.OpenElement(6, "input");
            __builder.AddAttribute(7, "type", "search");
            __builder.AddAttribute(8, "placeholder", "Search staff and clients you can open");
            // The input shows Flow.PersonSearch, so whatever Flow stores, for example a trimmed
            // query, is what the box displays after the next render.
            __builder.AddAttribute(9, "value", 
                        Flow.PersonSearch);
            // oninput fires on every keystroke, so SetPersonSearch receives each partial query. A
            // null event value is turned into an empty string first.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(10, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { Flow.SetPersonSearch(e.Value?.ToString() ?? string.Empty); }));
            __builder.AddAttribute(11, "aria-label", "Search people");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "wf-list");
            __builder.AddAttribute(15, "data-cards", "1");
            // The loading placeholder and the "Nobody matches" hint exclude each other. The
            // foreach below still runs during loading, though, so any people Flow already holds
            // are listed under the placeholder.
            if (Flow.PeopleLoading)
            {
                __builder.OpenComponent<DsStateLoading>(16);
                __builder.AddComponentParameter(17, "Lines", (object?)(4));
                __builder.AddComponentParameter(18, "Label", (object?)("Loading people"));
                __builder.CloseComponent();
            }
            else if (Flow.People.Count == 0)
            {
                __builder.AddMarkupContent(19, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody matches. Keep typing, or clear the search.</span>");
            }

            foreach (var person in Flow.People)
            {
                // A row counts as selected when its UserId equals the picked person's. With nobody
                // picked, the left side is null and matches no row that has an id.
                var selected = Flow.Person?.UserId == person.UserId;
                        __builder.OpenElement(20, "button");
                __builder.AddAttribute(21, "type", "button");
                __builder.AddAttribute(22, "class", "wf-prow");
                __builder.AddAttribute(23, "data-on", selected ? "1" : "0");
                __builder.AddAttribute(24, "aria-pressed", selected ? "true" : "false");
                // The lambda captures this iteration's person, so each row picks the person it
                // shows.
                __builder.AddAttribute<MouseEventArgs>(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(() =>
                        {
                            Flow.PickPerson(person);
                            return;
                        })));
                        __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "wf-av");
                __builder.AddContent(28, 
                                person.Abbr);
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n                    ");
                        __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "class", "wf-pn");
                        __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "wf-pnm");
                __builder.AddContent(34, 
                                person.Name);
                __builder.CloseElement();
                        __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "wf-pmeta");
                __builder.AddContent(37, 
                                person.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n        ");
                    __builder.OpenElement(39, "span");
            __builder.AddAttribute(40, "class", "wf-hint");
            __builder.AddContent(41, 
                        Flow.PeopleNote);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        else
        {
                __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "wf-sc");
            // The result view lays out in order: a summary of person, position, teams and led
            // teams, then one block per area, then a fixed explanation.
            __builder.AddAttribute(44, "data-fill", "1");
            {
                // Reach may be null. The In and Leads rows treat null the same as an empty list
                // and show "No team".
                var r = Flow.Reach;

                        __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", "wf-sum");
                        __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "wf-sr");
                __builder.AddMarkupContent(49, "<span class=\"wf-sk\">Person</span>");
                        __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "wf-sv");
                // With no person picked, the name and position cells show a dash instead of being
                // left blank.
                __builder.AddContent(52, 
                                    Flow.Person?.Name ?? "—");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(53, "\r\n            ");
                        __builder.OpenElement(54, "div");
                __builder.AddAttribute(55, "class", "wf-sr");
                __builder.AddMarkupContent(56, "<span class=\"wf-sk\">Position</span>");
                        __builder.OpenElement(57, "span");
                __builder.AddAttribute(58, "class", "wf-sv");
                __builder.AddContent(59, 
                                    Flow.Person?.Role ?? "—");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(60, "\r\n            ");
                        __builder.OpenElement(61, "div");
                __builder.AddAttribute(62, "class", "wf-sr");
                __builder.AddMarkupContent(63, "<span class=\"wf-sk\">In</span>\r\n                ");
                        __builder.OpenElement(64, "span");
                __builder.AddAttribute(65, "class", "wf-sv");
                __builder.AddContent(66, 
                                    r is null || r.MemberOf.Count == 0 ? "No team" : string.Join(", ", r.MemberOf));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(67, "\r\n            ");
                        __builder.OpenElement(68, "div");
                __builder.AddAttribute(69, "class", "wf-sr");
                __builder.AddMarkupContent(70, "<span class=\"wf-sk\">Leads</span>\r\n                ");
                        __builder.OpenElement(71, "span");
                __builder.AddAttribute(72, "class", "wf-sv");
                __builder.AddContent(73, 
                                    r is null || r.Leads.Count == 0 ? "No team" : string.Join(", ", r.Leads));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(74, "\r\n\r\n        ");
                        __builder.OpenElement(75, "div");
                __builder.AddAttribute(76, "class", "wf-list");
                __builder.AddAttribute(77, "data-cards", "1");
                // For each area in Reaches, this draws a header row with the area's label and its
                // reach chip, then optional hints, then one row per group.
                foreach (var a in Flow.Reaches)
                {
                            __builder.OpenElement(78, "div");
                    __builder.AddAttribute(79, "class", "wf-bulk");
                            __builder.OpenElement(80, "span");
                    __builder.AddAttribute(81, "class", "wf-bl");
                    __builder.AddContent(82, 
                                        a.Label);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(83, "\r\n                    ");
                            __builder.OpenElement(84, "span");
                    __builder.AddAttribute(85, "class", "wf-chip");
                    __builder.AddContent(86, 
                                        WhoSeesWhatPersonRules.ReachLine(a));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // AreasLine can come back null or empty. The { Length: > 0 } pattern skips
                    // both, so the hint span appears only when it has text.
                    var sensitive = WhoSeesWhatPersonRules.AreasLine(a);
                    if (sensitive is { Length: > 0 })
                    {
                                __builder.OpenElement(87, "span");
                        __builder.AddAttribute(88, "class", "wf-hint");
                        __builder.AddContent(89, 
                                            sensitive);
                        __builder.CloseElement();
                    }

                    // The "no team reaches them" message needs three conditions together: the area
                    // is not open to everyone, no team is listed, and Depth is not zero.
                    if (!a.Everyone && a.Teams.Count == 0 && a.Depth != 0)
                    {
                        __builder.AddMarkupContent(90, "<span class=\"wf-hint\">No team reaches them here: they are in none and lead none. Only their own records, and whoever they are booked with.</span>");
                    }

                    foreach (var g in WhoSeesWhatPersonRules.Groups(a))
                    {
                        // teams is computed once per group and used twice, for the joined names
                        // and for the count badge, so the two always agree.
                        var teams = WhoSeesWhatPersonRules.TeamsFor(r, a, g);
                                    __builder.OpenElement(91, "div");
                        __builder.AddAttribute(92, "class", "wf-prow");
                        __builder.AddAttribute(93, "data-static", "1");
                                __builder.OpenElement(94, "span");
                        __builder.AddAttribute(95, "class", "wf-pn");
                                    __builder.OpenElement(96, "span");
                        __builder.AddAttribute(97, "class", "wf-pnm");
                        __builder.AddContent(98, 
                                                WhoSeesWhatPersonRules.Heading(g));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(99, "\r\n                            ");
                                    __builder.OpenElement(100, "span");
                        __builder.AddAttribute(101, "class", "wf-pmeta");
                        // The group's team names are joined with ", ": two teams A and B give "A,
                        // B". An empty group gives an empty string, while the badge beside it
                        // shows 0.
                        __builder.AddContent(102, 
                                                string.Join(", ", teams.Select(
                                    (WhoSeesWhatTeamDto t) =>
                                    {
                                        return t.Name;
                                    })));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(103, "\r\n                            ");
                                    __builder.OpenElement(104, "span");
                        __builder.AddAttribute(105, "class", "wf-pmeta");
                        __builder.AddContent(106, 
                                                WhoSeesWhatPersonRules.Note(g));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(107, "\r\n                        ");
                                    __builder.OpenElement(108, "span");
                        __builder.AddAttribute(109, "class", "wf-oc");
                        __builder.AddContent(110, 
                                            teams.Count);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(111, "\r\n\r\n        ");
                // The closing explanation is fixed text, and it is shown after every area,
                // whatever the reach.
                __builder.AddMarkupContent(112, "<div class=\"wf-warn\"><span class=\"wf-tag\">How</span>\r\n            <span>\r\n                This is the rule the server applies, for each area. It covers team reach only: a permission decides\r\n                whether their position opens an area at all, and rank decides which records in reach open. Everyone\r\n                sees their own records.\r\n            </span></div>");
            }

            __builder.CloseElement();
        }
    }
}
