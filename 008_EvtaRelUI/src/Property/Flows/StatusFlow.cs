// The status changes on one card: send for repair, back in store, dispose, found, and move to another
// office. Each states its outcome and asks for a reason before it saves.

using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;

using Raldalio.Application.DTOs.Property;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>The card for a status change: it states the outcome and asks why.</summary>
public class StatusFlow : PropFlowBase
{
    /// <summary>
    /// Set to Ctx.Today in OnInitializedAsync; the date field writes back into it, and SaveAsync
    /// sends it as it stands.
    /// </summary>
    private DateTime _date;
    private string _reason = "";
    /// <summary>
    /// 0 means no office picked. It matches the "Pick an office" option, it blocks CanSave for Move
    /// and Found, and SaveAsync sends it as null.
    /// </summary>
    private int _officeId;
    /// <summary>
    /// The same 0-means-none rule applies here: the "None" option has value 0, and SaveAsync turns
    /// 0 into null.
    /// </summary>
    private int _repairerId;
    /// <summary>
    /// Null while the box is empty. Only BackInStore shows the cost input, but SaveAsync sends
    /// whatever value this holds for every act.
    /// </summary>
    private decimal? _cost;
    /// <summary>
    /// Filled only for Repair. It stays empty if the settings call fails, and an empty list hides
    /// the repairer picker.
    /// </summary>
    private List<PropertyRepairerDto> _repairers = [];

    /// <summary>
    /// Any mode not listed, including a null mode, falls through to Move, so an unknown mode shows
    /// the move card.
    /// </summary>
    private PropertyStatusAct Act =>
        Frame.Mode switch
        {
            "repair" => PropertyStatusAct.Repair,
            "back" => PropertyStatusAct.BackInStore,
            "dispose" => PropertyStatusAct.Dispose,
            "found" => PropertyStatusAct.Found,
            _ => PropertyStatusAct.Move,
        };

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        _date = Ctx.Today;
        // For Found, the picker is preset to the item's current office, so CanSave can pass
        // without a pick. If the item has no office, or the act is Move, it stays 0 and the user
        // must choose.
        if (Act == PropertyStatusAct.Found && Item?.OfficeId is { } o)
        {
            _officeId = o;
        }

        // Only Repair uses the repairer list, so every other act skips the settings call.
        if (Act != PropertyStatusAct.Repair)
        {
            return;
        }

