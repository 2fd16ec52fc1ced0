/*
 * Renders a hand-built Blazor form that adds one property item, either of an existing kind picked
 * from a search box or of a new kind created from the typed text. The query, the picked kind and
 * the creating flag decide what is shown. SetQuery, PickKind and Create each reset the other two,
 * so a picked kind and a new kind are never active together. Detail values, the office, the pool
 * choice and any new-kind details gather in fields while the user types. AddAsync turns them into
 * one AddPropertyItemRequest, and Typing returns the same state as an ordered snapshot.
 */
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// A page, one kind from search to add. Numbered bodies are excluded: those
/// are made through the mop-up so the next number follows on.
/// </summary>
public class AddItemFlow : PropFlowBase
{
    /// <summary>
    /// The keys "pool" and "assigned" are the strings that the segment's Value and ValueChanged
    /// mappings compare against, so renaming one here breaks the link to _pool.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> PoolOptions =
    [
        new("pool", "Pool, booked by the hour"),
        new("assigned", "Assigned to one person"),
    ];

    /// <summary>
    /// Holds the search text, and after PickKind the picked kind's name; when creating, its trimmed
    /// form becomes the new kind's name.
    /// </summary>
    private string _q = "";
    /// <summary>
    /// Null while searching or creating; the methods below never set it while _creating is true.
    /// </summary>
    private PropertyKindDto? _kind;
    private bool _creating;
    private string _ident = "";
    /// <summary>
    /// Bound on change, not on each keystroke; a blank or whitespace model is sent as null.
    /// </summary>
    private string? _model;
    /// <summary>
    /// Detail values keyed by detail name; they are not cleared when the kind changes, so AddAsync
    /// keeps only keys found among the current Details.
    /// </summary>
    private readonly Dictionary<string, string> _values = new();
    /// <summary>
    /// Details of a kind being created; read only while _creating is true.
    /// </summary>
    private readonly List<NewPropertyDetail> _newDetails = [];
    /// <summary>
    /// Names of date details whose warn box is ticked; each becomes WarnDays 30 in the request.
    /// </summary>
    private readonly HashSet<string> _warn = new();
    /// <summary>
    /// 0 means no office and keeps CanAdd false; the select's placeholder option also uses value 0.
    /// </summary>
    private int _officeId;
    /// <summary>
    /// Null until a vehicle kind is picked; the request carries it only for vehicle kinds.
    /// </summary>
    private bool? _pool;

