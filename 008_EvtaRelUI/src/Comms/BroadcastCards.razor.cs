/*
 * Lists every broadcast in the shared BroadcastFeed's Items as cards, each with its title, body,
 * sender and day, plus a read-confirmation button where one is required. While mounted it holds
 * Feed.PageShows(true), reverting with PageShows(false) on Dispose, and it force-loads the feed on
 * start. When a FreshnessTracker is cascaded, RefreshAsync is registered with it, and both the
 * first load and each refresh report Loaded afterwards. Confirmation state is tracked per
 * broadcast id. As a result, only the card being confirmed is disabled and only the card that
 * failed shows its problem.
 */
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

/// <summary>
/// The broadcasts that are showing, for the card stack on Communication
/// Centre's feed. The same messages the band carries across every other
/// surface, kept here so this one does not look empty when a broadcast is
/// out.
/// </summary>
public partial class BroadcastCards : ComponentBase, IDisposable
{
    [Inject] private BroadcastFeed Feed { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// _busy is the id whose confirmation is in flight and _problemFor is the id that owns
    /// _problem; both are null when nothing applies. _freshnessSource stays null when no tracker is
    /// cascaded.
    /// </summary>
    private FreshnessSource? _freshnessSource; private int? _busy; private int? _problemFor; private string? _problem;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var items = Feed.Items;
        // A null or empty Items renders nothing, not even the heading.
        if (items is { Count: > 0 })
        {

    __builder.OpenElement(0, "section");
    __builder.AddAttribute(1, "class", "rm cm-bcs");
    __builder.AddAttribute(2, "aria-labelledby", "cm-bcs-t");
    __builder.OpenElement(3, "div");
    __builder.AddAttribute(4, "class", "rmh");
    __builder.OpenElement(5, "span");
    __builder.AddAttribute(6, "class", "rmhx");
    __builder.AddMarkupContent(7, "<h2 class=\"rmht\" id=\"cm-bcs-t\">Broadcasts</h2>\r\n                ");
    __builder.OpenElement(8, "span");
    __builder.AddAttribute(9, "class", "rmhs");
    // One item reads "1 message to staff". With 1200 items the N0 format gives "1,200 messages to
    // staff" in an English culture.
    __builder.AddContent(10, items.Count == 1 ? "1 message to staff" : $"{items.Count:N0} messages to staff");
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(11, "\r\n        ");
    __builder.OpenElement(12, "div");
    __builder.AddAttribute(13, "class", "cm-bcs-b");
    
            foreach (var d in items)
            {
                var item = d;

    __builder.OpenElement(14, "article");
    __builder.AddAttribute(15, "class", "cm-bcard");
    // Each card is labelled by its title span, whose id cm-bc-{Id} is unique as long as broadcast
    // ids are.
    __builder.AddAttribute(16, "aria-labelledby", (string)$"cm-bc-{item.Id}");
    __builder.OpenElement(17, "span");
    __builder.AddAttribute(18, "class", "cm-bcard-t");
    __builder.OpenElement(19, "span");
    __builder.AddAttribute(20, "class", "cm-bcard-h");
    __builder.AddAttribute(21, "id", (string)$"cm-bc-{item.Id}");
    __builder.AddContent(22, item.Title);
    __builder.CloseElement();
    __builder.AddMarkupContent(23, "\r\n                        ");
    __builder.OpenElement(24, "span");
    __builder.AddAttribute(25, "class", "cm-bcard-b");
    __builder.AddContent(26, item.Body);
    __builder.CloseElement();
    __builder.AddMarkupContent(27, "\r\n                        ");
    __builder.OpenElement(28, "span");
    __builder.AddAttribute(29, "class", "cm-k");
    __builder.AddContent(30, item.By);
    __builder.AddMarkupContent(31, " · ");
    __builder.AddContent(32, CommsCentreRules.Day(item.FromDate));
    __builder.CloseElement();
    
                    var __currentProblem = _problem;
                    // The message appears only on the card whose id matches _problemFor, not on
                    // every card.
                    if (__currentProblem != null && _problemFor == item.Id)
                    {
    __builder.OpenElement(33, "span");
    __builder.AddAttribute(34, "class", "cm-warn");
    __builder.AddAttribute(35, "role", "alert");
    __builder.AddContent(36, __currentProblem);
    __builder.CloseElement();
    
                    }
                    
    __builder.CloseElement();
    
                    if (item.ConfirmRead)
                    {

    __builder.OpenElement(37, "button");
    __builder.AddAttribute(38, "type", "button");
    __builder.AddAttribute(39, "class", "cm-bcard-ok");
    // Only the card whose confirmation is in flight is disabled; the others stay clickable.
    __builder.AddAttribute(40, "disabled", (bool)(_busy == item.Id));
    __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmAsync(item.Id)));
    __builder.AddContent(42, "I have read this");
    __builder.CloseElement();
    
                    }
                    
    __builder.CloseElement();
    
            }
            
    __builder.CloseElement();
    __builder.CloseElement();
    
        }
    }

    /// <summary>
    /// Null where no tracker is cascaded - a test renders the stack
    /// alone.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Feed.Changed += OnChanged;
        Feed.PageShows(true);
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        await Feed.LoadAsync(Api, force: true);
        // Loaded is reported only after the load finishes; if the load throws, it is never
        // reported.
        _freshnessSource?.Loaded();
    }

    public void Dispose()
    {
        Feed.Changed -= OnChanged;
        Feed.PageShows(false);
        _freshnessSource?.Dispose();
    }

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    private async Task RefreshAsync()
    {
        await Feed.LoadAsync(Api, force: true);
        _freshnessSource?.Loaded();
    }

    /// <summary>
    /// On failure for id 7, _problem holds the text and _problemFor becomes 7. On success both end
    /// up null, which clears a problem shown on any card.
    /// </summary>
    private async Task ConfirmAsync(int id)
    {
        _busy = id;
        _problem = await Feed.ConfirmAsync(Api, id);
        _problemFor = _problem == null ? null : id;
        _busy = null;
    }
}
