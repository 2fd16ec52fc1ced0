/*
 * Edits one item. OnInitialized seeds the form once from the item, private fields hold what the
 * user types, and Save sends the trimmed values as an edit request. The item's kind, looked up
 * through the index, decides which inputs appear: the model input, the per-kind detail inputs, and
 * the vehicle-only pool choice and service line. Typing() gives the base class a normalised
 * snapshot of the typed values. Nothing renders when there is no item.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Edit an item's identifier, make or model, pool or assigned, and the details its kind
/// carries.
/// </summary>
public class EditItemFlow : PropFlowBase
{
    /// <summary>
    /// Stays empty until OnInitialized runs, and the Save button stays disabled while it trims to
    /// nothing.
    /// </summary>
    private string _ident = "";
    /// <summary>
    /// Keyed by detail name. It holds the kind's detail values plus the two date entries added by
    /// Fill.
    /// </summary>
    private Dictionary<string, string> _values = [];
    /// <summary>
    /// Only the "pool" key maps to true when chosen. Any other value sets _pool to false.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> PoolOptions =
    [
        new("pool", "Pool, booked by the hour"),
        new("assigned", "Assigned to one person"),
    ];
    /// <summary>
    /// Typing below reports a null _model as an empty string. It drops empty detail values and
    /// sorts the rest by key ordinally, so values {B="", A="x"} give just ["A=x"] whatever order
    /// the keys were added in.
    /// </summary>
    private string? _model;
    /// <summary>
    /// Nullable so that, before any choice, the segment is given a null Value and shows no option
    /// selected.
    /// </summary>
    private bool? _pool;

    /// <summary>What has been typed, for the settling keep.</summary>
    protected override object Typing() => new
    {
        _ident,
        _model = _model ?? "",
        _pool,
        Values = _values.Where(v => v.Value.Length > 0).OrderBy(v => v.Key, StringComparer.Ordinal)
            .Select(v => v.Key + "=" + v.Value).ToList(),
    };

    /// <summary>
    /// Null when there is no item or when the index returns no kind for its KindId. Every
    /// kind-dependent input below then falls back or stays hidden.
    /// </summary>
    private PropertyKindDto? Kind => Item is { } i ? Index.Kind(i.KindId) : null;

    /// <summary>
    /// Runs once, before the first render. Without an item it returns early and leaves the
    /// defaults, and the render tree then draws nothing.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Item is not { } i)
            return;

        // Prefers the long identifier and uses the short Ident only when IdentLong is null.
        _ident = i.IdentLong ?? i.Ident;
        _model = i.Model;
        _pool = i.IsPool;
        // Copies the entries into a new dictionary, so edits in the form do not write into the
        // item's own Details.
        _values = new Dictionary<string, string>(i.Details);
        // Runs after the copy, so a date already stored as a detail value wins over the item's
        // date field.
        Fill("WoF expiry", i.WofDue);
        Fill("Registration due", i.RegoDue);
    }

    private void Fill(string name, DateTime? d)
    {
        // Adds an entry only when the date exists and the name is not already a key, written in
        // year-month-day form with dashes.
        if (d.HasValue && !_values.ContainsKey(name))
            _values[name] = d.Value.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// The identifier is trimmed, and a blank or whitespace-only model becomes null. Detail values
    /// are trimmed, with null turned into an empty string. IsPool is sent only for vehicle kinds
    /// and is null for every other kind.
    /// </summary>
    private Task SaveAsync(PropertyItemRowDto item) => RunAsync(() => Api.EditPropertyItemAsync(item.Id,
        new EditPropertyItemRequest
        {
            Ident = _ident.Trim(),
            Model = string.IsNullOrWhiteSpace(_model) ? null : _model!.Trim(),
            Values = _values.ToDictionary(v => v.Key, v => v.Value?.Trim() ?? string.Empty),
            IsPool = Kind?.IsVehicle == true ? _pool : null,
        }));

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Item is { } item)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pf-body");
            __builder.OpenComponent<PropSubject>(2);
            __builder.AddComponentParameter(3, "Item", item);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "pf-g2");
            __builder.OpenElement(7, "label");
            __builder.AddAttribute(8, "class", "pf-fld");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "pf-lbl");
            // Uses the kind's own label for its identifier, or "Identifier" when there is no kind
            // or no label.
            __builder.AddContent(11, Kind?.IdentLabel ?? "Identifier");
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n                ");
            __builder.OpenElement(13, "input");
            __builder.AddAttribute(14, "class", "pf-inp pf-mono");
            __builder.AddAttribute(15, "type", "text");
            __builder.AddAttribute(16, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this._ident));
            // Binds on every keystroke rather than on change, so the Save button's CanDone check
            // follows the identifier as it is typed.
            __builder.AddAttribute(17, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => _ident = __value, this._ident));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            // Also shown when the kind has no model detail but the item already has a model, so an
            // existing value stays editable.
            if (Kind?.Details.Any(d => d.IsModel) == true || item.Model is not null)
            {
                __builder.OpenElement(18, "label");
                __builder.AddAttribute(19, "class", "pf-fld");
                __builder.AddMarkupContent(20, "<span class=\"pf-lbl\">Make or model</span>\r\n                    ");
                __builder.OpenElement(21, "input");
                __builder.AddAttribute(22, "class", "pf-inp");
                __builder.AddAttribute(23, "type", "text");
                __builder.AddAttribute(24, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this._model));
                __builder.AddAttribute(25, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => _model = __value, this._model));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Model details are left out because the input above covers them. Retired details are
            // hidden, and the rest follow SortOrder.
            foreach (var detail in (Kind?.Details ?? []).Where(d => !d.IsRetired && !d.IsModel).OrderBy(d => d.SortOrder))
            {
                __builder.OpenComponent<PropDetailInput>(26);
                __builder.AddComponentParameter(27, "Name", detail.Name);
                __builder.AddComponentParameter(28, "Type", detail.Type);
                __builder.AddComponentParameter(29, "Value", _values.GetValueOrDefault(detail.Name));
                // A case-sensitive match: only names containing "Serial" get the monospace style.
                __builder.AddComponentParameter(30, "Mono", detail.Name.Contains("Serial"));
                // Each loop pass has its own detail variable, so each input's handler writes under
                // its own key in _values.
                __builder.AddComponentParameter(31, "Changed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, (string v) => _values[detail.Name] = v));
                __builder.CloseComponent();
            }

            __builder.CloseElement();
            if (Kind?.IsVehicle ?? false)
            {
                __builder.OpenElement(32, "div");
                __builder.AddAttribute(33, "class", "pf-fld");
                __builder.AddMarkupContent(34, "<span class=\"pf-lbl\">Pool or assigned</span>\r\n                ");
                __builder.OpenComponent<DsSegment>(35);
                __builder.AddComponentParameter(36, "Options", PoolOptions);
                // A null _pool passes null, so neither option shows as chosen until the user picks
                // one.
                __builder.AddComponentParameter(37, "Value", _pool is { } pool ? (pool ? "pool" : "assigned") : null);
                __builder.AddComponentParameter(38, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, (string v) => _pool = v == "pool"));
                __builder.AddComponentParameter(39, "Fill", true);
                __builder.AddComponentParameter(40, "AriaLabel", "Pool or assigned");
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            if (Kind?.IsVehicle ?? false)
            {
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "pf-k");
                __builder.AddContent(43, "Service every: ");
                // The item's own service rule is used, or the centre's when the item has none. The
                // text reads "not recorded" when EveryLine returns null.
                __builder.AddContent(44, Raldalio.Core.Property.VehicleServiceRules.EveryLine(item.ServiceRule ?? Index.Centre.Service.Rule, item.ServiceEveryKm, item.ServiceEveryMonths) ?? "not recorded");
                __builder.AddContent(45, ". Change it with Record a service.");
                __builder.CloseElement();
            }

            // The office, like the service interval above, is read-only here and is changed
            // through its own flow.
            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "pf-k");
            __builder.AddContent(48, "Office: ");
            __builder.AddContent(49, Index.OfficeName(item.OfficeId));
            __builder.AddContent(50, ". Change it with Move to another office.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\r\n    ");
            __builder.OpenComponent<PropFlowFoot>(52);
            __builder.AddComponentParameter(53, "Label", "Save");
            // Save is allowed only when the trimmed identifier is not empty. The other fields may
            // be left blank.
            __builder.AddComponentParameter(54, "CanDone", _ident.Trim().Length > 0);
            __builder.AddComponentParameter(55, "Busy", Busy);
            __builder.AddComponentParameter(56, "Problem", Problem);
            __builder.AddComponentParameter(57, "OnDone", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => SaveAsync(item)));
            __builder.AddComponentParameter(58, "OnCancel", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, this.Ctx.Cancel));
            __builder.CloseComponent();
        }
    }
}