    /// <summary>
    /// Sequence numbers passed to the builder are fixed per source position, as Blazor's diffing
    /// expects, so loop iterations reuse the same numbers and any new call needs its own constant
    /// number, never a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-body");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "pf-sec");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "pf-fld");
        builder.AddMarkupContent(6, "<span class=\"pf-lbl\">What is it?</span>\r\n            ");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "class", "pf-inp");
        builder.AddAttribute(9, "type", "text");
        builder.AddAttribute(10, "value", _q);
        // Every keystroke replaces the query and drops any picked or new kind, so editing the text
        // after a pick returns to the suggestion list.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetQuery));
        builder.AddAttribute(12, "placeholder", "Mobile phone, HOP card, office chair…");
        builder.CloseElement();
        builder.CloseElement();

        // Suggestions appear only while nothing is picked and the trimmed query is non-empty; a
        // query of "  " shows nothing.
        if (!HasKind && _q.Trim().Length > 0)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pf-sug");
            builder.AddAttribute(15, "role", "listbox");
            builder.AddAttribute(16, "aria-label", "Kinds");
            foreach (var kind in Suggestions)
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "role", "option");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickKind(kind)));
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "pf-grow");
                builder.AddContent(23, kind.Name);
                builder.CloseElement();
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "pf-k");
                builder.AddContent(26, kind.IsReadyMade ? "Ready-made" : "Your kind");
                builder.CloseElement();
                builder.CloseElement();
            }
            // For example, typing "laptop" when a kind named "Laptop" is offered hides the Create
            // button.
            if (!ExactMatch)
            {
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "type", "button");
                builder.AddAttribute(29, "class", "pf-sug-new");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
                builder.AddMarkupContent(31, "Create “");
                builder.AddContent(32, _q.Trim());
                builder.AddMarkupContent(33, "”");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        if (HasKind)
        {
            if (_creating)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "pf-note");
                builder.AddContent(36, "A new kind, ");
                builder.AddContent(37, _q.Trim());
                builder.AddContent(38, ". The next ");
                // For a new kind "HOP card" the note reads "The next hop card you add asks for the
                // same details."
                builder.AddContent(39, _q.Trim().ToLowerInvariant());
                builder.AddContent(40, " you add asks for the same details.");
                builder.CloseElement();
            }

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "pf-g2");

            builder.OpenElement(43, "label");
            builder.AddAttribute(44, "class", "pf-fld");
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "pf-lbl");
            builder.AddContent(47, _kind?.IdentLabel ?? "Tag, serial or name");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                ");
            builder.OpenElement(49, "input");
            builder.AddAttribute(50, "class", "pf-inp");
            builder.AddAttribute(51, "type", "text");
            builder.AddAttribute(52, "value", BindConverter.FormatValue(_ident));
            // The ident binds on input, so CanAdd, and with it the footer's enabled state, follows
            // each keystroke.
            builder.AddAttribute(53, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _ident = value, _ident));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            if (HasModel)
            {
                builder.OpenElement(54, "label");
                builder.AddAttribute(55, "class", "pf-fld");
                builder.AddMarkupContent(56, "<span class=\"pf-lbl\">Make or model <i>optional</i></span>\r\n                    ");
                builder.OpenElement(57, "input");
                builder.AddAttribute(58, "class", "pf-inp");
                builder.AddAttribute(59, "type", "text");
                builder.AddAttribute(60, "value", BindConverter.FormatValue(_model));
                builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _model = value, _model));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var detail in Details)
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "pf-fld");
                builder.OpenComponent<PropDetailInput>(64);
                builder.AddComponentParameter(65, "Name", detail.Name);
                builder.AddComponentParameter(66, "Type", detail.Type);
                builder.AddComponentParameter(67, "Hint", TypeHint(detail.Type));
                builder.AddComponentParameter(68, "Value", _values.GetValueOrDefault(detail.Name));
                // The value is stored under the detail's name, so switching to another kind that
                // has a detail of the same name carries the entry over.
                builder.AddComponentParameter(69, "Changed", EventCallback.Factory.Create<string>(this, v => _values[detail.Name] = v));
                builder.CloseComponent();
                // The warn box shows only for date details of a new kind; details of existing
                // kinds keep their own WarnDays.
                if (_creating && detail.Type == PropertyDetailType.Date)
                {
                    var warned = _warn.Contains(detail.Name);
                    builder.OpenElement(70, "label");
                    builder.AddAttribute(71, "class", "pf-check");
                    builder.OpenElement(72, "input");
                    builder.AddAttribute(73, "type", "checkbox");
                    builder.AddAttribute(74, "checked", warned);
                    builder.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleWarn(detail.Name)));
                    builder.CloseElement();
                    builder.AddMarkupContent(76, "\r\n                            ");
                    builder.AddMarkupContent(77, "<span>Warn me before this date</span>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(78, "label");
            builder.AddAttribute(79, "class", "pf-fld");
            builder.AddMarkupContent(80, "<span class=\"pf-lbl\">Office</span>\r\n                ");
            builder.OpenElement(81, "select");
            builder.AddAttribute(82, "class", "pf-inp");
            builder.AddAttribute(83, "value", BindConverter.FormatValue(_officeId));
            // The select binds to an int, so the placeholder's "0" maps back to no office.
            builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _officeId = value, _officeId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(85, "option");
            builder.AddAttribute(86, "value", "0");
            builder.AddContent(87, "Pick an office");
            builder.CloseElement();
            foreach (var office in Index.Offices)
            {
                builder.OpenElement(88, "option");
                builder.AddAttribute(89, "value", office.Id);
                builder.AddContent(90, office.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            if (_kind?.IsVehicle ?? false)
            {
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "pf-fld");
                builder.AddMarkupContent(93, "<span class=\"pf-lbl\">Pool or assigned</span>\r\n                ");
                builder.OpenComponent<DsSegment>(94);
                builder.AddComponentParameter(95, "Options", PoolOptions);
                // Null leaves the segment with no option selected.
                builder.AddComponentParameter(96, "Value", _pool switch { true => "pool", false => "assigned", null => null });
                // Any value other than "pool" counts as assigned.
                builder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _pool = v == "pool"));
                builder.AddComponentParameter(98, "Fill", true);
                builder.AddComponentParameter(99, "AriaLabel", "Pool or assigned");
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_creating)
            {
                builder.OpenComponent<PropDetailChips>(100);
                // Passes the names already added; AddDetail also rejects duplicates by itself.
                builder.AddComponentParameter(101, "Taken", _newDetails.Select(d => d.Name).ToList());
                builder.AddComponentParameter(102, "OnAdd", EventCallback.Factory.Create<NewPropertyDetail>(this, AddDetail));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        builder.AddMarkupContent(103, "\r\n");
        builder.OpenComponent<PropFlowFoot>(104);
        builder.AddComponentParameter(105, "Label", _creating ? "Create kind and add" : "Add item");
        builder.AddComponentParameter(106, "CanDone", CanAdd);
        builder.AddComponentParameter(107, "Busy", Busy);
        builder.AddComponentParameter(108, "Problem", Problem);
        builder.AddComponentParameter(109, "OnDone", EventCallback.Factory.Create(this, AddAsync));
        builder.AddComponentParameter(110, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }

    /// <summary>
    /// Values are filtered to non-empty entries and sorted by key in ordinal order, and the warn
    /// names are sorted the same way, so equal input gives the same sequence whatever the
    /// dictionary or set order; a null model appears as "".
    /// </summary>
    protected override object Typing() => new
    {
        KindId = _kind?.Id,
        Creating = _creating,
        Ident = _ident,
        Model = _model ?? "",
        OfficeId = _officeId,
        Pool = _pool,
        Values = _values
            .Where(v => v.Value.Length > 0)
            .OrderBy(v => v.Key, StringComparer.Ordinal)
            .Select(v => v.Key + "=" + v.Value)
            .ToList(),
        NewDetails = _newDetails.Select(d => new { d.Name, d.Type, d.WarnDays }).ToList(),
        Warn = _warn.Order(StringComparer.Ordinal).ToList(),
    };

    protected override void OnInitialized()
    {
        // A fresh page starts on the viewer's office. A resumed one (a kind created just
        // before) also starts on that kind.
        _officeId = Index.Viewer.OfficeId ?? 0;
        // The pattern unwraps the nullable id; an id that Index.Kind no longer finds leaves the
        // page on the empty search.
        if (!Frame.Fresh && Frame.KindId is { } kindId)
        {
            var kind = Index.Kind(kindId);
            if (kind is not null) PickKind(kind);
        }
    }

    /// <summary>
    /// True when a kind is picked or a new one is being created; it gates the detail form and
    /// CanAdd.
    /// </summary>
    private bool HasKind => _kind is not null || _creating;

    // Suggestions draw on the ready-made kinds and kinds someone else has already added;
    // a numbered body is made through the mop-up, so the next number follows on.
    private IEnumerable<PropertyKindDto> Offered => Index.Kinds
        .Where(k => k.IsActive && !k.IsNumber);

    /// <summary>
    /// Matches the trimmed query as a case-insensitive substring, orders by name and keeps eight;
    /// "card" matches both "HOP card" and "Card reader".
    /// </summary>
    private IEnumerable<PropertyKindDto> Suggestions => Offered
        .Where(k => k.Name.Contains(_q.Trim(), StringComparison.OrdinalIgnoreCase))
        .OrderBy(k => k.Name).Take(8);

    // Creating a kind is offered only when no offered kind has exactly the typed name.
    private bool ExactMatch => Offered.Any(k => string.Equals(k.Name, _q.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A new kind always offers the model field; an existing kind offers it only when it has a
    /// non-retired model detail.
    /// </summary>
    private bool HasModel => _creating
        || (_kind?.Details.Any(d => d.IsModel && !d.IsRetired) == true);

    /// <summary>
    /// For an existing kind, retired and model details are skipped, because the model has its own
    /// field. The rest are ordered by SortOrder and copied into NewPropertyDetail, so both cases
    /// render and filter values alike.
    /// </summary>
    private IEnumerable<NewPropertyDetail> Details => _creating
        ? _newDetails
        : (_kind?.Details ?? [])
            .Where(d => !d.IsRetired && !d.IsModel)
            .OrderBy(d => d.SortOrder)
            .Select(d => new NewPropertyDetail { Name = d.Name, Type = d.Type, WarnDays = d.WarnDays });

    // What a value is: a date, a number, yes or no, or free words.
    private static string TypeHint(PropertyDetailType t) => t switch
    {
        PropertyDetailType.Date => "a date",
        PropertyDetailType.Number => "a number",
        PropertyDetailType.Flag => "yes or no",
        _ => "",
    };

    private void SetQuery(ChangeEventArgs e)
    {
        // A null event value becomes "".
        _q = e.Value?.ToString() ?? "";
        _kind = null;
        _creating = false;
    }

    private void PickKind(PropertyKindDto kind)
    {
        _kind = kind;
        _q = kind.Name;
        _creating = false;
        // ??= defaults a vehicle to pool but keeps a choice already made, for example after
        // switching from one vehicle kind to another.
        if (kind.IsVehicle) _pool ??= true;
    }

    private void Create()
    {
        _creating = true;
        _kind = null;
        // The new kind starts with no details, while _values and _warn entries stay in place.
        _newDetails.Clear();
    }

    private void AddDetail(NewPropertyDetail detail)
    {
        // Names compare case-insensitively, so adding "Expiry" after "expiry" is ignored.
        if (_newDetails.Any(d => string.Equals(d.Name, detail.Name, StringComparison.OrdinalIgnoreCase))) return;
        _newDetails.Add(detail);
    }

    private void ToggleWarn(string name)
    {
        // Remove returns false when the name was absent, and the name is then added, so each call
        // flips its state.
        if (!_warn.Remove(name)) _warn.Add(name);
    }

    /// <summary>
    /// Needs a picked or new kind, a non-blank ident and an office, and a new kind also needs a
    /// non-blank name; an ident of "  " fails because it trims to length 0.
    /// </summary>
    private bool CanAdd => HasKind && _ident.Trim().Length > 0 && _officeId > 0
        && (!_creating || _q.Trim().Length > 0);

    /// <summary>
    /// Exactly one of KindId and NewKindName is set, chosen by _creating. Values keep only
    /// non-blank entries whose key equals a current detail name exactly, using ordinal,
    /// case-sensitive comparison, and trim them. IsPool is null unless the picked kind is a
    /// vehicle, so a new kind never sends it.
    /// </summary>
    private Task AddAsync() => RunAsync(() => Api.AddPropertyItemAsync(new AddPropertyItemRequest
    {
        KindId = _creating ? null : _kind?.Id,
        NewKindName = _creating ? _q.Trim() : null,
        NewKindDetails = _creating
            ? _newDetails.Select(d => new NewPropertyDetail
            {
                Name = d.Name, Type = d.Type,
                WarnDays = d.Type == PropertyDetailType.Date && _warn.Contains(d.Name) ? 30 : null,
            }).ToList()
            : [],
        Ident = _ident.Trim(),
        Model = string.IsNullOrWhiteSpace(_model) ? null : _model.Trim(),
        OfficeId = _officeId,
        Values = _values
            .Where(v => !string.IsNullOrWhiteSpace(v.Value))
            .Where(v => Details.Any(d => d.Name == v.Key))
            .ToDictionary(v => v.Key, v => v.Value.Trim()),
        IsPool = _kind?.IsVehicle == true ? _pool : null,
    }));
}
