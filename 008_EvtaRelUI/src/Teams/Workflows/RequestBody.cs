/*
 * Renders the body of the modal for asking that one person be added to or removed from a team. It
 * reads from a RequestWorkflow and writes back only through that flow's setters. Step 1 collects
 * the direction, the team, the search text and the person. Step 2 shows what is asked and who
 * receives it, and collects the reason. Any other step shows a summary before sending. The
 * direction and team setters are awaited, so the re-render Blazor runs for this component's
 * callbacks comes after they finish, and whatever they change in the flow shows in the same
 * render.
 */
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
///     Ask for it — what the modal body is.
///     Which way, whose, why, then where it goes.
///     When nobody is offered, the body says so.
/// </summary>
public class RequestBody : ComponentBase
{
	/// <summary>
	/// Shared by every instance; its string values add and remove are mapped back to RequestAction
	/// in the ValueChanged handler below, so the two places must agree.
	/// </summary>
	private static readonly IReadOnlyList<DsSegment.Option> Directions =
	[
		new DsSegment.Option("add", "Add someone to a team"),
		new DsSegment.Option("remove", "Remove someone from a team")
	];

	[Parameter, EditorRequired] public RequestWorkflow Flow { get; set; } = default!;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (Flow.Step == 1)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "wf-sc");
			__builder.AddAttribute(2, "data-fill", "1");
			__builder.OpenComponent<DsSegment>(3);
			__builder.AddComponentParameter(4, "Fill", true);
			__builder.AddComponentParameter(5, "Options", Directions);
			// The selection is driven by IsAdd, so the segment always shows the direction the flow
			// holds rather than the last click.
			__builder.AddComponentParameter(6, "Value", Flow.IsAdd ? "add" : "remove");
			__builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, async v =>
				await Flow.SetDirectionAsync(v == "add" ? RequestAction.Add : RequestAction.Remove)));
			__builder.AddComponentParameter(8, "AriaLabel", "Add or remove");
			__builder.CloseComponent();
			__builder.AddMarkupContent(9, "\n        ");
			__builder.OpenElement(10, "div");
			__builder.AddAttribute(11, "class", "wf-f");
			__builder.AddMarkupContent(12, "<span>Team</span>\n            ");
			__builder.OpenElement(13, "select");
			// With no team chosen the value is an empty string; there is no placeholder option, so
			// only a team id can match an option.
			__builder.AddAttribute(14, "value", Flow.TeamId?.ToString() ?? "");
			__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(15, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, async e
				=> await Flow.SetTeamAsync(int.TryParse(e.Value?.ToString(), out var id) ? id : null)));
			__builder.AddAttribute(16, "aria-label", "Team");
			foreach (var team in Flow.Teams)
			{
				__builder.OpenElement(17, "option");
				__builder.AddAttribute(18, "value", team.Id);
				__builder.AddContent(19, team.Name);
				// The leader suffix is added only when a leader name exists; a team with no leader
				// shows its name alone.
				__builder.AddContent(20, team.LeaderName is null ? "" : " — led by " + team.LeaderName);
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(21, "\n        ");
			__builder.OpenElement(22, "label");
			__builder.AddAttribute(23, "class", "wf-srch");
			__builder.AddMarkupContent(24, "<span>⌕</span>\n            ");
			__builder.OpenElement(25, "input");
			__builder.AddAttribute(26, "type", "search");
			__builder.AddAttribute(27, "placeholder", Flow.SearchLabel);
			__builder.AddAttribute(28, "value", Flow.Search);
			// Each keystroke goes to SetSearch; the search text is also read below to choose the
			// empty-list message.
			__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(29, "oninput", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
			{
				Flow.SetSearch(e.Value?.ToString() ?? string.Empty);
			}));
			__builder.AddAttribute(30, "aria-label", Flow.SearchLabel);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(31, "\n        ");
			__builder.OpenElement(32, "div");
			__builder.AddAttribute(33, "class", "wf-list");
			__builder.AddAttribute(34, "data-cards", "1");
			// The loading state takes precedence over the empty message; the empty message needs
			// loading finished and no people.
			if (Flow.PeopleLoading)
			{
				__builder.OpenComponent<DsStateLoading>(35);
				__builder.AddComponentParameter(36, "Lines", 4);
				__builder.AddComponentParameter(37, "Label", "Loading people");
				__builder.CloseComponent();
			}
			else if (Flow.People.Count == 0)
			{
				__builder.OpenElement(38, "span");
				__builder.AddAttribute(39, "class", "wf-hint");
				__builder.AddAttribute(40, "style", "padding:4px 6px");
				// Any search text left after Trim means the filter found nothing; a blank search
				// falls through to the direction. For example, a search of three spaces counts as
				// blank, so on remove it reads that nobody in the team can be removed by request.
				__builder.AddContent(41, Flow.Search.Trim().Length > 0
					? "Nobody matches. Keep typing, or clear the search."
					: Flow.IsAdd ? "Nobody is available." : "Nobody in this team can be removed by request.");
				__builder.CloseElement();
			}
			// The rows follow whichever state was rendered above; with no people the loop adds
			// nothing.
			foreach (var person in Flow.People)
			{
				// A row is pressed when its UserId equals that of the chosen person; with no
				// person chosen the comparison is false for every row.
				var on = Flow.Person?.UserId == person.UserId;
				__builder.OpenElement(42, "button");
				__builder.AddAttribute(43, "type", "button");
				__builder.AddAttribute(44, "class", "wf-prow");
				__builder.AddAttribute(45, "data-on", on ? "1" : "0");
				__builder.AddAttribute(46, "aria-pressed", on ? "true" : "false");
				// A foreach variable is fresh on each pass, so each button's handler passes its
				// own row's person to Flow.Pick.
				__builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(47, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Flow.Pick(person)));
				__builder.AddMarkupContent(48, "<span class=\"wf-chk\" style=\"margin:0\"></span>\n                    ");
				__builder.OpenElement(49, "span");
				__builder.AddAttribute(50, "class", "wf-pn");
				__builder.OpenElement(51, "span");
				__builder.AddAttribute(52, "class", "wf-pnm");
				__builder.AddContent(53, person.Name);
				__builder.CloseElement();
				__builder.OpenElement(54, "span");
				__builder.AddAttribute(55, "class", "wf-pmeta");
				__builder.AddContent(56, person.Role);
				__builder.CloseElement();
				__builder.CloseElement();
				var flag = person.Flag;
				// The chip appears only for a non-null flag.
				if (flag is not null)
				{
					__builder.OpenElement(57, "span");
					__builder.AddAttribute(58, "class", "wf-chip");
					__builder.AddContent(59, flag);
					__builder.CloseElement();
				}
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.AddMarkupContent(60, "\n        ");
			__builder.OpenElement(61, "span");
			__builder.AddAttribute(62, "class", "wf-hint");
			__builder.AddContent(63, Flow.DirectionHint);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		else if (Flow.Step == 2)
		{
			__builder.OpenElement(64, "div");
			__builder.AddAttribute(65, "class", "wf-sc");
			__builder.OpenElement(66, "div");
			__builder.AddAttribute(67, "class", "wf-two");
			__builder.OpenElement(68, "span");
			__builder.AddAttribute(69, "class", "wf-tile");
			__builder.AddMarkupContent(70, "<span class=\"wf-tk\">Asking for</span>");
			__builder.OpenElement(71, "span");
			__builder.AddAttribute(72, "class", "wf-tv");
			__builder.AddAttribute(73, "style", "font-size:var(--font-size-body)");
			__builder.AddContent(74, Flow.AskLine);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(75, "\n            ");
			__builder.OpenElement(76, "span");
			__builder.AddAttribute(77, "class", "wf-tile");
			__builder.AddMarkupContent(78, "<span class=\"wf-tk\">Goes to</span>");
			__builder.OpenElement(79, "span");
			__builder.AddAttribute(80, "class", "wf-tv");
			__builder.AddAttribute(81, "style", "font-size:var(--font-size-body)");
			__builder.AddContent(82, Flow.RoutedTo);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(83, "\n        ");
			__builder.OpenElement(84, "div");
			__builder.AddAttribute(85, "class", "wf-f");
			// Marked Required in the label only; this component runs no check on the reason, it
			// only passes each keystroke to SetReason.
			__builder.AddMarkupContent(86, "<span>Reason <span class=\"wf-req\">Required</span></span>\n            ");
			__builder.OpenElement(87, "textarea");
			__builder.AddAttribute(88, "value", Flow.Reason);
			__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(89, "oninput", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
			{
				Flow.SetReason(e.Value?.ToString() ?? string.Empty);
			}));
			__builder.AddAttribute(90, "aria-label", "Reason");
			__builder.CloseElement();
			__builder.AddMarkupContent(91, "\n            ");
			// Given the same Reason as the textarea, so it sees the text typed on this render.
			__builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(92);
			__builder.AddComponentParameter(93, "Value", Flow.Reason);
			__builder.AddComponentParameter(94, "Label", "Reason for the request");
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(95, "\n        ");
			__builder
				.AddMarkupContent(96, "<div class=\"wf-nots\"><span class=\"wf-tk\">Not asked for here</span>\n            <span class=\"wf-hint\">A request changes one person's membership of one team. Anything structural — a new team, a merge, an archive — is not a request and is done by an administrator.</span></div>");
			__builder.CloseElement();
		}
		else
		{
			__builder.OpenElement(97, "div");
			__builder.AddAttribute(98, "class", "wf-sc");
			__builder.OpenElement(99, "div");
			__builder.AddAttribute(100, "class", "wf-dchg");
			__builder.OpenElement(101, "div");
			__builder.AddAttribute(102, "class", "wf-dline");
			__builder.OpenElement(103, "span");
			// The sign and its style both come from IsAdd, using the minus sign character for a
			// removal.
			__builder.AddAttribute(104, "class", Flow.IsAdd ? "wf-plus" : "wf-minus");
			__builder.AddContent(105, Flow.IsAdd ? "+" : "−");
			__builder.CloseElement();
			__builder.OpenElement(106, "span");
			__builder.AddContent(107, Flow.AskLine);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(108, "\n            ");
			__builder.OpenElement(109, "div");
			__builder.AddAttribute(110, "class", "wf-dline");
			__builder.AddMarkupContent(111, "<span class=\"wf-eye2\">↗</span>");
			__builder.OpenElement(112, "span");
			__builder.AddContent(113, "Routed to ");
			__builder.AddContent(114, Flow.RoutedTo);
			__builder.AddContent(115, ", who leads ");
			// Team?.Name is null when no team is set, and AddContent writes no text for null.
			__builder.AddContent(116, Flow.Team?.Name);
			__builder.AddContent(117, ".");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			// The check line is optional; the warning block renders only when the flow supplies
			// one.
			var check = Flow.CheckLine;
			if (check is not null)
			{
				__builder.OpenElement(118, "div");
				__builder.AddAttribute(119, "class", "wf-warn");
				__builder.AddMarkupContent(120, "<span class=\"wf-tag\">Check</span>");
				__builder.OpenElement(121, "span");
				__builder.AddContent(122, check);
				__builder.CloseElement();
				__builder.CloseElement();
			}
			// Fixed text, the same for every request; none of it comes from the flow.
			__builder
				.AddMarkupContent(123, "<div class=\"wf-will\"><span class=\"wf-wt\">After sending</span>\n            <span class=\"wf-wl\"><span>›</span><span>The request appears under Your requests until it is acted on.</span></span>\n            <span class=\"wf-wl\"><span>›</span><span>Nothing about the person's record changes yet. Approval is what writes the membership.</span></span>\n            <span class=\"wf-wl\"><span>›</span><span>If the leader changes before they act, the request moves to whoever takes the role.</span></span></div>");
			__builder.CloseElement();
		}
	}
}
