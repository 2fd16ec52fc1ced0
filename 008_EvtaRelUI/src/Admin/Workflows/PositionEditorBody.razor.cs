/*
 * Renders one of three steps of a position editor by building the Blazor render tree by hand from
 * a PositionEditorWorkflow passed in as Flow. BuildRenderTree picks the step from Flow.Step. Each
 * step method reads its values from Flow and wires its buttons and text inputs to Flow's setter
 * methods, so every user change goes through the workflow and this component only displays what
 * Flow then holds. Small helpers emit the hints, text inputs, radio groups and option buttons.
 * OpenRadioGroup and OpenOption leave their element open, so each caller adds the content and then
 * closes the element itself.
 */
using System;
using Raldalio.Client.Admin;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows
{
    /// <summary>
    /// Inside of the position editor's workspace.
    ///
    /// Step 1 is the position: its name, what somebody in it does, its authority
    /// level, and whether it is scoped to its own roster or sits on the Board. Step 2
    /// is where it sits, step 3 is what is about to be decided.
    /// </summary>
    public class PositionEditorBody : ComponentBase
    {
        /// <summary>
        /// Shared order for each yes/no group: "No" is listed first, then "Yes". Being static, one
        /// array serves every render and every instance.
        /// </summary>
        private static readonly bool[] NoThenYes = { false, true };

        /// <summary>The editorial flow the shell owns and binds to.</summary>
        [Parameter, EditorRequired] public PositionEditorWorkflow Flow { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only 1 and 2 have their own steps; any other value, including 0 or anything above 3,
            // renders the review.
            if (Flow.Step == 1)
            {
                RenderPosition(builder);
            }
            else if (Flow.Step == 2)
            {
                RenderPlacement(builder);
            }
            else
            {
                RenderReview(builder);
            }
        }

        private void RenderPosition(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "wf-f");
            // Only a non-empty name with an error sets the field's bad flag to "1", so an
            // untouched empty field is not marked. The hint below still shows the error text
            // either way.
            builder.AddAttribute(4, "data-bad", Flow.Name.Length > 0 && Flow.NameError != null ? "1" : "0");
            builder.AddMarkupContent(5, "<span>Position name <span class=\"wf-req\">Required</span></span>");
            // The input is bound to oninput, so SetName runs on every keystroke, and NameError and
            // NameNote reflect the text as typed.
            RenderTextInput(builder, "e.g. Senior Support Worker", Flow.Name, value => Flow.SetName(value), "Position name");
            RenderHint(builder, Flow.NameError ?? Flow.NameNote);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "wf-f");
            builder.AddMarkupContent(8, "<span>Description</span>");
            RenderTextInput(builder, "What somebody in this position does", Flow.Description, value => Flow.SetDescription(value), "Description");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "wf-f");
            builder.OpenElement(11, "span");
            builder.AddContent(12, "Authority level ");
            builder.OpenComponent<DsInfoTip>(13);
            builder.AddComponentParameter(14, "Label", "About rank");
            builder.AddComponentParameter(15, "Text", "How senior the position is. Where an approval has to come from someone more senior, rank decides who that is.");
            builder.CloseComponent();
            builder.CloseElement();
            // This group's div stays open through the loop below. The first CloseElement after the
            // loop ends the group and the second ends the field.
            OpenRadioGroup(builder, "Authority band");
            foreach (AuthorityOption band in Flow.Bands)
            {
                // An option counts as selected when its Level matches, not when it is the same
                // object. Each iteration has its own band variable, so each button picks its own
                // band.
                OpenOption(builder, Flow.Band.Level == band.Level, () => Flow.SetBand(band));
                AddOptionText(builder, "wf-optt", band.Label);
                AddOptionText(builder, "wf-optk", band.Title);
                // Closes the option button that OpenOption left open.
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "wf-f");
            builder.AddMarkupContent(18, "<span>Scoped to their roster</span>");
            OpenRadioGroup(builder, "Scoped to their roster");
            foreach (bool rostered in NoThenYes)
            {
                OpenOption(builder, Flow.Rostered == rostered, () => Flow.SetRostered(rostered));
                AddOptionText(builder, "wf-optt", rostered ? "Yes" : "No");
                // The short text under each choice comes from PositionPaneRules.RosteredChoice for
                // that boolean.
                AddOptionText(builder, "wf-optk", PositionPaneRules.RosteredChoice(rostered));
                builder.CloseElement();
            }
            builder.CloseElement();
            RenderHint(builder, "A position scoped to its roster sees only its holders' own roster in the Roster centre, whatever permissions it holds. It gets no Requests tab in Teams, and nobody can ask its holders to cover a team.");
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "wf-f");
            builder.AddMarkupContent(21, "<span>Sits on the Board</span>");
            OpenRadioGroup(builder, "Sits on the Board");
            foreach (bool onBoard in NoThenYes)
            {
                OpenOption(builder, Flow.SitsOnBoard == onBoard, () => Flow.SetSitsOnBoard(onBoard));
                AddOptionText(builder, "wf-optt", onBoard ? "Yes" : "No");
                AddOptionText(builder, "wf-optk", onBoard ? "Its holders are the directors in Governance" : "Its holders are not listed as directors");
                builder.CloseElement();
            }
            builder.CloseElement();
            RenderHint(builder, "Governance lists the holders of a position that sits on the Board as directors: for meeting attendance, the chair, conflicts and written resolutions.");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Step 2 offers the stops Flow lists for the current band as a single-choice list. A
        /// warning follows when Flow has a withheld line to show.
        /// </summary>
        private void RenderPlacement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");
            builder.AddAttribute(2, "data-fill", "1");
            RenderHint(builder, Flow.Rule);

            OpenRadioGroup(builder, "Where this position sits");
            // With no stops, the explanation is drawn inside the radiogroup and the loop below
            // adds nothing, so the group holds only that message.
            if (Flow.Stops.Count == 0)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "wf-hint");
                builder.AddAttribute(5, "style", "padding:4px 6px");
                builder.AddContent(6, "There is nowhere in " + Flow.Band.Label + " you may place a position. Every place in it is at or above your own rank.");
                builder.CloseElement();
            }
            for (int i = 0; i < Flow.Stops.Count; i++)
            {
                // Copies the loop counter so each click handler keeps its own index. Capturing i
                // itself would make every button pick Flow.Stops.Count, the counter's final value.
                int index = i;
                RankStops.Stop stop = Flow.Stops[i];
                OpenOption(builder, Flow.StopIndex == index, () => Flow.PickStop(index));
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "wf-optt");
                builder.AddContent(9, stop.Label);
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "wf-chip");
                // "N0" adds group separators and drops decimals under the current culture, so a
                // rank of 12000 shows as "Rank 12,000" under en-US.
                builder.AddContent(12, "Rank " + stop.Rank.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Read once, so the null check and the displayed text use the same value.
            string? withheld = Flow.WithheldLine;
            if (withheld != null)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "wf-warn");
                builder.AddMarkupContent(15, "<span class=\"wf-tag\">Ceiling</span>");
                builder.OpenElement(16, "span");
                builder.AddContent(17, withheld);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Step 3 lists Flow's summary rows as key/value pairs. A permissions choice appears only
        /// when the band has moved. The lines that follow describe what saving or creating will do.
        /// </summary>
        private void RenderReview(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "wf-sum");
            foreach (SummaryRow row in Flow.Summary)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "wf-sr");
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "wf-sk");
                builder.AddContent(8, row.Key);
                builder.CloseElement();
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "wf-sv");
                builder.AddContent(11, row.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The choice between keeping permissions and starting from the new band's defaults is
            // shown only when Flow reports a band move.
            if (Flow.BandMoved)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "wf-f");
                builder.OpenElement(14, "span");
                builder.AddContent(15, "It moves to " + Flow.Band.Label);
                builder.CloseElement();
                OpenRadioGroup(builder, "Its permissions, moving to " + Flow.Band.Label);
                foreach (bool fromDefaults in NoThenYes)
                {
                    // false means keeping the current permissions and true means starting from the
                    // band's defaults, matching the labels on the next line.
                    OpenOption(builder, Flow.StartFromDefaults == fromDefaults, () => Flow.SetStartFromDefaults(fromDefaults));
                    AddOptionText(builder, "wf-optt", fromDefaults ? "Start from " + Flow.Band.Label + " defaults" : "Keep its permissions");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "wf-will");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "wf-wt");
            // The heading follows Flow.IsEdit: "On save" when editing an existing position, "On
            // create" otherwise.
            builder.AddContent(20, Flow.IsEdit ? "On save" : "On create");
            builder.CloseElement();
            foreach (string line in Flow.WillLines)
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "wf-wl");
                // A fixed chevron is written as raw markup. The line text itself goes in through
                // AddContent below, so it is inserted as plain text.
                builder.AddMarkupContent(23, "<span>›</span>");
                builder.OpenElement(24, "span");
                builder.AddContent(25, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The value attribute is written from Flow on each render. Input events send the raw text
        /// to set, with a null value passed on as an empty string. Because the callback is created
        /// with this component as its receiver, the component re-renders after each handler and
        /// shows Flow's updated state.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, string placeholder, string value, Action<string> set, string label)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "text");
            builder.AddAttribute(2, "placeholder", placeholder);
            builder.AddAttribute(3, "value", value);
            builder.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(5, "aria-label", label);
            builder.CloseElement();
        }

        /// <summary>
        /// A null text still produces an empty hint span, so the layout keeps the same elements
        /// whether or not there is a message.
        /// </summary>
        private static void RenderHint(RenderTreeBuilder builder, string? text)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "wf-hint");
            builder.AddContent(2, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Opens a div with the radiogroup role and the given accessible label and leaves it open.
        /// The caller adds options and must close it.
        /// </summary>
        private static void OpenRadioGroup(RenderTreeBuilder builder, string label)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-list");
            builder.AddAttribute(2, "data-cards", "1");
            builder.AddAttribute(3, "role", "radiogroup");
            builder.AddAttribute(4, "aria-label", label);
        }

        /// <summary>
        /// Opens a button with the radio role and leaves it open for the caller to fill and close.
        /// data-on and aria-checked both follow the on flag. type="button" stops a click from
        /// submitting any enclosing form. The click runs the pick action through an EventCallback
        /// tied to this component.
        /// </summary>
        private void OpenOption(RenderTreeBuilder builder, bool on, Action pick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "wf-opt");
            builder.AddAttribute(3, "role", "radio");
            builder.AddAttribute(4, "data-on", on ? "1" : "0");
            builder.AddAttribute(5, "aria-checked", on ? "true" : "false");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, pick));
        }

        /// <summary>
        /// Writes one span with the given class. The same helper serves both the option title class
        /// and the smaller caption class.
        /// </summary>
        private static void AddOptionText(RenderTreeBuilder builder, string cssClass, string? text)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text);
            builder.CloseElement();
        }
    }
}
