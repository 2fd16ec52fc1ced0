/*
 * Edits one property kind's name and its list of details, drawing its markup directly through a
 * RenderTreeBuilder. OnInitialized copies the kind found from the frame's kind id into local
 * state: the name, the ids of fixed details, and one editable row per detail in sort order.
 * Buttons in the render change those rows in place, and the chips component adds new ones. Nothing
 * is sent until SaveAsync passes the trimmed name and the whole row list to RunAsync, while Typing
 * hands the base class a snapshot of the same state.
 */
using Raldalio.Application.DTOs.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Edit kind's <b>action</b>, run inside the kind's frame: its name and the details every item
/// of the kind has. A detail can be <b>retired</b>, which keeps what was recorded on existing
/// items; a detail read as <see cref="PropertyDetailDto.IsFixed"/> cannot be retired. Reordering is
/// the arrows, because dragging inside a scrolling popup is its own small product.
/// </summary>
public class EditKindFlow : PropFlowBase
{
    private string _name = "";
    private List<EditPropertyKindDetail> _rows = new();
    /// <summary>
    /// Ids of the details that were fixed at load time, filled once in OnInitialized and not
    /// changed by anything the user does here.
    /// </summary>
    private HashSet<int> _fixed = new();

    /// <summary>
    /// Looked up again on every use, and null when the frame carries no kind id.
    /// </summary>
    private PropertyKindDto? Kind => Frame.KindId is int kindId ? Index.Kind(kindId) : null;

    /// <summary>
    /// Rows added in this session have no Id, so they never count as fixed and always get a Retire
    /// button.
    /// </summary>
    private bool Fixed(EditPropertyKindDetail row) => row.Id is int id && _fixed.Contains(id);

    protected override void OnInitialized()
    {
        var k = Kind;
        // With no kind the fields keep their empty defaults, and BuildRenderTree only shows the
        // prompt to pick one.
        if (k is null) return;
        _name = k.Name;
        _fixed = k.Details.Where(d => d.IsFixed).Select(d => d.Id).ToHashSet();
        // The rows carry no sort order of their own, so their position in _rows is the order that
        // Move changes and SaveAsync sends.
        _rows = k.Details.OrderBy(d => d.SortOrder).Select(d => new EditPropertyKindDetail
        {
            Id = d.Id,
            Name = d.Name,
            Type = d.Type,
            WarnDays = d.WarnDays,
            IsRetired = d.IsRetired,
        }).ToList();
    }

    /// <summary>What a detail row reads as: its type, and for a date whether it warns.</summary>
    private static string Meta(EditPropertyKindDetail d)
    {
        var what = d.Type switch
        {
            PropertyDetailType.Date => "A date",
            PropertyDetailType.Number => "A number",
            PropertyDetailType.Flag => "Yes or no",
            _ => "Words",
        };
        // The warning shows only for date rows, so a non-date row with WarnDays set reads as plain
        // type; a retired date with WarnDays 30 reads "A date · warns 30 days before · retired".
        if (d.WarnDays is { } warn && d.Type == PropertyDetailType.Date) what += $" · warns {warn} days before";
        if (d.IsRetired) what += " · retired";
        return what;
    }

    private string Meta(EditPropertyKindDetail d, bool fixedDetail)
    {
        var what = Meta(d);
        // Adds a suffix to fixed details, the ones that have no Retire button.
        return fixedDetail ? what + " · Needs attention and Cars read it" : what;
    }

    private void Move(int i, int by)
    {
        var to = i + by;
        // A move past either end does nothing, e.g. Move(0, -1) gives to = -1 and returns;
        // otherwise the row swaps places with its neighbour.
        if (to < 0 || to >= _rows.Count) return;
        (_rows[i], _rows[to]) = (_rows[to], _rows[i]);
    }

    /// <summary>
    /// A new row starts with no Id and not retired, and goes to the end of the list.
    /// </summary>
    private void Add(NewPropertyDetail d) =>
        _rows.Add(new EditPropertyKindDetail { Name = d.Name, Type = d.Type, WarnDays = d.WarnDays });

    /// <summary>
    /// Details is the _rows list itself, so retired rows and the current order go with the request.
    /// </summary>
    private Task SaveAsync(PropertyKindDto kind) => RunAsync(() => Api.EditPropertyKindAsync(kind.Id,
        new EditPropertyKindRequest { Name = _name.Trim(), Details = _rows }));

