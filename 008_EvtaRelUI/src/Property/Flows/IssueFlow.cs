/*
 * Renders the form for handing one or more in-store items to a person, or to an office alone, and
 * sends the choice as one IssuePropertyRequest through RunAsync. Search text in _q and the ids in
 * _picked together decide which store items Listed shows. Each listed item is a toggle. Picking a
 * person may fetch that person's card to learn an office, which ProfileOffice then uses to preset
 * the office select, word the hint and set SaveOfficeToProfile. OnInitialized seeds the state from
 * Item and Frame.Holder. A fixed Item locks the item list, and a fixed holder locks the person and
 * hides the person/office switch.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Hands items out: one person, or an office alone.
/// </summary>
public partial class IssueFlow : PropFlowBase
{
    /// <summary>
    /// Ids of the chosen items, flipped by Toggle. Listed keeps every id here visible even when it
    /// no longer matches the search, and the count drives DoneLabel and CanIssue.
    /// </summary>
    private readonly HashSet<int> _picked = new();
    private string _q = "";
    /// <summary>
    /// The value strings "person" and "office" are the ones compared in the segment's ValueChanged
    /// callback and chosen in its Value parameter.
    /// </summary>
    private static readonly IReadOnlyList<EvtaRel.UI.Components.DsSegment.Option> IssueOptions =
        new[]
        {
            new EvtaRel.UI.Components.DsSegment.Option("person", "A person"),
            new EvtaRel.UI.Components.DsSegment.Option("office", "An office alone"),
        };
    /// <summary>
    /// When true, the person fields give way to a bare office select, and IssueAsync sends a null
    /// UserId with no profile save.
    /// </summary>
    private bool _officeOnly;
    private int? _personId;
    private string? _personName;
    /// <summary>
    /// Zero means no office is chosen yet. It shows the "Pick an office" option and keeps CanIssue
    /// false.
    /// </summary>
    private int _officeId;
    private DateTime _date;
    // The office read when asked, for a person off the loaded list.
    private int? _readOffice;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-body");

        // What is handed out.
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "pf-sec");
        builder.AddMarkupContent(4, "<span class=\"pf-sh\">What</span>");
        // The search field appears only when no item is fixed in advance.
        if (Item is null)
        {
            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "class", "pf-fld");
            builder.AddMarkupContent(7, "<span class=\"pf-lbl\">Find in store</span>\n");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "class", "pf-inp");
            builder.AddAttribute(10, "type", "search");
            builder.AddAttribute(11, "value", _q);
            // Updated on every keystroke, so the next render recomputes Listed from the new text.
            builder.AddAttribute(12, "oninput",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => _q = e.Value?.ToString() ?? string.Empty));
            builder.AddAttribute(13, "placeholder", "Number, card, IMEI or serial");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "pf-list");
        foreach (var item in Listed)
        {
            var on = _picked.Contains(item.Id);
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "pf-it");
            builder.AddAttribute(19, "data-on", on ? "1" : "0");
            builder.AddAttribute(20, "aria-pressed", on ? "true" : "false");
            // With a fixed Item the single button is disabled, so that item cannot be unpicked.
            builder.AddAttribute(21, "disabled", Item is not null);
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item.Id)));

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "pf-tick");
            builder.AddAttribute(25, "data-on", on ? "1" : "0");
            builder.AddAttribute(26, "aria-hidden", "true");
            builder.AddContent(27, on ? "✓" : "");
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");

            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "pf-it-t");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "pf-it-h");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "pf-k");
            builder.AddContent(35, Index.KindName(item));
            builder.CloseElement();
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "pf-v pf-mono");
            builder.AddContent(38, item.Ident);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "pf-k");
            builder.AddContent(42, (item.Model is { } model ? model + " · " : "") + "in store" + Index.AtOffice(item.OfficeId, "at"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        // Shown when there is search text but every listed item is already picked, so the query
        // matched nothing new. For example, "abc" with two picked items and no other match lists
        // only those two and shows this line.
        if (Item is null && _q.Trim().Length > 0 && !Listed.Any(i => !_picked.Contains(i.Id)))
        {
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "pf-k");
            builder.AddMarkupContent(45, "Nothing in store matches “");
            builder.AddContent(46, _q.Trim());
            builder.AddMarkupContent(47, "”.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n");

        // Who it goes to.
        builder.OpenElement(49, "section");
        builder.AddAttribute(50, "class", "pf-sec");
        builder.AddMarkupContent(51, "<span class=\"pf-sh\">To</span>");
        // With a fixed holder the switch is hidden and _officeOnly stays false, so the person path
        // is always used.
        if (Frame.Holder is null)
        {
            builder.OpenComponent<DsSegment>(52);
            builder.AddComponentParameter(53, "Options", IssueOptions);
            builder.AddComponentParameter(54, "Value", _officeOnly ? "office" : "person");
            builder.AddComponentParameter(55, "ValueChanged",
                EventCallback.Factory.Create<string>(this, v => _officeOnly = v == "office"));
            builder.AddComponentParameter(56, "Fill", true);
            builder.AddComponentParameter(57, "AriaLabel", "Issue to");
            builder.CloseComponent();
        }

        if (!_officeOnly)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "pf-g2");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "pf-fld");
            builder.AddMarkupContent(62, "<span class=\"pf-lbl\">Person</span>");
            // A fixed holder is shown as a name only, with no picker.
            if (Frame.Holder is not null)
            {
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "pf-v");
                builder.AddContent(65, _personName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<FormPersonPick>(66);
                builder.AddComponentParameter(67, "Id", _personId);
                builder.AddComponentParameter(68, "Name", _personName);
                builder.AddComponentParameter(69, "Label", "Person");
                builder.AddComponentParameter(70, "Picked",
                    EventCallback.Factory.Create<(int?, string)>(this, PickPerson));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n");

            builder.OpenElement(72, "label");
            builder.AddAttribute(73, "class", "pf-fld");
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "pf-lbl");
            builder.AddContent(76, "Office ");
            builder.OpenElement(77, "i");
            builder.AddContent(78, OfficeHint);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n");
            builder.OpenElement(80, "select");
            builder.AddAttribute(81, "class", "pf-inp");
            builder.AddAttribute(82, "value", BindConverter.FormatValue(_officeId, (CultureInfo?)null));
            // The binder turns the selected option's string into an int for _officeId.
            builder.AddAttribute(83, "onchange",
                EventCallback.Factory.CreateBinder(this, (int v) => _officeId = v, _officeId, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            // The zero option exists only until an office is chosen. After that the select cannot
            // go back to zero.
            if (_officeId == 0)
            {
                builder.OpenElement(84, "option");
                builder.AddAttribute(85, "value", "0");
                builder.AddContent(86, "Pick an office");
                builder.CloseElement();
            }
            foreach (var office in Index.Offices)
            {
                builder.OpenElement(87, "option");
                builder.AddAttribute(88, "value", office.Id);
                builder.AddContent(89, office.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The warning appears under the same condition that sets SaveOfficeToProfile for a
            // person: a person chosen and no office known for them.
            if (_personId is not null && ProfileOffice is null)
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "pf-note");
                builder.AddAttribute(92, "data-tone", "warn");
                builder.AddContent(93, "If ");
                builder.AddContent(94, _personName ?? "they");
                builder.AddContent(95, " ");
                // Keeps the grammar right: "If they have" with no name, "If Ana has" with one.
                builder.AddContent(96, _personName is null ? "have" : "has");
                builder.AddContent(97, " no office on their profile yet, the office you pick here is saved to it.");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(98, "label");
            builder.AddAttribute(99, "class", "pf-fld");
            builder.AddMarkupContent(100, "<span class=\"pf-lbl\">Office</span>\n");
            builder.OpenElement(101, "select");
            builder.AddAttribute(102, "class", "pf-inp");
            builder.AddAttribute(103, "value", BindConverter.FormatValue(_officeId, (CultureInfo?)null));
            builder.AddAttribute(104, "onchange",
                EventCallback.Factory.CreateBinder(this, (int v) => _officeId = v, _officeId, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            if (_officeId == 0)
            {
                builder.OpenElement(105, "option");
                builder.AddAttribute(106, "value", "0");
                builder.AddContent(107, "Pick an office");
                builder.CloseElement();
            }
            foreach (var office in Index.Offices)
            {
                builder.OpenElement(108, "option");
                builder.AddAttribute(109, "value", office.Id);
                builder.AddContent(110, office.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(111, "\n");
            // In the office-only case no person is attached to the request.
            builder.AddMarkupContent(112, "<span class=\"pf-k\">The office answers for it. Nobody signs for it.</span>");
        }

        builder.OpenElement(113, "label");
        builder.AddAttribute(114, "class", "pf-fld pf-date");
        builder.AddMarkupContent(115, "<span class=\"pf-lbl\">Date</span>\n");
        builder.OpenComponent<DsDateField<string>>(116);
        builder.AddComponentParameter(117, "class", "pf-inp");
        builder.AddComponentParameter(118, "value", PropFlowBase.DateValue(_date));
        // The current _date is passed to ParseDate along with the new value.
        builder.AddComponentParameter(119, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = PropFlowBase.ParseDate(e.Value, _date)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n");

        // The footer's button is labelled with DoneLabel and enabled by CanIssue, and it runs
        // IssueAsync.
        builder.OpenComponent<PropFlowFoot>(121);
        builder.AddComponentParameter(122, "Label", DoneLabel);
        builder.AddComponentParameter(123, "CanDone", CanIssue);
        builder.AddComponentParameter(124, "Busy", Busy);
        builder.AddComponentParameter(125, "Problem", Problem);
        builder.AddComponentParameter(126, "OnDone", EventCallback.Factory.Create(this, IssueAsync));
        builder.AddComponentParameter(127, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }

    /// <summary>
    /// The picked ids are sorted so that the same set gives the same list whatever order the items
    /// were toggled in.
    /// </summary>
    protected override object Typing() => new { Picked = _picked.Order().ToList(), _personId, _officeId, _date };

    protected override void OnInitialized()
    {
        // The holder's person id is set before the office line, so ProfileOffice can find that
        // person's office.
        _date = Ctx.Today;
        if (Item is { } start) _picked.Add(start.Id);
        if (Frame.Holder is { } h)
        {
            _personId = h;
            _personName = Index.PersonName(h);
        }
        // The office starts as the profile office when one is known, otherwise at zero, which
        // means none.
        _officeId = ProfileOffice ?? 0;
    }

    /// <summary>
    /// The loaded person's office comes first. When there is none, the value read by PickPerson is
    /// used.
    /// </summary>
    private int? ProfileOffice => Index.Person(_personId)?.OfficeId ?? _readOffice;

    /// <summary>
    /// Profile office 3 with 3 selected gives "from their profile". With 5 selected it gives "for
    /// this hand-out only". With no profile office the hint is empty.
    /// </summary>
    private string OfficeHint => ProfileOffice is null ? ""
        : _officeId == ProfileOffice ? "from their profile" : "for this hand-out only";

    private IEnumerable<PropertyItemRowDto> Store =>
        Index.Live.Where(i => i.Status == PropertyStatus.InStore);

    /// <summary>When picking an item, just it. Otherwise the store chosen by search.</summary>
    private IReadOnlyList<PropertyItemRowDto> Listed
    {
        get
        {
            // A fixed item is listed alone, whatever the search or its status.
            if (Item is { } fixed_) return new[] { fixed_ };
            var q = _q.Trim();
            var lens = new Raldalio.Client.Property.PropertyLens(null, q, null, false);
            // Picked items always stay in the list. Others appear only for a non-empty query that
            // the lens matches. Picked items sort first, then by Ident, and the list is capped at
            // 40, so an empty query lists only the picked items.
            return Store.Where(i => _picked.Contains(i.Id) || (q.Length > 0 && lens.MatchesBase(Index, i)))
                .OrderByDescending(i => _picked.Contains(i.Id)).ThenBy(i => i.Ident).Take(40).ToList();
        }
    }

    private void Toggle(int id)
    {
        // Remove returns false when the id is absent, and then the id is added, giving a toggle in
        // one step.
        if (!_picked.Remove(id)) _picked.Add(id);
    }

    private async Task PickPerson((int? Id, string Name) p)
    {
        _personId = p.Id;
        _personName = p.Name;
        // Cleared first so that the previous person's fetched office cannot carry over to the new
        // one.
        _readOffice = null;
        // The card is fetched only when the index has no office for the person, either because the
        // person is not loaded or because they have none there.
        if (p.Id is { } id && Index.Person(id)?.OfficeId is null)
            try
            {
                var card = await Api.GetPropertyPersonCardAsync(id);
                // If another person was picked while this call was awaiting, the answer is
                // dropped.
                if (_personId == id) _readOffice = card.OfficeId;
            }
            catch { /* simply no office to start from */ }
        // The select jumps to the person's office when one is known and otherwise keeps its
        // current value. With 5 selected, a person with office 2 gives 2, and a person with none
        // leaves 5.
        _officeId = ProfileOffice ?? _officeId;
    }

    /// <summary>
    /// For example, 0 items gives "Issue" and 3 gives "Issue 3 items".
    /// </summary>
    private string DoneLabel => _picked.Count switch { 0 => "Issue", 1 => "Issue 1 item", var n => $"Issue {n} items" };

    /// <summary>Something picked, an office, and a person unless it goes to the office alone.</summary>
    private bool CanIssue => _picked.Count > 0 && _officeId > 0 && (_officeOnly || _personId is not null);

    /// <summary>
    /// SaveOfficeToProfile is true only for a person with no known profile office, matching the
    /// warning shown in the form.
    /// </summary>
    private Task IssueAsync() => RunAsync(() => Api.IssuePropertyAsync(new IssuePropertyRequest
    {
        ItemIds = _picked.ToList(),
        UserId = _officeOnly ? null : _personId,
        OfficeOnly = _officeOnly,
        OfficeId = _officeId,
        SaveOfficeToProfile = !_officeOnly && ProfileOffice is null,
        Date = _date
    }));
}
