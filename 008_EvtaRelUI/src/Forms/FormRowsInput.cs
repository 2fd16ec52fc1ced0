/*
 * Edits a grid-shaped form value in which each row maps a column's key to a FormValue, and the
 * columns come from Field.Sub. The component keeps no rows of its own. It renders whatever Value
 * holds, and each add, remove or cell edit builds a new row list and passes it to Changed, so the
 * grid changes only once the parent passes that value back in. An empty list is reported as null.
 * Money columns are summed into a total shown under the grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

public class FormRowsInput : ComponentBase
{
    /// <summary>The rows value — a list of cell maps.</summary>
    [Parameter]
    public FormValue? Value
    {
        get;
        set;
    }

    /// <summary>Fires when the rows change.</summary>
    [Parameter]
    public EventCallback<FormValue?> Changed
    {
        get;
        set;
    }

    /// <summary>The grid definition — subs are the columns.</summary>
    [Parameter]
    [EditorRequired]
    public FormFieldDef Field
    {
        get;
        set;
    } = new();

    /// <summary>
    /// With no value this yields a new empty list on each read, so the grid shows zero rows and
    /// edits never write into it.
    /// </summary>
    private List<Dictionary<string, FormValue>> Rows
        => Value?.Rows ?? [];

    /// <summary>
    /// Adds the Money cells of every row, counting a missing cell or one that NumberOf can't read
    /// as 0. Two rows with Money cells of 12.5 and 7.5 give 20.
    /// </summary>
    private decimal Total => Rows.Sum(r => Field.Sub
        .Where(s => s.Kind == FormFieldKind.Money)
        .Sum(s => r.TryGetValue(s.Key, out var c) ? FormRules.NumberOf(c) ?? 0 : 0));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-rg");
        // The column count goes into a CSS variable so the stylesheet can size the grid to the
        // columns.
        builder.AddAttribute(2, "style", $"--fm-rg-cols:{Field.Sub.Count}");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fm-rgh");
        // The header is hidden from screen readers because each control carries its own label
        // naming both its column and its row.
        builder.AddAttribute(5, "aria-hidden", "true");
        foreach (var s in Field.Sub)
        {
            builder.OpenElement(6, "span");
            builder.AddContent(7, s.Label);
            builder.CloseElement();
        }
        // An empty last header cell lines up with the Remove button that ends each row.
        builder.AddMarkupContent(8, "<span></span>");
        builder.CloseElement();

        for (var row = 0; row < Rows.Count; row++)
        {
            // A copy is taken on each pass because the for variable is shared by all iterations,
            // so lambdas capturing it directly would all see Rows.Count by the time they run.
            var i = row;
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "fm-rgr");
            foreach (var s in Field.Sub)
            {
                var sub = s;
                Rows[i].TryGetValue(sub.Key, out var current);
                // Row numbers are 1-based. A column labelled Amount in the third row, with no
                // RowNoun, reads "Amount, row 3".
                var label = $"{sub.Label}, {Field.RowNoun ?? "row"} {i + 1}";
                switch (sub.Kind)
                {
                    case FormFieldKind.Select:
                        builder.OpenElement(11, "select");
                        builder.AddAttribute(12, "class", "fm-in");
                        builder.AddAttribute(13, "aria-label", label);
                        builder.AddAttribute(14, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => SetCell(i, sub, e.Value?.ToString())));
                        // This blank first option is selected when the cell is empty. Picking it
                        // sends an empty string, which SetCell turns into removing the cell.
                        builder.OpenElement(15, "option");
                        builder.AddAttribute(16, "value");
                        builder.AddAttribute(17, "selected", current == null);
                        builder.AddMarkupContent(18, "Choose…");
                        builder.CloseElement();
                        foreach (var o in sub.Options)
                        {
                            builder.OpenElement(19, "option");
                            builder.AddAttribute(20, "value", o.Key);
                            builder.AddAttribute(21, "selected", current?.Keys.Contains(o.Key) ?? false);
                            builder.AddContent(22, o.Label);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        break;
                    case FormFieldKind.Date:
                        builder.OpenComponent<DsDateField<string>>(23);
                        builder.AddComponentParameter(24, "Class", "fm-in");
                        builder.AddComponentParameter(25, "aria-label", label);
                        // The date is passed as invariant yyyy-MM-dd text, and any changed value
                        // goes back through SetCell's date parsing.
                        builder.AddComponentParameter(26, "Value",
                            current?.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        builder.AddComponentParameter(27, "ValueChanged",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => SetCell(i, sub, e.Value?.ToString())));
                        builder.CloseComponent();
                        break;
                    case FormFieldKind.Number:
                    case FormFieldKind.Money:
                        builder.OpenElement(28, "input");
                        builder.AddAttribute(29, "class", "fm-in");
                        builder.AddAttribute(30, "type", "text");
                        builder.AddAttribute(31, "inputmode", "decimal");
                        builder.AddAttribute(32, "aria-label", label);
                        // A stored number is shown with exactly two decimals in invariant format,
                        // so 3 shows as "3.00". An empty or unreadable cell shows blank.
                        builder.AddAttribute(33, "value",
                            current is { } n && FormRules.NumberOf(n) is { } number
                                ? number.ToString("0.00", CultureInfo.InvariantCulture)
                                : null);
                        builder.AddAttribute(34, "oninput", FormNumberBox.For(sub.Kind));
                        // The cell is committed on change rather than on each keystroke, so
                        // half-typed text is never parsed.
                        builder.AddAttribute(35, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => SetCell(i, sub, e.Value?.ToString())));
                        builder.CloseElement();
                        break;
                    default:
                        builder.OpenElement(36, "input");
                        builder.AddAttribute(37, "class", "fm-in");
                        builder.AddAttribute(38, "type", "text");
                        builder.AddAttribute(39, "aria-label", label);
                        builder.AddAttribute(40, "value", current?.Text);
                        builder.AddAttribute(41, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => SetCell(i, sub, e.Value?.ToString())));
                        builder.CloseElement();
                        break;
                }
            }
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "fm-tbtn");
            builder.AddAttribute(45, "aria-label", $"Remove {Field.RowNoun ?? "row"} {i + 1}");
            // Removes the row by the index it had when this tree was rendered.
            builder.AddAttribute(46, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(i)));
            builder.AddContent(47, "Remove");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "type", "button");
        builder.AddAttribute(50, "class", "fm-add");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddContent(52, "+ Add ");
        builder.AddContent(53, Field.RowNoun ?? "row");
        builder.CloseElement();

        // The total appears only when there is at least one row and at least one Money column.
        if (Rows.Count > 0 && Field.Sub.Any(s => s.Kind == FormFieldKind.Money))
        {
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "fm-k fm-rg-total");
            builder.AddContent(56, "Total ");
            // A total of 1234.5 shows as "$1,234.50", and the invariant culture keeps the comma
            // and point fixed.
            builder.AddContent(57, Total.ToString("$#,0.00", CultureInfo.InvariantCulture));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// An empty list is sent as null, so removing the last row clears the field's value instead of
    /// leaving an empty list.
    /// </summary>
    private Task Emit(List<Dictionary<string, FormValue>> rows)
        => Changed.InvokeAsync(rows.Count > 0 ? new FormValue { Rows = rows } : null);

    /// <summary>
    /// Appends a row with no cells, which stays empty until the user fills one.
    /// </summary>
    private Task Add()
        => Emit([.. Rows, new()]);

    /// <summary>
    /// Keeps each row whose position is not i, in the original order.
    /// </summary>
    private Task Remove(int i)
        => Emit([.. Rows.Where((_, j) => j != i)]);

    /// <summary>
    /// Replaces or clears one cell of row i, using the raw text sent by that cell's control.
    /// </summary>
    private async Task SetCell(int i, FormFieldDef sub, string? raw)
    {
        // A fresh copy of every row, so the current value is not changed in place.
        var rows = Rows
            .Select(r => new Dictionary<string, FormValue>(r))
            .ToList();
        // Blank input and input that fails to parse both become null, which removes the cell.
        // Dates are parsed with invariant culture and keep only the day, Number and Money share
        // ParseMoney, and other kinds store the trimmed text.
        var value = string.IsNullOrWhiteSpace(raw)
            ? null
            : sub.Kind switch
            {
                FormFieldKind.Select => FormValue.OfKey(raw),
                FormFieldKind.Date => DateTime.TryParse(raw,
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out var d)
                    ? new FormValue { Date = d.Date }
                    : null,
                FormFieldKind.Number or FormFieldKind.Money => FormRules.ParseMoney(raw) is { } n
                    ? new FormValue { Number = n }
                    : null,
                _ => FormValue.OfText(raw.Trim()),
            };
        if (value is null)
            rows[i].Remove(sub.Key);
        else
            rows[i][sub.Key] = value;
        // As with Add and Remove, the grid shows the result only after the parent passes it back
        // as Value.
        await Emit(rows);
    }
}
