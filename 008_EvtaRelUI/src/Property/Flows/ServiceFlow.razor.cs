/*
 * A hand-built Blazor render tree for a form that records a service against the current property
 * item and previews when the next one falls due. OnInitializedAsync seeds the private fields from
 * the item, or from the centre's defaults, and loads the active repairers. Each render helper
 * binds its inputs straight to those fields, and CanSave and NextLine are recomputed from them on
 * every render. SaveAsync copies the same fields into a RecordServiceRequest and sends it through
 * RunAsync with the item captured at render time.
 */
using System.Globalization;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Records a vehicle service: the date (today by default), the odometer, who serviced it, an optional
/// cost and note, and the rule for when the next service falls due (kilometres, months, or both). The
/// next due line is previewed live from the same rule, and saving goes through RecordVehicleService.
/// </summary>
public class ServiceFlow : PropFlowBase
{
    private DateTime _date;
    private int? _km;
    /// <summary>
    /// Zero stands for the "Someone else" option and is sent as no repairer; it is also the value
    /// when no repairers load.
    /// </summary>
    private int _repairerId;
    /// <summary>
    /// Starts empty rather than null, so the textarea binder and DsGrammar always receive a string.
    /// </summary>
    private string _done = "";
    private decimal? _cost;
    private VehicleServiceRule _rule;
    /// <summary>
    /// Nullable because the number input can be cleared; CanSave requires it to be above zero only
    /// when the rule counts kilometres.
    /// </summary>
    private int? _everyKm;
    private int _everyMonths;
    private List<PropertyRepairerDto> _repairers = new();

