/*
 * Renders the form for recording a vehicle's odometer reading against a fixed Item: a km field, a
 * date capped at today, and a line describing the last reading. OnInitializedAsync fetches the
 * full item once to learn who took the previous reading, and LastLine adds that name when it is
 * known. Saving sends a RecordOdometerRequest through RunAsync. Without an Item nothing is
 * rendered.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// The plain odometer reading, for a vehicle between services.
/// </summary>
public class OdometerFlow : PropFlowBase
{
    private DateTime _date;
    /// <summary>
    /// Null while the field is empty. The nullable int binder gives null for empty text.
    /// </summary>
    private int? _km;
    private string? _readBy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no item, no markup is produced.
        if (Item is not { } item) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-body");
        builder.OpenComponent<PropSubject>(2);
        builder.AddComponentParameter(3, "Item", item);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pf-g2");

        builder.OpenElement(7, "label");
        builder.AddAttribute(8, "class", "pf-fld");
        builder.AddMarkupContent(9, "<span class=\"pf-lbl\">Odometer <i>km</i></span>\n");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "class", "pf-inp pf-mono");
        builder.AddAttribute(12, "type", "number");
        builder.AddAttribute(13, "min", "0");
        builder.AddAttribute(14, "inputmode", "numeric");
        // The last reading appears as a placeholder, grouped by the current culture, for example
        // 12345 as "12,345" under en-US.
        builder.AddAttribute(15, "placeholder", item.OdometerKm?.ToString("N0") ?? "");
        // Invariant culture makes the typed digits parse the same under any UI culture.
        builder.AddAttribute(16, "value", BindConverter.FormatValue(_km, CultureInfo.InvariantCulture));
        builder.AddAttribute(17, "oninput",
            EventCallback.Factory.CreateBinder(this, (int? v) => _km = v, _km, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n");

        builder.OpenElement(19, "label");
        builder.AddAttribute(20, "class", "pf-fld");
        builder.AddMarkupContent(21, "<span class=\"pf-lbl\">Date</span>\n");
        builder.OpenComponent<DsDateField<string>>(22);
        builder.AddComponentParameter(23, "class", "pf-inp");
        builder.AddComponentParameter(24, "max", PropFlowBase.DateValue(Ctx.Today));
        builder.AddComponentParameter(25, "value", PropFlowBase.DateValue(_date));
        builder.AddComponentParameter(26, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = PropFlowBase.ParseDate(e.Value, _date)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(27, "\n");

        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "pf-k");
        builder.AddContent(30, LastLine(item));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");

        builder.OpenComponent<PropFlowFoot>(32);
        builder.AddComponentParameter(33, "Label", "Save reading");
        // The lifted comparison is false for both null and 0, so only a positive reading can be
        // saved.
        builder.AddComponentParameter(34, "CanDone", _km > 0);
        builder.AddComponentParameter(35, "Busy", Busy);
        builder.AddComponentParameter(36, "Problem", Problem);
        builder.AddComponentParameter(37, "OnDone", EventCallback.Factory.Create(this, () => SaveAsync(item)));
        builder.AddComponentParameter(38, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }

    protected override object Typing() => new { _date, _km };

    protected override async Task OnInitializedAsync()
    {
        _date = Ctx.Today;
        // With no previous reading there is no reader to show, so the fetch is skipped.
        if (Item is not { OdometerKm: not null } item) return;
        // Who read it last is not on the loaded line: read the item itself once.
        try { _readBy = (await Api.GetPropertyItemAsync(item.Id)).OdometerBy; }
        catch (Exception) { /* the workbench line stays up */ }
    }

    /// <summary>
    /// A last reading with a date and a reader yields "Last read &lt;km&gt; on &lt;date&gt; by
    /// &lt;name&gt;.". The date and name parts are dropped when absent, and no reading yields "No
    /// reading yet.".
    /// </summary>
    private string LastLine(PropertyItemRowDto item) =>
        item.OdometerKm is not { } last ? "No reading yet."
        : $"Last read {VehicleServiceRules.Km(last)}"
          + (item.OdometerAt is { } at ? $" on {PropertyRules.Stamp(at, "d MMM yyyy")}" : "")
          + (_readBy is { Length: > 0 } by ? $" by {by}" : "") + ".";

    private Task SaveAsync(PropertyItemRowDto item) => RunAsync(() =>
        Api.RecordOdometerAsync(item.Id, new RecordOdometerRequest { Date = _date, Km = _km.GetValueOrDefault() }));
}
