/*
 * Renders the body of the modal for moving a team to sit under another team, reading everything
 * from the MoveTeamWorkflow passed in and keeping no state of its own. Flow.Step picks the view.
 * Step 1 is the form. Any other step shows either a loading placeholder or the computed impact.
 * Edits go back only through Flow.SetPick and Flow.SetReason. Each callback is created with this
 * component as receiver, so Blazor re-renders it after the handler runs and the form shows
 * whatever the flow now holds.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
///     Move it — what the modal body is.
///     Into what, why: then what changes, asked.
/// </summary>
public class MoveTeamBody : ComponentBase
{
	/// <summary>
	/// Assumed non-null: every branch below reads Flow with no check, so the parameter must be set
	/// before the first render.
	/// </summary>
	[Parameter, EditorRequired] public MoveTeamWorkflow Flow { get; set; } = default!;

	/// <summary>
	/// Each integer passed to the builder is a Blazor sequence number used to diff one render
	/// against the next; it names a source position, not an element, which is why rows emitted
	/// inside a loop reuse the same numbers, and numbers should stay fixed and rise in source
	/// order.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (Flow.Step == 1)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "wf-sc");
			__builder.OpenElement(2, "span");
			__builder.AddAttribute(3, "class", "wf-hint");
			__builder.AddContent(4, Flow.NowLine);
			__builder.CloseElement();
			__builder.AddMarkupContent(5, "\n        ");
			__builder.OpenElement(6, "div");
			__builder.AddAttribute(7, "class", "wf-f");
			__builder.AddMarkupContent(8, "<span>Sits under <span class=\"wf-req\">Required</span></span>\n            ");
			__builder.OpenElement(9, "select");
			// One-way value plus change handler: the select shows Flow.Pick, and a change hands
			// the chosen option's value to SetPick, with a null value sent as an empty string;
			// after the re-render the select shows whatever Pick the flow kept.
			__builder.AddAttribute(10, "value", Flow.Pick);
			__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(11, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
			{
				Flow.SetPick(e.Value?.ToString() ?? string.Empty);
			}));
			__builder.AddAttribute(12, "aria-label", "Sits under");
			__builder.OpenElement(13, "option");
			__builder.AddAttribute(14, "value");
			__builder.AddContent(15, "Pick a team");
			__builder.CloseElement();
			// The top-level choice appears only when the flow offers it; picking it sends the
			// literal string top instead of a team id.
			if (Flow.TopLevelOffered)
			{
				__builder.OpenElement(16, "option");
				__builder.AddAttribute(17, "value", "top");
				__builder.AddContent(18, "Top level");
				__builder.CloseElement();
			}
			foreach (var target in Flow.Targets)
			{
				__builder.OpenElement(19, "option");
				// The option value is the target's Id, so SetPick receives the id in string form.
				__builder.AddAttribute(20, "value", target.Id);
				__builder.AddContent(21, target.Name);
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.AddMarkupContent(22, "\n            ");
			__builder.OpenElement(23, "span");
			__builder.AddAttribute(24, "class", "wf-hint");
			__builder.AddContent(25, "Only teams outside ");
			__builder.AddContent(26, Flow.TeamName);
			__builder.AddContent(27, " are offered: a team cannot sit under itself or a team under it.");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(28, "\n        ");
			__builder.OpenElement(29, "div");
			__builder.AddAttribute(30, "class", "wf-f");
			__builder.AddMarkupContent(31, "<span>Reason</span>\n            ");
			__builder.OpenElement(32, "textarea");
			__builder.AddAttribute(33, "value", Flow.Reason);
			// Uses oninput, not onchange, so SetReason sees every keystroke and DsGrammar below is
			// given the current text on the same re-render.
			__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(34, "oninput", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
			{
				Flow.SetReason(e.Value?.ToString() ?? string.Empty);
			}));
			__builder.AddAttribute(35, "aria-label", "Reason");
			__builder.CloseElement();
			__builder.AddMarkupContent(36, "\n            ");
			__builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(37);
			__builder.AddComponentParameter(38, "Value", Flow.Reason);
			__builder.AddComponentParameter(39, "Label", "Reason for the move");
			__builder.CloseComponent();
			__builder.AddMarkupContent(40, "\n            ");
			__builder.AddMarkupContent(41, "<span class=\"wf-hint\">Optional. It reads in the team's History.</span>");
			__builder.CloseElement();
			__builder.CloseElement();
		}
		else if (Flow.Loading)
		{
			__builder.OpenElement(42, "div");
			__builder.AddAttribute(43, "class", "wf-sc");
			__builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(44);
			__builder.AddComponentParameter(45, "Lines", 4);
			__builder.AddComponentParameter(46, "Label", "Working out what moving it changes");
			__builder.CloseComponent();
			__builder.CloseElement();
		}
		else
		{
			var impact = Flow.Impact;
			// With no impact and no loading, nothing at all is rendered.
			if (impact is not null)
			{
				var refusal = impact.Refusal;
				__builder.OpenElement(47, "div");
				__builder.AddAttribute(48, "class", "wf-sc");
				__builder.AddAttribute(49, "data-fill", "1");
				// A refusal takes precedence over the change list: when one is present Flow.Lines
				// is never read.
				if (refusal is not null)
				{
					__builder.OpenElement(50, "div");
					__builder.AddAttribute(51, "class", "wf-warn");
					__builder.AddMarkupContent(52, "<span class=\"wf-tag\">Cannot move</span>");
					__builder.OpenElement(53, "span");
					__builder.AddContent(54, refusal);
					__builder.CloseElement();
					__builder.CloseElement();
				}
				else
				{
					__builder.OpenElement(55, "div");
					__builder.AddAttribute(56, "class", "wf-dchg");
					foreach (var line in Flow.Lines)
					{
						__builder.OpenElement(57, "div");
						__builder.AddAttribute(58, "class", "wf-dline");
						__builder.OpenElement(59, "span");
						// Only a Kind equal to the minus sign character (not an ASCII hyphen) gets
						// the minus style; every other Kind, a hyphen included, is styled as an
						// addition.
						__builder.AddAttribute(60, "class", line.Kind == "−" ? "wf-minus" : "wf-plus");
						__builder.AddContent(61, line.Kind);
						__builder.CloseElement();
						__builder.OpenElement(62, "span");
						__builder.AddContent(63, line.Text);
						__builder.CloseElement();
						__builder.CloseElement();
					}
					__builder.CloseElement();
					__builder.AddMarkupContent(64, "\n            ");
					// Fixed text, the same for every move; none of it comes from the impact.
					__builder
						.AddMarkupContent(65, "<div class=\"wf-will\"><span class=\"wf-wt\">On move</span>\n                <span class=\"wf-wl\"><span>›</span><span>The team and the teams under it sit in their new place at once.</span></span>\n                <span class=\"wf-wl\"><span>›</span><span>Members, leaders, primary teams and grants are not changed.</span></span>\n                <span class=\"wf-wl\"><span>›</span><span>The move is logged in the team's History against your name.</span></span></div>");
				}
				__builder.CloseElement();
			}
		}
	}
}
