/*
 * Renders one form field as a repeating list of rows, with one cell per sub-field in Field.Sub.
 * Cells show as read-only text, or as inputs picked by each sub-field's Kind when Writing is set.
 * This component does not apply edits, adds or removes to Value itself: each one builds a
 * FormValue through PfValues (SetCell, AddRow, RemoveRow) and passes it to Changed. The parent
 * must pass that result back as Value before the change shows. Remove and add buttons appear only
 * while writing and not disabled, and a total appears when rows exist and any sub-field is Money.
 */
using System.Globalization;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

public class PfRows : ComponentBase
{
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    [Parameter] public FormValue? Value { get; set; }
    [Parameter] public bool Writing { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? LabelledBy { get; set; }
    [Parameter] public string? DescribedBy { get; set; }
    [Parameter] public EventCallback<FormValue> Changed { get; set; }

    /// <summary>
    /// Unique per component instance, so cell ids built from it as prefix-row-key stay distinct
    /// when several row fields are on one page, and each label's for attribute finds its own input.
    /// </summary>
    readonly string _id = $"pf-rows-{Guid.NewGuid():N}";
    /// <summary>
    /// A null Value counts as zero rows, which is what keeps the Value! uses below from running on
    /// null.
    /// </summary>
    int Count => Value?.Rows.Count ?? 0;
    /// <summary>
    /// Falls back to "row" when RowNoun is blank, so n[0] always exists. A heading form capitalises
    /// only the first letter and keeps the rest. For example, " vehicle " gives "Vehicle" for
    /// titles and "vehicle" for the add button.
    /// </summary>
    string Noun(bool head) { var n = string.IsNullOrWhiteSpace(Field.RowNoun) ? "row" : Field.RowNoun.Trim(); return head ? char.ToUpperInvariant(n[0]) + n[1..] : n.ToLowerInvariant(); }
    /// <summary>
    /// Chooses the article from the first letter only, so "item" gives "an" and "row" gives "a".
    /// </summary>
    string Article => "aeiou".Contains(char.ToLowerInvariant(Noun(false)[0])) ? "an" : "a";
    /// <summary>
    /// Value! holds because cell inputs are only rendered for existing rows, which needs a non-null
    /// Value. The raw string goes through PfValues.Cell for this sub-field before SetCell places it
    /// under sub.Key in row at.
    /// </summary>
    Task SetAsync(int at, FormFieldDef sub, string? raw) => Changed.InvokeAsync(PfValues.SetCell(Value!, at, sub.Key, PfValues.Cell(sub, raw)));

    /// <summary>
    /// Sends the browser's change value on as a string, so a missing value arrives as null.
    /// </summary>
    EventCallback<ChangeEventArgs> OnSet(int at, FormFieldDef sub) => EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetAsync(at, sub, e.Value?.ToString()));

    /// <summary>
    /// Sequence numbers are fixed literals per source position and repeat on each loop pass, which
    /// is how Blazor's diff matches rendered rows between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-rows");
        b.AddAttribute(2, "role", "group");
        b.AddAttribute(3, "aria-labelledby", LabelledBy);
        b.AddAttribute(4, "aria-describedby", DescribedBy);

