/*
 * Renders the edit form for whichever rates workflow is passed as Flow, choosing the form by the
 * workflow's runtime type: a new rate version, a withdrawal, a place's region and funder
 * identifier, or a funder region. Each arm reads its values straight off its workflow and sends
 * each keystroke, change or click back through that workflow's Set or Toggle methods, so no form
 * state is kept here. A Flow of any other type renders nothing. Each arm uses its own range of
 * sequence numbers, so when the type changes Blazor's diff treats the new form's elements as
 * different from the old one's.
 */
#nullable disable
using System;
using Raldalio.Application.DTOs.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace EvtaRel.UI.Payments.Workflows;
/// <summary>
/// Has no fields of its own. Re-rendering after each callback is what brings the workflow's updated
/// values onto the screen.
/// </summary>
public class RatesBody : ComponentBase
{
    /// <summary>
    /// Typed as the base WfWorkflow so that one component can serve several workflows. It must be
    /// supplied, because the switch reads it on every render.
    /// </summary>
    [Parameter, EditorRequired]
    public WfWorkflow Flow { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        switch (Flow)
        {
            case RateVersionWorkflow version:
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "wf-sc");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "wf-f");
                builder.AddMarkupContent(4, "<span>Starting on <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenComponent<DsDateField<string>>(5);
                builder.AddComponentParameter(6, "Required", true);
                // From is held as text, and the date field's raw value goes back unchanged, except
                // that null becomes an empty string.
                builder.AddComponentParameter(7, "Value", version.From);
                builder.AddComponentParameter(8, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => version.SetFrom(e.Value?.ToString() ?? string.Empty)));
                builder.AddComponentParameter(9, "aria-label", "Starting on");
                builder.AddComponentParameter(10, "style", "width:180px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n            ");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "wf-f");
                builder.AddMarkupContent(14, "<span>Why <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(15, "input");
                builder.AddAttribute(16, "type", "text");
                builder.AddAttribute(17, "value", version.Reason);
                builder.AddAttribute(18, "placeholder", "DSS schedule from 1 November");
                // oninput passes the reason on every keystroke, not only when the field loses
                // focus.
                builder.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => version.SetReason(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(20, "aria-label", "Why");
                builder.CloseElement();
                builder.CloseElement();

                // Groups the cells by region, counting a null region as empty, and LINQ keeps the
                // groups in the order each key first appears. For example, cells with regions A,
                // none, A give group A with two cells, then an unlabelled group with one cell.
                foreach (var region in version.Cells.GroupBy(c => c.Region ?? ""))
                {
                    // The empty-key group gets no heading, so rates without a region appear under
                    // no label.
                    if (region.Key.Length > 0)
                    {
                        builder.OpenElement(21, "span");
                        builder.AddAttribute(22, "class", "wf-hint");
                        builder.AddAttribute(23, "style", "font-weight:600;margin-top:6px");
                        builder.AddContent(24, region.Key);
                        builder.CloseElement();
                    }
                    foreach (var cell in region)
                    {
                        // The same word labels the row and builds the input's aria-label, so the
                        // visible name and the spoken name match.
                        var word = RateVersionWorkflow.CellWord(cell);
                        builder.OpenElement(25, "div");
                        builder.AddAttribute(26, "class", "wf-f");
                        builder.AddAttribute(27, "style", "grid-template-columns:1fr 140px;align-items:center");
                        builder.OpenElement(28, "span");
                        builder.AddContent(29, word);
                        builder.AddContent(30, " ");
                        builder.AddContent(31, cell.UnitCode != null ? " · " + cell.UnitCode : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(32, "\r\n                        ");
                        builder.OpenElement(33, "input");
                        builder.AddAttribute(34, "type", "number");
                        // step and min only guide the browser's number box; whatever is typed
                        // still reaches SetRate as a string.
                        builder.AddAttribute(35, "step", "0.01");
                        builder.AddAttribute(36, "min", "0");
                        builder.AddAttribute(37, "data-mono", "1");
                        // Looks up the value by the cell's Id, so Values needs an entry for every
                        // cell shown here.
                        builder.AddAttribute(38, "value", version.Values[cell.Id]);
                        // A foreach variable is fresh on each pass, so each input's callback
                        // updates its own cell's rate rather than the last cell's.
                        builder.AddAttribute(39, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => version.SetRate(cell.Id, e.Value?.ToString() ?? string.Empty)));
                        builder.AddAttribute(40, "aria-label", word + " rate");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
                break;

            // A withdrawal asks only for a reason.
            case RateWithdrawWorkflow withdraw:
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "wf-sc");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "wf-f");
                builder.AddMarkupContent(45, "<span>Why <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(46, "input");
                builder.AddAttribute(47, "type", "text");
                builder.AddAttribute(48, "value", withdraw.Reason);
                builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => withdraw.SetReason(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(50, "aria-label", "Why it is withdrawn");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                break;

            case PlaceFundingWorkflow place:
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "wf-sc");

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "wf-f");
                builder.AddMarkupContent(55, "<span>Region</span>\r\n                ");
                builder.OpenElement(56, "select");
                // The select's value is the region id, and each change sends the picked option's
                // value to SetRegion as text.
                builder.AddAttribute(57, "value", place.RegionId);
                builder.AddAttribute(58, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => place.SetRegion(e.Value?.ToString() ?? string.Empty)));
                // Without CanRates the select is disabled, and the hint below names the permission
                // that is needed.
                builder.AddAttribute(59, "disabled", !place.CanRates);
                builder.AddAttribute(60, "aria-label", "Region");
                builder.OpenElement(61, "option");
                // A value attribute given no value renders as empty, so choosing the funder's
                // default region sends an empty string.
                builder.AddAttribute(62, "value");
                builder.AddContent(63, "The funder's default region");
                builder.CloseElement();
                foreach (var option in place.Regions)
                {
                    builder.OpenElement(64, "option");
                    builder.AddAttribute(65, "value", (object)option.Id);
                    builder.AddContent(66, option.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (!place.CanRates)
                {
                    builder.AddMarkupContent(67, "<span class=\"wf-hint\">Changing the region needs Change funder rates.</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(68, "\r\n            ");

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "wf-f");
                builder.AddMarkupContent(71, "<span>The funder's identifier for the place</span>\r\n                ");
                builder.OpenElement(72, "input");
                builder.AddAttribute(73, "type", "text");
                builder.AddAttribute(74, "data-mono", "1");
                builder.AddAttribute(75, "value", place.Identifier);
                builder.AddAttribute(76, "placeholder", "Facility id");
                // Without CanIds the input is read-only rather than disabled, and the hint below
                // switches to name the permission that is needed.
                builder.AddAttribute(77, "readonly", !place.CanIds);
                builder.AddAttribute(78, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => place.SetIdentifier(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(79, "aria-label", "The funder's identifier for the place");
                builder.AddAttribute(80, "style", "width:220px");
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n                ");
                builder.OpenElement(82, "span");
                builder.AddAttribute(83, "class", "wf-hint");
                builder.AddContent(84, place.CanIds
                    ? "For DSS, the facility id. Leave it empty if the funder gives the place none."
                    : "Changing the identifier needs Change funder identifiers.");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                break;

            case FunderRegionWorkflow funderRegion:
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "wf-sc");

                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "wf-f");
                builder.AddMarkupContent(89, "<span>Name <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(90, "input");
                builder.AddAttribute(91, "type", "text");
                builder.AddAttribute(92, "value", funderRegion.Name);
                builder.AddAttribute(93, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => funderRegion.SetName(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(94, "aria-label", "Name");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(95, "\r\n            ");

                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "wf-f");
                builder.AddMarkupContent(98, "<span>The funder's identifier for the region</span>\r\n                ");
                builder.OpenElement(99, "input");
                builder.AddAttribute(100, "type", "text");
                builder.AddAttribute(101, "data-mono", "1");
                builder.AddAttribute(102, "value", funderRegion.Identifier);
                builder.AddAttribute(103, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => funderRegion.SetIdentifier(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(104, "aria-label", "The funder's identifier for the region");
                builder.AddAttribute(105, "style", "width:220px");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(106, "\r\n            ");

                builder.OpenElement(107, "button");
                builder.AddAttribute(108, "type", "button");
                builder.AddAttribute(109, "class", "wf-tog");
                // data-on drives the toggle's look and aria-pressed reports the same state to
                // assistive technology; both are read from IsDefault, so they always agree.
                builder.AddAttribute(110, "data-on", funderRegion.IsDefault ? "1" : "0");
                builder.AddAttribute(111, "aria-pressed", funderRegion.IsDefault ? "true" : "false");
                // Wrapping ToggleDefault in an EventCallback with this component as receiver
                // re-renders the component after the click, which redraws the toggle from the new
                // IsDefault.
                builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(funderRegion.ToggleDefault)));
                builder.AddMarkupContent(113, "<span class=\"wf-chk\"></span>\r\n                ");
                builder.AddMarkupContent(114, "<span class=\"wf-pn\"><span class=\"wf-ot\">The default region</span><span class=\"wf-od\">Prices a place with no region of this funder. One per funder; this takes it from the one before.</span></span>");
                builder.CloseElement();
                builder.AddMarkupContent(115, "\r\n            ");

                builder.OpenElement(116, "button");
                builder.AddAttribute(117, "type", "button");
                builder.AddAttribute(118, "class", "wf-tog");
                builder.AddAttribute(119, "data-on", funderRegion.IsActive ? "1" : "0");
                builder.AddAttribute(120, "aria-pressed", funderRegion.IsActive ? "true" : "false");
                // Same pattern as the default toggle, driven by IsActive and ToggleActive.
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(funderRegion.ToggleActive)));
                builder.AddMarkupContent(122, "<span class=\"wf-chk\"></span>\r\n                ");
                builder.AddMarkupContent(123, "<span class=\"wf-pn\"><span class=\"wf-ot\">In use</span><span class=\"wf-od\">Out of use leaves it on the rates and places that name it and takes it out of the pickers.</span></span>");
                builder.CloseElement();

                builder.CloseElement();
                break;
        }
    }
}
