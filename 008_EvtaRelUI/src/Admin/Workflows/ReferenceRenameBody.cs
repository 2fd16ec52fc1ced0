/*
 * Renders the panes of two reference-value flows, each chosen afresh on every render from its Flow
 * object. ReferenceRenameBody shows the current label with a text box for the new one, then a
 * review of how many records hold it and what the rename changes. ReferenceRetireBody shows a
 * restore pane when the flow is not a retirement, otherwise a retire pane and then a confirmation.
 * Neither component changes the step itself; the only write-back is Flow.SetName as the user
 * types. Every varying text comes from Flow, and the rest is fixed markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The two panes of the reference rename flow, one per numbered step.
/// </summary>
public class ReferenceRenameBody : ComponentBase
{
    /// <summary>
    /// Holds the step, the typed name, its validation result and every line shown. It must be set
    /// before the first render, since nothing here checks it for null.
    /// </summary>
    [Parameter, EditorRequired] public ReferenceRenameWorkflow Flow { get; set; } = default!;


    /// <summary>
    /// Step 1 renders the edit pane and returns; any other step value renders the review pane.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "adm-rf-thru");
            __builder.AddMarkupContent(4, "<span class=\"wf-glab\">Now</span>\r\n            ");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "adm-rf-thruv");
            // Was is the current label, and it is also the baseline the bad-field check below
            // compares the trimmed input against.
            __builder.AddContent(7, Flow.Was);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "adm-rf-thruk");
            __builder.AddContent(11, Flow.Provenance);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n\r\n        ");

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "wf-f");
            // The field is marked bad only when something is typed, NameError is set, and the
            // trimmed text differs from Was. Example: Was is "Home" and the box holds " Home ".
            // Trimming gives "Home", so the field is not marked even if NameError is set, while
            // the hint below still shows that error because it does not compare with Was.
            __builder.AddAttribute(15, "data-bad", Flow.Name.Length > 0 && Flow.NameError != null && Flow.Name.Trim() != Flow.Was ? "1" : "0");
            __builder.AddMarkupContent(16, "<span>New label <span class=\"wf-req\">Required</span></span>\r\n            ");
            __builder.OpenElement(17, "input");
            __builder.AddAttribute(18, "type", "text");
            __builder.AddAttribute(19, "value", Flow.Name);
            // Bound to oninput, so Name and NameError update on each keystroke rather than on
            // blur. A null event value becomes an empty string, so SetName is never passed null.
            __builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetName(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(21, "aria-label", "New label");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n            ");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "wf-hint");
            // An empty box always shows the fixed guidance, whatever NameError holds; the error
            // text replaces it only once something is typed.
            __builder.AddContent(25, Flow.Name.Length > 0 && Flow.NameError is { } error ? error : "Kept exactly as typed: a label can be in lower case, so nothing is corrected for you.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\r\n\r\n        ");

            __builder.OpenElement(27, "span");
            __builder.AddAttribute(28, "class", "wf-hint");
            __builder.AddContent(29, Flow.RenameCaution);
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(30, "div");
        __builder.AddAttribute(31, "class", "wf-sc");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "adm-rf-split");
        __builder.OpenElement(34, "span");
        __builder.AddAttribute(35, "class", "adm-rf-stat");
        __builder.OpenElement(36, "span");
        __builder.AddAttribute(37, "class", "adm-rf-statn");
        // UseCount is shown as given beside UseLabel. The second stat is fixed markup that always
        // reads 0.
        __builder.AddContent(38, Flow.UseCount);
        __builder.CloseElement();
        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "adm-rf-thruk");
        __builder.AddContent(41, Flow.UseLabel);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(42, "\r\n            ");
        __builder.AddMarkupContent(43, "<span class=\"adm-rf-stat\"><span class=\"adm-rf-statn\">0</span><span class=\"adm-rf-thruk\">records change in any other way</span></span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\r\n\r\n        ");

        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "wf-will");
        __builder.AddMarkupContent(47, "<span class=\"wf-wt\">On rename</span>\r\n            ");
        // The first effect line is fixed markup; HistoryLine and SameHolders follow from the flow.
        __builder.AddMarkupContent(48, "<span class=\"wf-wl\"><span>›</span><span>Every picker, card and export shows the new label immediately.</span></span>\r\n            ");
        __builder.OpenElement(49, "span");
        __builder.AddAttribute(50, "class", "wf-wl");
        __builder.AddMarkupContent(51, "<span>›</span>");
        __builder.OpenElement(52, "span");
        __builder.AddContent(53, Flow.HistoryLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(54, "\r\n            ");
        __builder.OpenElement(55, "span");
        __builder.AddAttribute(56, "class", "wf-wl");
        __builder.AddMarkupContent(57, "<span>›</span>");
        __builder.OpenElement(58, "span");
        __builder.AddContent(59, Flow.SameHolders);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        // The Check warning appears only when CheckLine is non-null, bound to note so the property
        // is read once.
        if (Flow.CheckLine is { } note)
        {
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "wf-warn");
            __builder.AddMarkupContent(62, "<span class=\"wf-tag\">Check</span>\r\n                ");
            __builder.OpenElement(63, "span");
            __builder.AddContent(64, note);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}

/// <summary>
/// The panes of the retire flow: bringing a retired value back, or retiring one and then the
/// confirmation that follows.
/// </summary>
public class ReferenceRetireBody : ComponentBase
{
    /// <summary>
    /// Supplies IsRetire, Step, the value and list names, the use count and every line shown. It
    /// must be set before rendering.
    /// </summary>
    [Parameter, EditorRequired] public ReferenceRetireWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// IsRetire is tested before Step. When it is false, the restore pane shows whatever the step
    /// is. Otherwise Step 1 shows the retire pane, and any other step shows the confirmation.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!Flow.IsRetire)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "adm-rf-thru");
            __builder.AddMarkupContent(4, "<span class=\"wf-glab\">Bringing back</span>\r\n            ");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "adm-rf-thruv");
            __builder.AddContent(7, Flow.ValueName);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "adm-rf-thruk");
            __builder.AddContent(11, Flow.ListName);
            __builder.AddMarkupContent(12, " · retired, held by ");
            // When the count is unknown, a phrase replaces it, so the line reads "retired, held by
            // an uncounted number of records".
            __builder.AddContent(13, Flow.UseKnown ? Flow.UseCount : "an uncounted number of");
            __builder.AddContent(14, " records");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n\r\n        ");

            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "wf-will");
            __builder.AddMarkupContent(18, "<span class=\"wf-wt\">On bringing it back</span>\r\n            ");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "wf-wl");
            __builder.AddMarkupContent(21, "<span>›</span>");
            __builder.OpenElement(22, "span");
            __builder.AddContent(23, Flow.RestoreLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\r\n            ");
            __builder.AddMarkupContent(25, "<span class=\"wf-wl\"><span>›</span><span>Nobody can be given it until it is back — and then anybody can, from the next pick.</span></span>\r\n            ");
            __builder.AddMarkupContent(26, "<span class=\"wf-wl\"><span>›</span><span>The return is logged against your name, beside the retirement it ends.</span></span>");
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        if (Flow.Step == 1)
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "wf-sc");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "adm-rf-thru");
            __builder.AddMarkupContent(31, "<span class=\"wf-glab\">Retiring</span>\r\n            ");
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "adm-rf-thruv");
            __builder.AddContent(34, Flow.ValueName);
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n            ");
            __builder.OpenElement(36, "span");
            __builder.AddAttribute(37, "class", "adm-rf-thruk");
            __builder.AddContent(38, Flow.ListName);
            __builder.AddMarkupContent(39, " · a list your organisation owns");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n\r\n        ");

            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "adm-rf-split");
            __builder.OpenElement(43, "span");
            __builder.AddAttribute(44, "class", "adm-rf-stat");
            __builder.OpenElement(45, "span");
            __builder.AddAttribute(46, "class", "adm-rf-statn");
            __builder.AddContent(47, Flow.UseCount);
            __builder.CloseElement();
            __builder.OpenElement(48, "span");
            __builder.AddAttribute(49, "class", "adm-rf-thruk");
            // The same UseKnown test as the restore pane. Here the count is still shown, followed
            // by a note that nothing counts this list.
            __builder.AddContent(50, Flow.UseKnown ? "records hold it" : "records hold it — nothing counts this list");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\r\n        ");
            __builder.OpenElement(52, "span");
            __builder.AddAttribute(53, "class", "wf-hint");
            __builder.AddContent(54, Flow.KeepLine);
            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\r\n\r\n        ");

            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "wf-will");
            __builder.AddMarkupContent(58, "<span class=\"wf-wt\">On retire</span>\r\n            ");
            __builder.OpenElement(59, "span");
            __builder.AddAttribute(60, "class", "wf-wl");
            __builder.AddMarkupContent(61, "<span>›</span>");
            __builder.OpenElement(62, "span");
            __builder.AddContent(63, Flow.PickerLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n            ");
            __builder.AddMarkupContent(65, "<span class=\"wf-wl\"><span>›</span><span>Bring it back at any time and it returns to the pickers unchanged.</span></span>");
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        // The confirmation pane shows RetireLine and RetireMeta from the flow, then fixed text
        // about the values list and the access log.
        __builder.OpenElement(66, "div");
        __builder.AddAttribute(67, "class", "wf-sc");
        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "adm-rf-who");
        __builder.OpenElement(70, "span");
        __builder.AddAttribute(71, "class", "adm-rf-thruv");
        __builder.AddContent(72, Flow.RetireLine);
        __builder.CloseElement();
        __builder.AddMarkupContent(73, "\r\n            ");
        __builder.OpenElement(74, "span");
        __builder.AddAttribute(75, "class", "adm-rf-thruk");
        __builder.AddContent(76, Flow.RetireMeta);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(77, "\r\n        ");
        __builder.AddMarkupContent(78, "<span class=\"wf-hint\">\r\n            The values list shows it struck through with a Retired badge, and the access log records the\r\n            retirement against your name.\r\n        </span>");
        __builder.CloseElement();
    }
}