    /// <summary>
    /// A snapshot of everything the user can change: the name plus each row's id, name, type,
    /// warning and retired flag as tuples.
    /// </summary>
    protected override object Typing() =>
        (_name, _rows.Select(r => (r.Id, r.Name, r.Type, r.WarnDays, r.IsRetired)).ToList());

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var kind = Kind;
        // With no kind chosen there is nothing to edit, so only the prompt is drawn.
        if (kind is null)
        {
            builder.AddMarkupContent(84, "<div class=\"pf-body\"><span class=\"pf-k\">Pick a kind in the kind bar to edit it.</span></div>");
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-body");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "pf-fld");
        builder.AddMarkupContent(4, "<span class=\"pf-lbl\">Name</span>\r\n            ");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "class", "pf-inp");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_name));
        // The binder sets _name on every keystroke, so the heading and the Save button's enabled
        // state follow the text as it is typed.
        builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");

        builder.OpenElement(11, "section");
        builder.AddAttribute(12, "class", "pf-sec");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "pf-sh");
        builder.AddContent(15, "Details every ");
        // A blank or whitespace-only name falls back to the kind's saved name, so "  " shows
        // "Details every" followed by kind.Name.
        builder.AddContent(16, _name.Trim().Length > 0 ? _name.Trim() : kind.Name);
        builder.AddContent(17, " has");
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n            ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "pf-list");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "pf-it");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "pf-it-t pf-grow");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "pf-v");
        // The identifying label is drawn as a fixed first entry; it is not in _rows, so it cannot
        // be moved, retired or saved here.
        builder.AddContent(27, kind.IdentLabel);
        builder.CloseElement();
        builder.AddMarkupContent(28, "<span class=\"pf-k\">How each one is told apart · always asked</span>");
        builder.CloseElement();
        builder.CloseElement();

        for (var i = 0; i < _rows.Count; i++)
        {
            // at is a per-iteration copy, because the lambdas below would otherwise capture the
            // single loop variable i and all see its final value, _rows.Count.
            var row = _rows[i]; var at = i;
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "pf-it");
            // A null value leaves the data-retired attribute off, so only retired rows carry it.
            builder.AddAttribute(31, "data-retired", row.IsRetired ? "1" : null);
            builder.AddMarkupContent(32, "<span class=\"pf-drag\" aria-hidden=\"true\">⋮⋮</span>\r\n                        ");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "pf-it-t pf-grow");
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "pf-v");
            builder.AddContent(37, row.Name);
            builder.CloseElement();
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "pf-k");
            builder.AddContent(40, Meta(row, Fixed(row)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n                        ");

            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "pf-mini");
            builder.AddAttribute(45, "aria-label", "Move " + row.Name + " up");
            // The arrows are disabled at the ends, matching the range check in Move.
            builder.AddAttribute(46, "disabled", at == 0);
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(at, -1)));
            builder.AddMarkupContent(48, "↑");
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n                        ");

            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "pf-mini");
            builder.AddAttribute(53, "aria-label", "Move " + row.Name + " down");
            builder.AddAttribute(54, "disabled", at == _rows.Count - 1);
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(at, 1)));
            builder.AddMarkupContent(56, "↓");
            builder.CloseElement();

            // The warning toggle appears only on date rows that are not retired, and it switches
            // WarnDays between null and a default of 30 days.
            if (row.Type == PropertyDetailType.Date && !row.IsRetired)
            {
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "pf-slink");
                builder.AddAttribute(60, "aria-pressed", row.WarnDays is null ? "false" : "true");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => row.WarnDays = row.WarnDays is null ? 30 : null));
                builder.AddContent(62, row.WarnDays is null ? "Warn before" : "No warning");
                builder.CloseElement();
            }
            // Fixed details get no retire control, which is what keeps them from being retired in
            // this flow.
            if (!Fixed(row))
            {
                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "type", "button");
                builder.AddAttribute(65, "class", "pf-slink");
                builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => row.IsRetired = !row.IsRetired));
                builder.AddContent(67, row.IsRetired ? "Bring back" : "Retire");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Vehicle kinds show two more entries as static markup only; they are not rows and are not
        // sent on save.
        if (kind.IsVehicle)
        {
            builder.AddMarkupContent(68, "<div class=\"pf-it\"><span class=\"pf-it-t pf-grow\"><span class=\"pf-v\">Service every</span><span class=\"pf-k\">Distance, time, or whichever comes first · set on Record a service</span></span></div>\r\n                    ");
            builder.AddMarkupContent(69, "<div class=\"pf-it\"><span class=\"pf-it-t pf-grow\"><span class=\"pf-v\">Pool or assigned</span><span class=\"pf-k\">A choice</span></span></div>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n            ");

        builder.OpenComponent<PropDetailChips>(71);
        // The taken names come from all rows, including retired ones.
        builder.AddComponentParameter(72, "Taken", (IReadOnlyList<string>)_rows.Select(r => r.Name).ToList());
        builder.AddComponentParameter(73, "OnAdd", EventCallback.Factory.Create<NewPropertyDetail>(this, Add));
        builder.CloseComponent();
        builder.AddMarkupContent(74, "\r\n            ");
        builder.AddMarkupContent(75, "<span class=\"pf-k\">A retired detail keeps what was recorded on existing items and stops being asked for.</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n    ");

        builder.OpenComponent<PropFlowFoot>(77);
        builder.AddComponentParameter(78, "Label", "Save");
        // Save is offered only while the trimmed name is not empty.
        builder.AddComponentParameter(79, "CanDone", _name.Trim().Length > 0);
        builder.AddComponentParameter(80, "Busy", Busy);
        builder.AddComponentParameter(81, "Problem", Problem);
        // The kind from this render is captured, so the save uses its Id.
        builder.AddComponentParameter(82, "OnDone", EventCallback.Factory.Create(this, new Func<Task>(() => SaveAsync(kind))));
        builder.AddComponentParameter(83, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }
}
