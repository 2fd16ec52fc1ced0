/*
 * Renders the body of one property item's drawer as a card in Blazor, with the render tree built
 * by hand: the holding line, details, service facts, action buttons, past holders and history. The
 * row comes from the shared Index, and the detail is fetched from the API for each (ItemId,
 * Version) pair. Buttons do not run flows themselves; they raise OnPush with a PropFrame naming
 * the flow and the item, and the parent acts on it. Only the holder profile links navigate
 * directly. A FreshnessTracker registration lets the top banner's pill force a reload.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Client.Property;
using Raldalio.Core.Property;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// The "an item" drawer, read as a card: the line that says who holds it, the facts under it,
/// the service part, who has held it, then the history. The row comes from the index; the
/// detail (history and holders) loads for the item on its own.
/// </summary>
public class PropItemView : ComponentBase, IDisposable
{
    /// <summary>Holders shown until "show all" — the cap the drawer renders.</summary>
    const int HoldersShown = 5;

    /// <summary>
    /// Source of the row, the viewer's rights, people's names and Today for every section; it is
    /// read on each render, so a newer Index shows at once without a detail reload.
    /// </summary>
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = null!;
    [Parameter, EditorRequired] public int ItemId { get; set; }
    /// <summary>A change of version reloads the detail of the same item.</summary>
    [Parameter] public int Version { get; set; }
    /// <summary>Opens the note composer when the item is first shown.</summary>
    [Parameter] public bool StartWithNote { get; set; }
    /// <summary>
    /// Receives every flow the drawer asks for, such as editItem, odometer, service, a holder view
    /// or an act's own flow; this component never carries them out itself.
    /// </summary>
    [Parameter] public EventCallback<PropFrame> OnPush { get; set; }

    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Optional cascaded tracker; _freshnessSource is this component's registration with it and is
    /// released in Dispose.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until the first successful load for the current item, and cleared again when the item
    /// changes; a failed load leaves the previous value in place.
    /// </summary>
    PropertyItemDetailDto? _detail;
    string? _failure;
    /// <summary>
    /// Only whether this is null is read here: null means the note composer is closed, and any
    /// string (set to "") means it is open.
    /// </summary>
    string? _note;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>Reload when the top banner's pill asks, so a blocked view self-heals.</summary>
    async Task RefreshForPillAsync()
    {
        // A call from the tracker is not a UI event on this component, so Blazor does not
        // re-render by itself; InvokeAsync runs StateHasChanged on the renderer's dispatcher once
        // the load has finished.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The row from the index, falling back to the one the detail carried.</summary>
    PropertyItemRowDto? Item => Index.Item(ItemId) ?? _detail?.Item;

    /// <summary>
    /// Reload when the item or its version changes. A different item also folds the holder
    /// list back to its cap.
    /// </summary>
    bool _allHolders;
    (int Item, int Version) _loaded = (-1, -1);

    /// <summary>
    /// Runs on every parameter set from the parent, but only loads when the (ItemId, Version) pair
    /// differs from the last one loaded; _loaded starts at (-1, -1), so the first call loads.
    /// Example: item 7 v0 loads; item 7 v0 again returns at once; item 7 v1 reloads with "show all"
    /// kept; item 9 v1 folds the list, clears the detail so history shows its loading state, and
    /// loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // ??= registers once per instance; if no tracker cascades on the first call, it tries
        // again on later parameter sets.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (_loaded == (ItemId, Version)) return;
        // Only a change of item folds the holder list back to HoldersShown and drops the previous
        // item's detail. A version bump on the same item keeps "show all" open.
        if (_loaded.Item != ItemId) { _allHolders = false; _detail = null; }
        // Recorded before the await, so a parameter set that arrives during the load with the same
        // pair returns early instead of starting a second load.
        _loaded = (ItemId, Version);
        // Opens the composer only on version 0 and only if it is not already open, so a version
        // bump for the same item does not reopen it.
        if (StartWithNote && _note == null && Version == 0) _note = "";
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        // Cleared first so a retry leaves the error state; while the load is pending, History
        // shows the loading state, or the previous entries if there is a detail.
        _failure = null;
        try
        {
            // _detail is replaced only on success; on an exception the old detail stays, but
            // _failure takes precedence in History, while Holders and Service still read the old
            // detail.
            _detail = await Api.GetPropertyItemAsync(ItemId);
            // Tells the tracker the view is current, and only after a successful fetch.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Awaits the parent's handler, so an exception it throws surfaces through this button's event.
    /// </summary>
    async Task Push(PropFrame frame) => await OnPush.InvokeAsync(frame);

    /// <summary>
    /// Opening the composer also hides the "Add note" link, because both depend on _note being
    /// null.
    /// </summary>
    void StartNote() => _note = "";

    /// <summary>
    /// Passed to the composer as OnSaved; it closes the composer, then refetches so the new note
    /// appears in the history.
    /// </summary>
    async Task NoteSavedAsync()
    {
        _note = null;
        await LoadAsync();
    }

    /// <summary>The first word of a person's name.</summary>
    static string FirstName(string name) => name.Split(' ')[0];

    /// <summary>
    /// A booked line reads as its day; every other line keeps the stamped read.
    /// </summary>
    static string When(PropertyHistoryDto h) => h.Kind == "Booked"
        ? PropertyRules.Day(h.Date)
        : PropertyRules.Stamp(h.Date, "d MMM yyyy");

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diff relies on staying stable. Each
    /// fragment added with AddContent renders in its own region, so its numbers only need to be
    /// ordered within that fragment, which is why the helpers can reuse ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pd-body");
        // Item uses the index row first and the row from the detail second; with neither, only the
        // "not on the list" message renders.
        if (Item is { } it)
        {
            __builder.AddContent(2, Hold(it));
            __builder.OpenElement(3, "section");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "pd-sh");
            __builder.AddMarkupContent(6, "<h3 class=\"pd-st\">Details</h3>");
            // The pencil button is shown only to viewers who can change items.
            if (Index.Viewer.CanChange)
            {
                __builder.OpenElement(7, "button");
                __builder.AddAttribute(8, "type", "button");
                __builder.AddAttribute(9, "class", "pd-ib");
                __builder.AddAttribute(10, "title", "Edit this item");
                __builder.AddAttribute(11, "aria-label", "Edit this item");
                // The lambda captures the row bound for this render and pushes the "editItem"
                // frame with its id.
                __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame("editItem", it.Id))));
                __builder.OpenComponent<DsStrokeIcon>(13);
                __builder.AddComponentParameter(14, "Kind", "pencil");
                __builder.AddComponentParameter(15, "Size", "14px");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n            ");
            // Details come only from the row and Index, so they render before the detail has
            // loaded.
            __builder.AddContent(17, Fields(it, _detail));
            __builder.CloseElement();
            // Service renders nothing at all when it has no fields for this item.
            __builder.AddContent(18, Service(it, _detail));
            // Acts are worked out fresh on each render from the row and the viewer, and the
            // pd-acts wrapper is left out when there are none.
            var acts = PropertyItemWords.Acts(it, Index.Viewer);
            if (acts.Count > 0)
            {
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "pd-acts");
                __builder.AddContent(21, Acts(it, acts));
                __builder.CloseElement();
            }
            // Renders nothing until a loaded detail has at least one holder.
            __builder.AddContent(22, Holders(_detail));
            __builder.AddContent(23, History(it));
        }
        else
        {
            // Shown when neither the index nor the detail has a row for ItemId, for example after
            // the item was removed from the list.
            __builder.AddMarkupContent(24, "<span class=\"pd-k\">That item is not on the list any more.</span>");
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// One button per act, in the list's order; each pushes its Flow as the frame name with this
    /// item's id.
    /// </summary>
    RenderFragment Acts(PropertyItemRowDto it, IReadOnlyList<PropertyAct> acts) => __builder =>
    {
        foreach (var a in acts)
        {
            var named = a;
            __builder.OpenElement(90, "button");
            __builder.AddAttribute(91, "type", "button");
            __builder.AddAttribute(92, "class", "pd-btn");
            // A null value makes Blazor omit the attribute, so only the "dispose" flow carries
            // data-danger.
            __builder.AddAttribute(93, "data-danger", named.Flow == "dispose" ? "1" : null);
            __builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame(named.Flow, it.Id))));
            __builder.AddContent(95, named.Label);
            __builder.CloseElement();
        }
    };

    RenderFragment Hold(PropertyItemRowDto it)
    {
        // The holding words are computed once, when BuildRenderTree calls Hold, before the
        // fragment runs, and depend on the viewer being able to change.
        var h = PropertyItemWords.Hold(Index, it, Index.Viewer.CanChange);
        return __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pd-hold");
            __builder.AddAttribute(2, "data-tone", h.Tone);
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "pd-holdt");
            __builder.OpenElement(5, "b");
            __builder.AddContent(6, h.Line);
            __builder.CloseElement();
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "pd-k");
            __builder.AddContent(9, h.Sub);
            __builder.CloseElement();
            __builder.CloseElement();
            // The accent button appears only when the words give an act; it pushes that act as the
            // flow, and its label comes from ActLabel.
            if (h.Act is { } act)
            {
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                __builder.AddAttribute(12, "class", "pd-btn");
                __builder.AddAttribute(13, "data-t", "accent");
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame(act, it.Id))));
                __builder.AddContent(15, h.ActLabel);
                __builder.CloseElement();
            }
            // For a held item, a link reading "What <first name> holds" pushes a "holder" frame
            // that carries the holder's user id and no item id.
            if (it.HolderUserId is { } holder)
            {
                __builder.OpenElement(16, "button");
                __builder.AddAttribute(17, "type", "button");
                __builder.AddAttribute(18, "class", "pd-slink");
                __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame("holder", Holder: holder))));
                __builder.AddMarkupContent(20, "\r\n                    What ");
                // The name is looked up in Index, and FirstName keeps only its text up to the
                // first space.
                __builder.AddContent(21, FirstName(Index.PersonName(holder)));
                __builder.AddMarkupContent(22, " holds\r\n                ");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };
    }

    /// <summary>
    /// Service fields come from the row together with the optional detail, so they can change once
    /// the detail has loaded.
    /// </summary>
    RenderFragment Service(PropertyItemRowDto it, PropertyItemDetailDto? d) => __builder =>
    {
        var fields = PropertyItemWords.Service(Index, it, d);
        // Returning before any element is opened leaves no empty Service section behind.
        if (fields.Count == 0) return;
        __builder.OpenElement(30, "section");
        __builder.OpenElement(31, "div");
        __builder.AddAttribute(32, "class", "pd-sh");
        __builder.AddMarkupContent(33, "<h3 class=\"pd-st\">Service</h3>");
        // The odometer and service buttons are hidden for disposed items and for viewers who
        // cannot change.
        if (Index.Viewer.CanChange && it.Status != PropertyStatus.Disposed)
        {
            __builder.OpenElement(34, "button");
            __builder.AddAttribute(35, "type", "button");
            __builder.AddAttribute(36, "class", "pd-slink");
            __builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame("odometer", it.Id))));
            __builder.AddContent(38, "Record odometer");
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\r\n                        ");
            __builder.OpenElement(40, "button");
            __builder.AddAttribute(41, "type", "button");
            __builder.AddAttribute(42, "class", "pd-btn");
            __builder.AddAttribute(43, "data-t", "accent");
            __builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Push(new PropFrame("service", it.Id))));
            __builder.AddContent(45, "Record a service");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(46, "\r\n                ");
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "pd-fl");
        foreach (var f in fields)
        {
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "class", "pd-fr");
            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "pd-k");
            __builder.AddContent(53, f.Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\r\n                            ");
            __builder.OpenElement(55, "span");
            __builder.AddAttribute(56, "class", "pd-v");
            // An empty Tone leaves the attribute out; Tone must not be null, because Length is
            // read on it.
            __builder.AddAttribute(57, "data-tone", f.Tone.Length > 0 ? f.Tone : null);
            __builder.AddAttribute(58, "data-none", f.None ? "1" : null);
            __builder.AddContent(59, f.Value);
            __builder.CloseElement();
            // The sub line is shown only when it is non-null and not empty.
            if (f.Sub is { Length: > 0 } sub)
            {
                __builder.OpenElement(60, "span");
                __builder.AddAttribute(61, "class", "pd-k");
                __builder.AddContent(62, sub);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Each value may carry data-mono, data-tone and data-none; as elsewhere, a null value drops
    /// the attribute.
    /// </summary>
    RenderFragment Fields(PropertyItemRowDto it, PropertyItemDetailDto? d) => __builder =>
    {
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "pd-fl");
        foreach (var f in PropertyItemWords.Fields(Index, it))
        {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "pd-fr");
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "pd-k");
            __builder.AddContent(26, f.Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                        ");
            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "pd-v");
            __builder.AddAttribute(30, "data-mono", f.Mono ? "1" : null);
            __builder.AddAttribute(31, "data-tone", f.Tone.Length > 0 ? f.Tone : null);
            __builder.AddAttribute(32, "data-none", f.None ? "1" : null);
            __builder.AddContent(33, f.Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>Who has had the item, newest first, capped until "show all".</summary>
    RenderFragment Holders(PropertyItemDetailDto? d) => __builder =>
    {
        // A null detail, a null holder list or an empty one renders no section.
        if (d?.Holders is not { Count: > 0 } holders) return;
        // Holders are shown in the order the detail lists them. Example: with 8 holders and a cap
        // of 5 while folded, the first 5 are shown, the heading says 8, and a "Show all 8" link
        // follows.
        var shown = _allHolders ? holders : holders.Take(HoldersShown).ToList();
        __builder.OpenElement(100, "section");
        __builder.OpenElement(101, "div");
        __builder.AddAttribute(102, "class", "pd-sh");
        __builder.OpenElement(103, "h3");
        __builder.AddAttribute(104, "class", "pd-st");
        __builder.AddContent(105, "Who has had it ");
        __builder.OpenElement(106, "span");
        __builder.AddAttribute(107, "class", "pd-k");
        // The heading counts every holder, not just the ones shown.
        __builder.AddContent(108, holders.Count);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(109, "\r\n                ");
        __builder.OpenElement(110, "div");
        __builder.AddAttribute(111, "class", "pd-who");
        __builder.AddAttribute(112, "role", "list");
        foreach (var s in shown)
        {
            var span = s;
            __builder.OpenElement(113, "div");
            __builder.AddAttribute(114, "class", "pd-whor");
            __builder.AddAttribute(115, "role", "listitem");
            __builder.OpenElement(116, "button");
            __builder.AddAttribute(117, "type", "button");
            __builder.AddAttribute(118, "class", "pd-whon");
            __builder.AddAttribute(119, "title", $"Open {span.Name}'s profile");
            // Profile links navigate straight to /people/{id} rather than going through OnPush.
            __builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Nav.NavigateTo($"/people/{span.UserId}"); }));
            __builder.AddContent(121, span.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(122, "\r\n                            ");
            __builder.OpenElement(123, "span");
            __builder.AddAttribute(124, "class", "pd-whod");
            __builder.OpenElement(125, "span");
            __builder.AddAttribute(126, "class", "pd-num");
            __builder.AddContent(127, PropertyRules.Stamp(span.From, "d MMM yyyy"));
            __builder.AddMarkupContent(128, " – ");
            // An open span, with no To, reads "now" in place of an end date.
            __builder.AddContent(129, span.To is { } to ? PropertyRules.Stamp(to, "d MMM yyyy") : "now");
            __builder.CloseElement();
            __builder.AddMarkupContent(130, "\r\n                                ");
            __builder.OpenElement(131, "span");
            __builder.AddAttribute(132, "class", "pd-k");
            // The length is measured from From to To, or to Index.Today for the current holder;
            // the end date is the first argument.
            __builder.AddContent(133, PropertyRules.Span(span.To ?? Index.Today, span.From));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(134, "\r\n                            ");
            __builder.OpenElement(135, "span");
            __builder.AddAttribute(136, "class", "pd-whob");
            __builder.AddAttribute(137, "data-tone", span.Tone.Length > 0 ? span.Tone : null);
            // A span with no CameBack text is the current holding.
            __builder.AddContent(138, span.CameBack ?? "Holds it now");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // The link appears only while folded and when there are more holders than the cap;
        // clicking it sets _allHolders, and the event re-renders with the full list.
        if (!_allHolders && holders.Count > HoldersShown)
        {
            __builder.OpenElement(139, "button");
            __builder.AddAttribute(140, "type", "button");
            __builder.AddAttribute(141, "class", "pd-slink");
            __builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _allHolders = true; }));
            __builder.AddContent(143, "Show all ");
            __builder.AddContent(144, holders.Count);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>The history with its note composer, or its loading and failure states.</summary>
    RenderFragment History(PropertyItemRowDto it) => __builder =>
    {
        __builder.OpenElement(150, "section");
        __builder.OpenElement(151, "div");
        __builder.AddAttribute(152, "class", "pd-sh");
        __builder.OpenElement(153, "h3");
        __builder.AddAttribute(154, "class", "pd-st");
        __builder.AddContent(155, "History ");
        __builder.OpenElement(156, "span");
        __builder.AddAttribute(157, "class", "pd-k");
        // Left blank until a detail has loaded.
        __builder.AddContent(158, _detail?.History.Count.ToString() ?? "");
        __builder.CloseElement();
        __builder.CloseElement();
        // Hidden while the composer is open and for viewers who cannot change.
        if (Index.Viewer.CanChange && _note == null)
        {
            __builder.OpenElement(159, "button");
            __builder.AddAttribute(160, "type", "button");
            __builder.AddAttribute(161, "class", "pd-slink");
            __builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNote));
            __builder.AddContent(163, "Add note");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (_note != null)
        {
            // The composer gets the item id, whether it is a vehicle, and today; saving closes it
            // and reloads, while cancelling only closes it.
            __builder.OpenComponent<PropNoteCompose>(164);
            __builder.AddComponentParameter(165, "ItemId", it.Id);
            __builder.AddComponentParameter(166, "IsCar", Index.IsVehicle(it));
            __builder.AddComponentParameter(167, "Today", Index.Today);
            __builder.AddComponentParameter(168, "OnSaved", EventCallback.Factory.Create(this, NoteSavedAsync));
            __builder.AddComponentParameter(169, "OnCancel", EventCallback.Factory.Create(this, () => { _note = null; }));
            __builder.CloseComponent();
        }
        // A failure takes precedence over both the loading state and any entries kept from an
        // earlier load.
        if (_failure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(170);
            __builder.AddComponentParameter(171, "Title", "The history did not load");
            __builder.AddComponentParameter(172, "Message", failure);
            __builder.AddAttribute(173, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(174, "button");
                retry.AddAttribute(175, "class", "pctl");
                retry.AddAttribute(176, "type", "button");
                // Try again reruns LoadAsync; Blazor re-renders after the handler's first await,
                // showing loading, and again when it completes.
                retry.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(178, "Try again");
                retry.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_detail == null)
        {
            // Shown only while there is no detail and no failure, for example on first open or
            // after switching items.
            __builder.OpenComponent<DsStateLoading>(179);
            __builder.AddComponentParameter(180, "Label", "Loading the history");
            __builder.AddComponentParameter(181, "Lines", 3);
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(182, "div");
            // Entries are shown in the order the detail lists them.
            foreach (var h in _detail.History)
            {
                __builder.OpenElement(183, "div");
                __builder.AddAttribute(184, "class", "pd-ev");
                __builder.OpenElement(185, "span");
                __builder.AddAttribute(186, "class", "pd-evd");
                __builder.OpenElement(187, "span");
                __builder.AddAttribute(188, "class", "pd-k pd-num");
                // Booked entries read as a day from PropertyRules.Day; every other kind uses the
                // stamped "d MMM yyyy" read.
                __builder.AddContent(189, When(h));
                __builder.CloseElement();
                __builder.OpenElement(190, "span");
                __builder.AddAttribute(191, "class", "pd-evk");
                __builder.AddContent(192, h.Kind);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(193, "\r\n                            ");
                __builder.OpenElement(194, "span");
                __builder.AddAttribute(195, "class", "pd-evb");
                __builder.OpenElement(196, "span");
                __builder.AddAttribute(197, "class", "pd-evt");
                __builder.AddContent(198, h.Text);
                __builder.CloseElement();
                // The extra line is shown only when there is a cost or a repairer.
                if (h.Cost.HasValue || h.Repairer != null)
                {
                    __builder.OpenElement(199, "span");
                    __builder.AddAttribute(200, "class", "pd-k");
                    // Null parts are dropped before joining, so a lone value has no separator.
                    // Example: cost 120.5 with a repairer gives "$120.50 · " followed by the
                    // repairer, because C2 in en-NZ formats as dollars with two decimals.
                    __builder.AddContent(201, string.Join(" · ",
                        new[] { h.Cost?.ToString("C2", CultureInfo.GetCultureInfo("en-NZ")), h.Repairer }.Where(s => s != null)));
                    __builder.CloseElement();
                }
                __builder.OpenElement(202, "span");
                __builder.AddAttribute(203, "class", "pd-k");
                __builder.AddContent(204, h.Who);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };
}