        for (var r = 0; r < Count; r++)
        {
            // The for variable is shared by all iterations, so the lambdas below capture this
            // per-pass copy. Otherwise every Remove button and input would act on the index left
            // after the loop ends.
            var at = r;
            var row = Value!.Rows[at];
            // One-based for display, so index 2 with the default noun reads "Row 3", and its
            // button is labelled "Remove row 3".
            var title = $"{Noun(true)} {at + 1}";

            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "pf-row");
            b.AddAttribute(7, "role", "group");
            b.AddAttribute(8, "aria-label", title);

            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "pf-row-head");
            b.OpenElement(11, "span");
            b.AddAttribute(12, "class", "pf-row-title");
            b.AddContent(13, title);
            b.CloseElement();
            if (Writing && !Disabled)
            {
                b.OpenElement(14, "button");
                b.AddAttribute(15, "type", "button");
                b.AddAttribute(16, "class", "pf-link");
                b.AddAttribute(17, "aria-label", "Remove " + title.ToLowerInvariant());
                b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Changed.InvokeAsync(PfValues.RemoveRow(Value!, at))));
                b.AddContent(19, "Remove");
                b.CloseElement();
            }
            b.CloseElement();

            foreach (var s in Field.Sub)
            {
                var sub = s;
                // A row without an entry for this key yields a null cell, which renders as empty
                // or unanswered.
                var cell = row.TryGetValue(sub.Key, out var found) ? found : null;
                var id = $"{_id}-{at}-{sub.Key}";
                var empty = cell is null || cell.IsEmpty;

                b.OpenElement(20, "div");
                b.AddAttribute(21, "class", "pf-cell");
                if (!Writing)
                {
                    b.OpenElement(22, "span");
                    b.AddAttribute(23, "class", "pf-cell-label");
                    b.AddContent(24, sub.Label);
                    b.CloseElement();
                    b.AddMarkupContent(25, "\r\n                        ");
                    b.OpenElement(26, "span");
                    b.AddAttribute(27, "class", "pf-value");
                    // A null attribute value leaves data-empty off entirely, so only empty cells
                    // carry the marker.
                    b.AddAttribute(28, "data-empty", empty ? "1" : null);
                    // cell! is safe because empty is true whenever cell is null.
                    b.AddContent(29, empty ? "Not answered" : PfRules.ReadWords(sub, cell!));
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(30, "label");
                    b.AddAttribute(31, "class", "pf-cell-label");
                    b.AddAttribute(32, "for", id);
                    b.AddContent(33, sub.Label);
                    b.CloseElement();

                    switch (sub.Kind)
                    {
                        case FormFieldKind.Choice:
                            // A false disabled value drops the attribute, so the control stays
                            // enabled unless Disabled is set.
                            b.OpenElement(34, "select");
                            b.AddAttribute(35, "class", "pf-in");
                            b.AddAttribute(36, "id", id);
                            b.AddAttribute(37, "disabled", Disabled);
                            b.AddAttribute(38, "onchange", OnSet(at, sub));
                            b.OpenElement(39, "option");
                            b.AddAttribute(40, "value");
                            // The blank placeholder is preselected only when the row has no cell
                            // for this key at all.
                            b.AddAttribute(41, "selected", cell is null);
                            b.AddMarkupContent(42, "Choose…");
                            b.CloseElement();
                            foreach (var option in sub.Options)
                            {
                                b.OpenElement(43, "option");
                                b.AddAttribute(44, "value", option.Key);
                                // An option is selected when its key appears in the cell's Keys.
                                b.AddAttribute(45, "selected", cell?.Keys.Contains(option.Key) ?? false);
                                b.AddContent(46, option.Label);
                                b.CloseElement();
                            }
                            b.CloseElement();
                            break;

                        case FormFieldKind.Date:
                            b.OpenElement(47, "input");
                            b.AddAttribute(48, "class", "pf-in");
                            b.AddAttribute(49, "id", id);
                            b.AddAttribute(50, "type", "date");
                            b.AddAttribute(51, "disabled", Disabled);
                            // PfValues.DateIso supplies the text for the native date input's
                            // value, and receives null when no cell exists.
                            b.AddAttribute(52, "value", PfValues.DateIso(cell));
                            b.AddAttribute(53, "onchange", OnSet(at, sub));
                            b.CloseElement();
                            break;

                        case FormFieldKind.Money:
                            // The stored amount is shown with two decimals in invariant culture,
                            // so 12.5 appears as "12.50" whatever the user's locale.
                            var amount = cell is null ? null : FormRules.NumberOf(cell);
                            b.OpenElement(54, "span");
                            b.AddAttribute(55, "class", "pf-affix");
                            b.AddMarkupContent(56, "<span class=\"pf-affix-pre\" aria-hidden=\"true\">$</span>\r\n                                    ");
                            b.OpenElement(57, "input");
                            b.AddAttribute(58, "class", "pf-in");
                            b.AddAttribute(59, "id", id);
                            b.AddAttribute(60, "type", "text");
                            b.AddAttribute(61, "inputmode", "decimal");
                            b.AddAttribute(62, "disabled", Disabled);
                            b.AddAttribute(63, "value", amount?.ToString("0.00", CultureInfo.InvariantCulture));
                            // Client-side filtering strips everything but digits and dots, then
                            // drops any dot after the first, so "1.2.3" becomes "1.23". The server
                            // still receives the filtered text through onchange.
                            b.AddAttribute(64, "oninput", "this.value=this.value.replace(/[^0-9.]/g,'').replace(/(\\..*)\\./g,'$1')");
                            b.AddAttribute(65, "onchange", OnSet(at, sub));
                            b.CloseElement();
                            b.CloseElement();
                            break;

                        case FormFieldKind.Number:
                            b.OpenElement(66, "input");
                            b.AddAttribute(67, "class", "pf-in");
                            b.AddAttribute(68, "id", id);
                            b.AddAttribute(69, "type", "text");
                            b.AddAttribute(70, "inputmode", "decimal");
                            b.AddAttribute(71, "disabled", Disabled);
                            b.AddAttribute(72, "value", PfValues.NumberText(cell));
                            // Like the money filter, but it also allows a minus, keeping one only
                            // at the start. For example, "-1-2" becomes "-12".
                            b.AddAttribute(73, "oninput", "this.value=this.value.replace(/[^0-9.-]/g,'').replace(/(?!^)-/g,'').replace(/(\\..*)\\./g,'$1')");
                            b.AddAttribute(74, "onchange", OnSet(at, sub));
                            b.CloseElement();
                            break;

                        // Any other Kind falls back to a plain text box bound to the cell's Text.
                        default:
                            b.OpenElement(75, "input");
                            b.AddAttribute(76, "class", "pf-in");
                            b.AddAttribute(77, "id", id);
                            b.AddAttribute(78, "type", "text");
                            b.AddAttribute(79, "disabled", Disabled);
                            b.AddAttribute(80, "value", cell?.Text);
                            b.AddAttribute(81, "onchange", OnSet(at, sub));
                            b.CloseElement();
                            break;
                    }
                }
                b.CloseElement();
            }
            b.CloseElement();
        }

        // In read mode, an empty list shows a single "Not answered" instead of nothing.
        if (!Writing && Count == 0)
            b.AddMarkupContent(82, "<span class=\"pf-value\" data-empty=\"1\">Not answered</span>");

        if (Writing && !Disabled)
        {
            b.OpenElement(83, "button");
            b.AddAttribute(84, "type", "button");
            b.AddAttribute(85, "class", "pf-btn");
            b.AddAttribute(86, "data-kind", "secondary");
            // Value may be null here, because the first row is added to a field with no value yet.
            b.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Changed.InvokeAsync(PfValues.AddRow(Value))));
            b.OpenComponent<DsStrokeIcon>(88);
            b.AddComponentParameter(89, "Kind", "plus");
            b.AddComponentParameter(90, "Size", "18px");
            b.AddComponentParameter(91, "StrokeWidth", 2d);
            b.CloseComponent();
            b.AddMarkupContent(92, "\r\n            ");
            b.OpenElement(93, "span");
            // With no rows this reads "Add a row" or "Add an item". Once rows exist it reads "Add
            // another row".
            b.AddContent(94, "Add " + (Count == 0 ? Article : "another") + " " + Noun(false));
            b.CloseElement();
            b.CloseElement();
        }

        // The total is shown only if at least one row exists and some sub-field is Money.
        // aria-live lets screen readers announce it as edits change it.
        if (Count > 0 && Field.Sub.Any(s => s.Kind == FormFieldKind.Money))
        {
            b.OpenElement(95, "div");
            b.AddAttribute(96, "class", "pf-total");
            b.AddAttribute(97, "aria-live", "polite");
            b.AddMarkupContent(98, "<span>Total</span>");
            b.OpenElement(99, "b");
            b.AddContent(100, PfRules.Money(PfValues.Total(Field, Value)));
            b.CloseElement();
            b.CloseElement();
        }

        b.CloseElement();
    }
}