        try
        {
            PropertySettingsDto st = await Api.GetPropertySettingsAsync();
            // Inactive repairers are dropped and the rest are sorted by name, which gives the
            // option order in the picker.
            _repairers = [.. st.Repairers.Where(r => r.IsActive).OrderBy(r => r.Name)];
        }
        catch (Exception)
        {
            // The repairer is optional; the card saves with none.
        }
    }

    /// <summary>
    /// For Move the line depends on status. An issued item stays with its holder and only its issue
    /// office changes; any other status is described as a move between stores.
    /// </summary>
    private string ResultLine(PropertyItemRowDto item) =>
        Act switch
        {
            PropertyStatusAct.Repair => "It goes to Repairing and cannot be issued or booked until it is back.",
            PropertyStatusAct.BackInStore => $"It goes back into store{Index.AtOffice(item.OfficeId, "at")}.",
            PropertyStatusAct.Dispose => "It stays on record with its history, and nobody can issue it again.",
            PropertyStatusAct.Found => "It goes back into store.",
            _ => item.Status == PropertyStatus.Issued
                ? $"{Index.HeldBy(item)} keeps it. The office it is issued at changes."
                : "It moves to another office’s store.",
        };

    /// <summary>
    /// These are sample reasons shown as textarea hints only. They never count as a reason for
    /// CanSave and are never sent.
    /// </summary>
    private string Placeholder =>
        Act switch
        {
            PropertyStatusAct.Repair => "Screen not responding",
            PropertyStatusAct.BackInStore => "Screen replaced",
            PropertyStatusAct.Dispose => "Battery swollen, sent to e-waste",
            PropertyStatusAct.Found => "Found in the Albany office drawer",
            _ => "Needed at Hamilton",
        };

    private string DoneLabel =>
        Act switch
        {
            PropertyStatusAct.Repair => "Send for repair",
            PropertyStatusAct.BackInStore => "Back in store",
            PropertyStatusAct.Dispose => "Dispose",
            PropertyStatusAct.Found => "Found",
            _ => "Move",
        };

    /// <summary>
    /// The reason must have text after trimming, so "   " fails. Move and Found also need an office
    /// above 0; the other acts save with no office.
    /// </summary>
    private bool CanSave =>
        _reason.Trim().Length > 0 && (Act is not (PropertyStatusAct.Move or PropertyStatusAct.Found) || _officeId > 0);

    private Task SaveAsync(PropertyItemRowDto item)
    {
        // The reason is sent trimmed, and zero ids become null. Date and cost go as they stand.
        var request = new PropertyStatusRequest
        {
            Act = Act,
            Date = _date,
            Reason = _reason.Trim(),
            OfficeId = _officeId > 0 ? _officeId : null,
            RepairerId = _repairerId > 0 ? _repairerId : null,
            Cost = _cost,
        };
        // The API call is wrapped in a lambda and passed to the base RunAsync rather than awaited
        // here.
        return RunAsync(() => Api.SetPropertyStatusAsync(item.Id, request));
    }

    /// <inheritdoc />
    protected override object Typing() => new { _date, _reason, _officeId, _repairerId, _cost };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        PropertyItemRowDto? item = Item;
        // With no item, nothing renders, not even the footer, so the card cannot be saved.
        if (item is null)
        {
            return;
        }

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-body");
        __builder.OpenComponent<PropSubject>(2);
        __builder.AddComponentParameter(3, nameof(PropSubject.Item), item);
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n        ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "pf-note");
        // A null value makes Blazor leave the attribute out, so only Dispose gets the warn tone.
        __builder.AddAttribute(7, "data-tone", Act == PropertyStatusAct.Dispose ? "warn" : null);
        __builder.AddContent(8, ResultLine(item));
        __builder.CloseElement();
        if (Act is PropertyStatusAct.Move or PropertyStatusAct.Found)
        {
            __builder.OpenElement(9, "label");
            __builder.AddAttribute(10, "class", "pf-fld");
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "pf-lbl");
            __builder.AddContent(13, Act == PropertyStatusAct.Move ? "To" : "Found at");
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n                ");
            __builder.OpenElement(15, "select");
            __builder.AddAttribute(16, "class", "pf-inp");
            // The select is bound both ways to _officeId. The option value is parsed back to an
            // int on change, and "0" maps to the placeholder option.
            __builder.AddAttribute(17, "value", BindConverter.FormatValue(_officeId));
            __builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, __value => _officeId = __value, _officeId));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(19, "option");
            __builder.AddAttribute(20, "value", "0");
            __builder.AddContent(21, "Pick an office");
            __builder.CloseElement();
            // For Move, the item's current office is left out, so it cannot be moved to where it
            // already is. For Found, every office is listed, including the preset one.
            foreach (PropertyOfficeDto o in Index.Offices.Where(o => Act != PropertyStatusAct.Move || o.Id != item.OfficeId))
            {
                __builder.OpenElement(22, "option");
                __builder.AddAttribute(23, "value", o.Id);
                __builder.AddContent(24, o.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Shown only for Repair, and only if active repairers loaded.
        if (Act == PropertyStatusAct.Repair && _repairers.Count > 0)
        {
            __builder.OpenElement(25, "label");
            __builder.AddAttribute(26, "class", "pf-fld");
            __builder.AddMarkupContent(27, "<span class=\"pf-lbl\">Repairer <i>optional</i></span>\r\n                ");
            __builder.OpenElement(28, "select");
            __builder.AddAttribute(29, "class", "pf-inp");
            __builder.AddAttribute(30, "value", BindConverter.FormatValue(_repairerId));
            __builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, __value => _repairerId = __value, _repairerId));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(32, "option");
            __builder.AddAttribute(33, "value", "0");
            __builder.AddContent(34, "None");
            __builder.CloseElement();
            foreach (PropertyRepairerDto r in _repairers)
            {
                __builder.OpenElement(35, "option");
                __builder.AddAttribute(36, "value", r.Id);
                __builder.AddContent(37, r.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(38, "div");
        __builder.AddAttribute(39, "class", "pf-g2");
        __builder.OpenElement(40, "label");
        __builder.AddAttribute(41, "class", "pf-fld");
        __builder.AddMarkupContent(42, "<span class=\"pf-lbl\">Date</span>\r\n                ");
        __builder.OpenComponent<DsDateField<string>>(43);
        __builder.AddComponentParameter(44, "Class", "pf-inp");
        // The date field works on strings. DateValue formats _date for it, and ParseDate gets the
        // current _date as its second argument when reading a change.
        __builder.AddComponentParameter(45, "Value", DateValue(_date));
        __builder.AddComponentParameter(46, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = ParseDate(e.Value, _date)));
        __builder.CloseComponent();
        __builder.CloseElement();
        // Cost is asked for only when the item comes back into store.
        if (Act == PropertyStatusAct.BackInStore)
        {
            __builder.OpenElement(47, "label");
            __builder.AddAttribute(48, "class", "pf-fld");
            __builder.AddMarkupContent(49, "<span class=\"pf-lbl\">Cost <i>optional</i></span>\r\n                    ");
            __builder.OpenElement(50, "input");
            __builder.AddAttribute(51, "class", "pf-inp");
            __builder.AddAttribute(52, "type", "number");
            __builder.AddAttribute(53, "min", "0");
            __builder.AddAttribute(54, "step", "0.01");
            __builder.AddAttribute(55, "inputmode", "decimal");
            __builder.AddAttribute(56, "placeholder", "$0.00");
            // Invariant culture keeps the decimal point as '.', which is the form an HTML number
            // input uses for its value.
            __builder.AddAttribute(57, "value", BindConverter.FormatValue(_cost, global::System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, __value => _cost = __value, _cost, global::System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(59, "\r\n        ");
        __builder.OpenElement(60, "label");
        __builder.AddAttribute(61, "class", "pf-fld");
        __builder.AddMarkupContent(62, "<span class=\"pf-lbl\">Reason</span>\r\n            ");
        __builder.OpenElement(63, "textarea");
        __builder.AddAttribute(64, "class", "pf-inp");
        __builder.AddAttribute(65, "rows", "3");
        __builder.AddAttribute(66, "placeholder", Placeholder);
        __builder.AddAttribute(67, "value", BindConverter.FormatValue(_reason));
        // oninput rather than onchange updates _reason on each keystroke, so CanSave and DsGrammar
        // below re-evaluate as the user types.
        __builder.AddAttribute(68, "oninput", EventCallback.Factory.CreateBinder(this, __value => _reason = __value, _reason));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(69, "\r\n        ");
        __builder.OpenComponent<DsGrammar>(70);
        __builder.AddComponentParameter(71, "Value", _reason);
        __builder.AddComponentParameter(72, "Label", "Reason");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(73, "\r\n    ");
        __builder.OpenComponent<PropFlowFoot>(74);
        __builder.AddComponentParameter(75, "Label", DoneLabel);
        // Danger is on only for Dispose, matching the warn tone on the outcome line.
        __builder.AddComponentParameter(76, "Danger", Act == PropertyStatusAct.Dispose);
        __builder.AddComponentParameter(77, "CanDone", CanSave);
        __builder.AddComponentParameter(78, "Busy", Busy);
        __builder.AddComponentParameter(79, "Problem", Problem);
        // The handler captures the item read at the top of this render.
        __builder.AddComponentParameter(80, "OnDone", EventCallback.Factory.Create(this, () => SaveAsync(item)));
        // Cancel calls Ctx.Cancel directly and sends nothing.
        __builder.AddComponentParameter(81, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        __builder.CloseComponent();
    }
}
