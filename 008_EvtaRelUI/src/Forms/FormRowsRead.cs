/*
 * Shows a grid-shaped form value as a read-only table, with one column per entry in Field.Sub and
 * one body row per map in Value.Rows. Each cell's text comes from FormRules.ReadWords. When any
 * column is Money, a footer row sums those columns and labels the first column Total.
 */
using System.Globalization;
using System.Linq;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

public class FormRowsRead : ComponentBase
{
    /// <summary>The grid definition — subs are the columns.</summary>
    [Parameter]
    [EditorRequired]
    public FormFieldDef Field
    {
        get;
        set;
    } = new();

    /// <summary>The rows to show.</summary>
    [Parameter]
    [EditorRequired]
    public FormValue Value
    {
        get;
        set;
    } = new();

    private static bool IsMoney(FormFieldDef s) => s.Kind == FormFieldKind.Money;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "fm-rtab");

        builder.OpenElement(2, "thead");
        builder.OpenElement(3, "tr");
        foreach (var s in Field.Sub)
        {
            builder.OpenElement(4, "th");
            builder.AddAttribute(5, "scope", "col");
            // Blazor leaves out an attribute whose value is null, so only Money columns carry
            // data-num="1".
            builder.AddAttribute(6, "data-num", IsMoney(s) ? "1" : null);
            builder.AddContent(7, s.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "tbody");
        foreach (var row in Value.Rows)
        {
            builder.OpenElement(10, "tr");
            foreach (var s in Field.Sub)
            {
                builder.OpenElement(11, "td");
                builder.AddAttribute(12, "data-num", IsMoney(s) ? "1" : null);
                // A row without this column's key shows an empty cell.
                builder.AddContent(13, row.TryGetValue(s.Key, out var cell)
                    ? FormRules.ReadWords(s, cell)
                    : "");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // The footer depends only on having a Money column, not on the row count, so an empty
        // table with a Money column still shows $0.00.
        if (Field.Sub.Any(IsMoney))
        {
            builder.OpenElement(14, "tfoot");
            builder.OpenElement(15, "tr");
            foreach (var s in Field.Sub)
            {
                builder.OpenElement(16, "td");
                builder.AddAttribute(17, "data-num", IsMoney(s) ? "1" : null);
                if (IsMoney(s))
                {
                    // Sums this column over all rows, counting a missing or unreadable cell as 0,
                    // in the same $#,0.00 format as the input grid's total.
                    builder.AddContent(18, Value.Rows.Sum(r => r.TryGetValue(s.Key, out var c)
                            ? FormRules.NumberOf(c) ?? 0 : 0)
                        .ToString("$#,0.00", CultureInfo.InvariantCulture));
                }
                else if (s == Field.Sub[0])
                {
                    builder.AddMarkupContent(19, "<span>Total</span>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
