/*
 * Shows form type designs as cards, filtered by a search term and ordered by a chosen sort, with
 * toolbar buttons that open drawers for a new survey or a new form type. The search and sort live
 * in the parent-owned Reading parameter. Edits are sent up through ReadingChanged, and only when
 * the parent passes a new Reading back does OnParametersSet rebuild the card list. Card actions
 * pass the type's key to OnOpen or OnPreview, while copying opens the new-type drawer preset with
 * that key. Both drawers report through Created, which closes them and hands the new key to
 * OnCreated.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Drawers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs;

public class FormDesignList : ComponentBase
{
    [Parameter, EditorRequired]
    public IReadOnlyList<FormTypeSummaryDto> Types { get; set; } = [];

    /// <summary>
    /// Defaults to no search and the enum's default sort. The component never assigns it itself, so
    /// typing or sorting has no effect unless the parent binds it and passes the new value back.
    /// </summary>
    [Parameter, EditorRequired] public ListReading Reading { get; set; } = new(null, default);

    [Parameter]
    public EventCallback<ListReading> ReadingChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnOpen { get; set; }
    [Parameter]
    public EventCallback<string> OnPreview { get; set; }
    [Parameter]
    public EventCallback<string> OnCreated { get; set; }

    /// <summary>
    /// Renders the new-type drawer while true.
    /// </summary>
    private bool _creating;
    /// <summary>
    /// Key of the type to copy into the new-type drawer, or null for a blank one.
    /// </summary>
    private string? _copyOf;

    // Top-level "New survey" opens the survey drawer.
    private bool _creatingSurvey;

    // The list's reading: the search term and the sort.
    public sealed record ListReading(string? Search, FormDesignSort Sort);

    /// <summary>
    /// Sets both fields together so each opening of the drawer carries its own copy source. The
    /// blank "New form type" button passes null, which clears any key left over from an earlier
    /// copy.
    /// </summary>
    private void New(string? copyOf) { _creating = true; _copyOf = copyOf; }

    // A shown record, with the line of it the search hit.
    private sealed record Hit(FormTypeSummaryDto Type, string? Asks);

    /// <summary>
    /// Only the types that matched the search, in sort order. It is rebuilt when parameters arrive,
    /// not on each render.
    /// </summary>
    private List<Hit> _shown = [];

    /// <summary>
    /// Sorts all Types first and then asks Match about each one. A null match drops the type, and a
    /// hit keeps the match's AsksLine for its card. Sorting before grouping keeps each group in
    /// sort order, because GroupBy preserves the order in which items were first seen.
    /// </summary>
    protected override void OnParametersSet() =>
        _shown = FormDesignCards.Sorted(Types, Reading.Sort)
            .Select(t => (Type: t, Match: FormDesignCards.Match(t, Reading.Search)))
            .Where(x => x.Match is not null)
            .Select(x => new Hit(x.Type, x.Match!.AsksLine)).ToList();

    /// <summary>
    /// Only raises the event and leaves the local Reading unchanged, so the input and the list
    /// follow whatever the parent sends back.
    /// </summary>
    private Task SetReading(ListReading r) => ReadingChanged.InvokeAsync(r);

    /// <summary>
    /// Clears both drawer flags whichever drawer created the form, then awaits the parent.
    /// </summary>
    private async Task Created(string key) { _creating = false; _creatingSurvey = false; await OnCreated.InvokeAsync(key); }

    /// <summary>
    /// Upper-cases only the first character, so "name" becomes "Name". The length check returns an
    /// empty string unchanged instead of indexing s[0].
    /// </summary>
    private static string Capital(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-list");

        // Tool bar: search, sort and the two "new" buttons.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fd-tools");

        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "fd-search");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "fd-search-glyph");
        builder.AddAttribute(8, "aria-hidden", "true");
        builder.OpenComponent<DsStrokeIcon>(9);
        builder.AddComponentParameter(10, "Kind", "search");
        builder.AddComponentParameter(11, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n            ");
        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "search");
        builder.AddAttribute(15, "placeholder", "Search forms, steps and questions");
        builder.AddAttribute(16, "aria-label", "Search form designs");
        builder.AddAttribute(17, "value", Reading.Search);
        // Fires on each keystroke. A null input value becomes a null search.
        builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetReading(Reading with { Search = e.Value?.ToString() })));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "label");
        builder.AddAttribute(21, "class", "fd-sort");
        builder.AddMarkupContent(22, "<span class=\"fd-k\">Sort</span>\r\n            ");
        builder.OpenElement(23, "select");
        builder.AddAttribute(24, "class", "fd-in");
        builder.AddAttribute(25, "aria-label", "Sort form designs");
        builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetReading(Reading with { Sort = Enum.Parse<FormDesignSort>(e.Value!.ToString()!) })));
        foreach (var c in Enum.GetValues<FormDesignSort>())
        {
            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "value", c.ToString());
            // A null value leaves the attribute out, so only the option for the current sort is
            // marked selected.
            builder.AddAttribute(29, "selected", c == Reading.Sort ? "selected" : null);
            builder.AddContent(30, Capital(FormDesignCards.SortWord(c)));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n        <span class=\"fd-gap\"></span>\r\n        ");

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "fd-btn");
        // Opens the survey drawer by setting its own flag. It leaves the new-type drawer's flag as
        // it is.
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _creatingSurvey = true; }));
        builder.OpenComponent<DsStrokeIcon>(36);
        builder.AddComponentParameter(37, "Kind", "plus");
        builder.AddComponentParameter(38, "Size", "14px");
        builder.CloseComponent();
        builder.AddMarkupContent(39, " New survey\r\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n        ");

        builder.OpenElement(41, "button");
        builder.AddAttribute(42, "type", "button");
        builder.AddAttribute(43, "class", "fd-btn");
        builder.AddAttribute(44, "data-tour", "forms-new");
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => New(null)));
        builder.OpenComponent<DsStrokeIcon>(46);
        builder.AddComponentParameter(47, "Kind", "plus");
        builder.AddComponentParameter(48, "Size", "14px");
        builder.CloseComponent();
        builder.AddMarkupContent(49, " New form type\r\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n\r\n    ");

        // Cards, system forms first, then the user's own.
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "fd-cards");
        builder.AddAttribute(53, "data-tour", "forms-cards");
        // Shown whenever nothing passed the filter, quoting the current search term.
        if (_shown.Count == 0)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "fd-empty");
            builder.AddMarkupContent(56, "No form matches “");
            builder.AddContent(57, Reading.Search);
            builder.AddMarkupContent(58, "”. Search reads form names, step names and questions.");
            builder.CloseElement();
        }
        // Groups hits by IsSystem. Ordering the bool keys descending puts true, the system forms,
        // first. A group with no hits is not rendered at all.
        foreach (var f in _shown.GroupBy(h => h.Type.IsSystem).OrderByDescending(g => g.Key))
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "fd-group");
            builder.AddAttribute(61, "role", "group");
            builder.AddAttribute(62, "aria-label", f.Key ? "System forms" : "Your own forms");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "fd-group-h");
            builder.AddContent(65, f.Key ? "System" : "Your own");
            builder.AddContent(66, " ");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "fd-k");
            // Counts the hits in this group after filtering, not all types of that kind.
            builder.AddContent(69, f.Count());
            builder.CloseElement();
            builder.CloseElement();
            foreach (var hit in f)
            {
                builder.OpenComponent<FormDesignCard>(70);
                builder.AddComponentParameter(71, "Type", hit.Type);
                builder.AddComponentParameter(72, "Types", Types);
                builder.AddComponentParameter(73, "AsksLine", hit.Asks);
                // The foreach variable is fresh on each pass, so each card's callbacks capture and
                // report that card's own key.
                builder.AddComponentParameter(74, "OnOpen", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(hit.Type.Key)));
                builder.AddComponentParameter(75, "OnPreview", EventCallback.Factory.Create(this, () => OnPreview.InvokeAsync(hit.Type.Key)));
                // Copy opens the new-type drawer with this card's key as CopyOf.
                builder.AddComponentParameter(76, "OnCopy", EventCallback.Factory.Create(this, () => New(hit.Type.Key)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(77, "\r\n\r\n    ");

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "fd-foot");
        builder.AddAttribute(80, "role", "status");
        // Footer text is built from the shown count, the total count, and the current search and
        // sort, for example 3 shown out of 10 types.
        builder.AddContent(81, FormDesignCards.Footer(_shown.Count, Types.Count, Reading.Search, Reading.Sort));
        builder.CloseElement();
        builder.CloseElement();

        // The drawers render after the list's outer div has closed, as its siblings. Closing one
        // only clears its flag and does not notify the parent.
        if (_creating)
        {
            builder.OpenComponent<FdNewTypeDrawer>(82);
            builder.AddComponentParameter(83, "Types", Types);
            builder.AddComponentParameter(84, "CopyOf", _copyOf);
            builder.AddComponentParameter(85, "OnClose", EventCallback.Factory.Create(this, () => { _creating = false; }));
            // Both drawers share Created, so finishing either one closes both and forwards the
            // key.
            builder.AddComponentParameter(86, "OnCreated", EventCallback.Factory.Create<string>(this, Created));
            builder.CloseComponent();
        }
        if (_creatingSurvey)
        {
            builder.OpenComponent<FdNewSurveyDrawer>(87);
            builder.AddComponentParameter(88, "Types", Types);
            builder.AddComponentParameter(89, "OnClose", EventCallback.Factory.Create(this, () => { _creatingSurvey = false; }));
            builder.AddComponentParameter(90, "OnCreated", EventCallback.Factory.Create<string>(this, Created));
            builder.CloseComponent();
        }
    }
}