    /// <summary>
    /// Built once for all instances from every enum value, with the enum name as the option value
    /// so the ValueChanged handler can Enum.Parse it back without a lookup.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> RuleOptions = new List<DsSegment.Option>(
        Enum.GetValues<VehicleServiceRule>().Select(r => new DsSegment.Option(
            r.ToString(), VehicleServiceRules.RuleWord(r), null, null, false)));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Captured once so the OnDone callback saves against the same row this render showed.
        var item = Item;
        if (item is null)
            return;

        // Sequence numbers are fixed per source position, and each helper uses its own range
        // (5–32, 34–61, 63–75, 77–109, 111–117, then 119–125 for the footer), so the diff stays
        // stable when conditional parts appear or vanish.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-body");
        builder.OpenComponent<PropSubject>(2);
        builder.AddComponentParameter(3, "Item", item);
        builder.CloseComponent();
        RenderDateAndOdometer(builder, item);
        RenderRepairerAndCost(builder);
        RenderDone(builder);
        RenderRule(builder);
        RenderNextLine(builder);
        builder.CloseElement();

        builder.OpenComponent<PropFlowFoot>(119);
        builder.AddComponentParameter(120, "Label", "Save service");
        builder.AddComponentParameter(121, "CanDone", CanSave);
        builder.AddComponentParameter(122, "Busy", Busy);
        builder.AddComponentParameter(123, "Problem", Problem);
        builder.AddComponentParameter(124, "OnDone", EventCallback.Factory.Create(this, () => SaveAsync(item)));
        builder.AddComponentParameter(125, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }

    private void RenderDateAndOdometer(RenderTreeBuilder builder, PropertyItemRowDto item)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pf-g2");

        builder.OpenElement(7, "label");
        builder.AddAttribute(8, "class", "pf-fld");
        builder.AddMarkupContent(9, "<span class=\"pf-lbl\">Date</span>");
        builder.OpenComponent<DsDateField<string>>(10);
        builder.AddComponentParameter(11, "Class", "pf-inp");
        // Max stops the picker from offering dates after the context's today.
        builder.AddComponentParameter(12, "Max", DateValue(Ctx.Today));
        builder.AddComponentParameter(13, "Value", DateValue(_date));
        builder.AddComponentParameter(14, "OnChange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = ParseDate(e.Value, _date)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "class", "pf-fld");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "pf-lbl");
        builder.AddContent(20, "Odometer ");
        builder.OpenElement(21, "i");
        builder.AddContent(22, "km");
        // The field is marked optional only when the rule ignores kilometres, matching the looser
        // odometer check in CanSave.
        builder.AddContent(23, UsesKm ? "" : ", optional");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "class", "pf-inp pf-mono");
        builder.AddAttribute(27, "type", "number");
        builder.AddAttribute(28, "min", "0");
        builder.AddAttribute(29, "inputmode", "numeric");
        // Shows the item's last known reading as a hint, formatted with the current culture, so
        // 45210 shows as "45,210" under an English culture.
        builder.AddAttribute(30, "placeholder", item.OdometerKm?.ToString("N0") ?? "");
        // The invariant culture keeps the number input's value in the form the browser expects;
        // binding on oninput updates _km per keystroke so the save button and preview change live.
        builder.AddAttribute(31, "value", BindConverter.FormatValue(_km, CultureInfo.InvariantCulture));
        builder.AddAttribute(32, "oninput",
            EventCallback.Factory.CreateBinder(this, value => _km = value, _km, CultureInfo.InvariantCulture));
        // Tells the renderer that the binder owns "value", so the typed text is not overwritten on
        // re-render.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderRepairerAndCost(RenderTreeBuilder builder)
    {
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "pf-g2");

        builder.OpenElement(36, "label");
        builder.AddAttribute(37, "class", "pf-fld");
        builder.AddMarkupContent(38, "<span class=\"pf-lbl\">Serviced by</span>");
        builder.OpenElement(39, "select");
        builder.AddAttribute(40, "class", "pf-inp");
        builder.AddAttribute(41, "value", BindConverter.FormatValue(_repairerId, culture: null));
        builder.AddAttribute(42, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _repairerId = value, _repairerId, culture: null));
        builder.SetUpdatesAttributeName("value");
        // Active repairers come first; if none loaded, only "Someone else" remains and it matches
        // the default id of 0.
        foreach (var repairer in _repairers)
        {
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", repairer.Id);
            builder.AddContent(45, repairer.Name);
            builder.CloseElement();
        }
        builder.OpenElement(46, "option");
        builder.AddAttribute(47, "value", "0");
        builder.AddContent(48, "Someone else");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(50, "label");
        builder.AddAttribute(51, "class", "pf-fld");
        builder.AddMarkupContent(52, "<span class=\"pf-lbl\">Cost <i>optional</i></span>");
        builder.OpenElement(53, "input");
        builder.AddAttribute(54, "class", "pf-inp");
        builder.AddAttribute(55, "type", "number");
        builder.AddAttribute(56, "min", "0");
        builder.AddAttribute(57, "step", "0.01");
        builder.AddAttribute(58, "inputmode", "decimal");
        builder.AddAttribute(59, "placeholder", "$0.00");
        builder.AddAttribute(60, "value", BindConverter.FormatValue(_cost, CultureInfo.InvariantCulture));
        // Bound on change rather than input, so cost updates only when the field is committed; it
        // does not feed the preview.
        builder.AddAttribute(61, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _cost = value, _cost, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderDone(RenderTreeBuilder builder)
    {
        builder.OpenElement(63, "label");
        builder.AddAttribute(64, "class", "pf-fld");
        builder.AddMarkupContent(65, "<span class=\"pf-lbl\">What was done <i>optional</i></span>");
        builder.OpenElement(66, "textarea");
        builder.AddAttribute(67, "class", "pf-inp");
        builder.AddAttribute(68, "rows", "3");
        builder.AddAttribute(69, "placeholder", "Oil and filter, front pads replaced");
        builder.AddAttribute(70, "value", BindConverter.FormatValue(_done, culture: null));
        builder.AddAttribute(71, "oninput",
            EventCallback.Factory.CreateBinder(this, value => _done = value, _done, culture: null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Because the textarea binds on input, DsGrammar is re-rendered with the current text on
        // each keystroke.
        builder.OpenComponent<DsGrammar>(73);
        builder.AddComponentParameter(74, "Value", _done);
        builder.AddComponentParameter(75, "Label", "What was done");
        builder.CloseComponent();
    }

    private void RenderRule(RenderTreeBuilder builder)
    {
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "pf-fld");
        builder.AddMarkupContent(79, "<span class=\"pf-lbl\">Next service due by</span>");
        builder.OpenComponent<DsSegment>(80);
        builder.AddComponentParameter(81, "Options", RuleOptions);
        builder.AddComponentParameter(82, "Value", _rule.ToString());
        builder.AddComponentParameter(83, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => _rule = Enum.Parse<VehicleServiceRule>(v)));
        builder.AddComponentParameter(84, "Fill", true);
        builder.AddComponentParameter(85, "AriaLabel", "Next service due by");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "pf-g2");
        // When hidden, _everyKm keeps its last value and SaveAsync still sends it.
        if (UsesKm)
        {
            builder.OpenElement(89, "label");
            builder.AddAttribute(90, "class", "pf-fld");
            builder.AddMarkupContent(91, "<span class=\"pf-lbl\">Every <i>km</i></span>");
            builder.OpenElement(92, "input");
            builder.AddAttribute(93, "class", "pf-inp pf-mono");
            builder.AddAttribute(94, "type", "number");
            builder.AddAttribute(95, "min", "1");
            builder.AddAttribute(96, "inputmode", "numeric");
            builder.AddAttribute(97, "value", BindConverter.FormatValue(_everyKm, CultureInfo.InvariantCulture));
            builder.AddAttribute(98, "oninput",
                EventCallback.Factory.CreateBinder(this, value => _everyKm = value, _everyKm, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
        if (VehicleServiceRules.UsesTime(_rule))
        {
            builder.OpenElement(99, "label");
            builder.AddAttribute(100, "class", "pf-fld");
            builder.AddMarkupContent(101, "<span class=\"pf-lbl\">Every</span>");
            builder.OpenElement(102, "select");
            builder.AddAttribute(103, "class", "pf-inp");
            builder.AddAttribute(104, "value", BindConverter.FormatValue(_everyMonths, culture: null));
            builder.AddAttribute(105, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _everyMonths = value, _everyMonths, culture: null));
            builder.SetUpdatesAttributeName("value");
            // Months also includes the current interval, so a stored value outside the standard
            // choices stays selectable.
            foreach (var months in Months)
            {
                builder.OpenElement(106, "option");
                builder.AddAttribute(107, "value", months);
                builder.AddContent(108, months);
                builder.AddContent(109, " months");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderNextLine(RenderTreeBuilder builder)
    {
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "pf-fld");
        builder.AddMarkupContent(113, "<span class=\"pf-lbl\">Next service</span>");
        builder.OpenElement(114, "span");
        builder.AddAttribute(115, "class", "pf-v");
        // A status role lets the live preview be announced as it changes.
        builder.AddAttribute(116, "role", "status");
        builder.AddContent(117, NextLine);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns an anonymous snapshot of every editable field, including the rule and both
    /// intervals.
    /// </summary>
    protected override object? Typing()
        => new { d = _date, o = _km, r = _repairerId, c = _cost, w = _done, rule = _rule, km = _everyKm, m = _everyMonths };

    private bool UsesKm => VehicleServiceRules.UsesKm(_rule);
    /// <summary>
    /// If MonthChoices held 6, 12 and 24 and the item stored 18, this yields 6, 12, 18, 24;
    /// Distinct drops the extra copy when the value is already a choice.
    /// </summary>
    private IEnumerable<int> Months => VehicleServiceRules.MonthChoices.Append(_everyMonths).Distinct().Order();

    protected override async Task OnInitializedAsync()
    {
        _date = Ctx.Today;
        var item = Item;
        // The item's own rule and intervals win; otherwise the centre's default rule and fallbacks
        // of 10000 km and 12 months apply.
        _rule = item?.ServiceRule ?? Index.Centre.Service.Rule;
        _everyKm = item?.ServiceEveryKm ?? 10000;
        _everyMonths = item?.ServiceEveryMonths ?? 12;
        try
        {
            // Any failure here is swallowed, leaving an empty list and a repairer id of 0.
            var settings = await Api.GetPropertySettingsAsync();
            _repairers = settings.Repairers.Where(r => r.IsActive).OrderBy(r => r.Name).ToList();
            // Preselects the first active repairer by name.
            _repairerId = _repairers.FirstOrDefault()?.Id ?? 0;
        }
        catch { /* the repairer list is optional; "Someone else" is always offered */ }
    }

    /// <summary>
    /// For a km-based rule both the odometer and the interval must be positive; otherwise an empty
    /// odometer passes and only a negative one, such as -5, blocks saving. The month interval is
    /// not checked in either case.
    /// </summary>
    private bool CanSave => UsesKm
        ? _km is > 0 && _everyKm is > 0
        : _km is not < 0;

    private string NextLine
    {
        get
        {
            // Without a positive odometer no due reading can be computed, so the line names the
            // interval instead, or "the interval" when that is blank too.
            if (UsesKm && (_km is not > 0))
                return "Due at the odometer plus " + (_everyKm is > 0 ? VehicleServiceRules.Km(_everyKm.Value) : "the interval");
            // Builds a provisional record from the unsaved form values and evaluates it with the
            // centre's warning setting and today; a null result reads "Not recorded".
            var recorded = new VehicleServiceRecord(_rule, _everyKm, _everyMonths, _km, _date, _km, null);
            return VehicleServiceRules.Next(recorded, Index.Centre.Service.Warn, Ctx.Today)?.DueLine ?? "Not recorded";
        }
    }

    /// <summary>
    /// Blank repairer and note become null, and a note is trimmed, so "  Oil and filter " is saved
    /// as "Oil and filter".
    /// </summary>
    private Task SaveAsync(PropertyItemRowDto item) => RunAsync(() => Api.RecordVehicleServiceAsync(item.Id,
        new RecordServiceRequest
        {
            Date = _date,
            OdometerKm = _km,
            RepairerId = _repairerId <= 0 ? null : _repairerId,
            Cost = _cost,
            Done = string.IsNullOrWhiteSpace(_done) ? null : _done.Trim(),
            Rule = _rule,
            EveryKm = _everyKm,
            EveryMonths = _everyMonths,
        }));
}
