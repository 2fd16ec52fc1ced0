/*
 * Renders a briefing in one of two modes chosen by Held. Held shows a title, sub-line, any
 * medicines not given, and only the pending items. It offers the open button once nothing is
 * pending. Not held, it shows an optional label over every item. A null Items means the briefing
 * is still loading, or has failed if Failed is set. Acknowledging is left to the parent through
 * OnAcknowledge, and a local busy marker lets only one acknowledgement run at a time.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The briefing a house or a site holds its reader at: the notes, hazards and incidents not read
/// yet, each acknowledged in place. Held, the place opens once nothing is pending; not held, it
/// is the list of recent notes under its label.
/// </summary>
public class BriefingReader : ComponentBase
{
    /// <summary>
    /// Chooses between the holding screen and the plain recent-notes list, and adds "rs-hold" to
    /// the section's class.
    /// </summary>
    [Parameter] public bool Held { get; set; }
    /// <summary>Null while the briefing has not been read.</summary>
    [Parameter] public IReadOnlyList<BriefingItemDto>? Items { get; set; }
    /// <summary>
    /// Read only while Items is null, to choose between the error with its retry and the loading
    /// state.
    /// </summary>
    [Parameter] public bool Failed { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Sub { get; set; }
    [Parameter] public string? OpenLabel { get; set; }
    [Parameter] public string? AllRead { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Empty { get; set; }
    /// <summary>
    /// Shown only when Held and the list is non-empty; a critical note is toned "err", any other
    /// "warn".
    /// </summary>
    [Parameter] public IReadOnlyList<ResidentialCentreRules.NotGivenNote>? Medicines { get; set; }
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }
    /// <summary>
    /// The acknowledge button is rendered only when the parent binds this. The parent does the
    /// actual acknowledging and must supply new Items for a pending item to drop out.
    /// </summary>
    [Parameter] public EventCallback<BriefingItemDto> OnAcknowledge { get; set; }

    // The item being acknowledged, so a second press on it sends nothing.
    private BriefingItemDto? _busy;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", Held ? "rs-brief rs-hold" : "rs-brief");
        if (Held)
        {
            b.OpenElement(2, "h2");
            b.AddContent(3, Title);
            b.CloseElement();
            b.OpenElement(4, "p");
            b.AddContent(5, Sub);
            b.CloseElement();
        }
        else if (Label is not null)
        {
            b.OpenElement(6, "h3");
            b.AddContent(7, Label);
            b.CloseElement();
        }
        if (Held && Medicines is { Count: > 0 } medicines)
        {
            b.OpenElement(8, "ul");
            b.AddAttribute(9, "class", "rs-brief-meds");
            foreach (var m in medicines)
            {
                b.OpenElement(10, "li");
                b.AddAttribute(11, "data-tone", m.Critical ? "err" : "warn");
                b.OpenElement(12, "b");
                b.AddContent(13, m.Title);
                b.CloseElement();
                b.AddContent(14, " · " + m.Meta + " · " + m.Why);
                b.CloseElement();
            }
            b.CloseElement();
        }
        // Items not yet set: either the failure message, with a retry button only when OnRetry is
        // bound, or the loading state.
        if (Items is not { } items)
        {
            if (Failed)
            {
                b.OpenElement(15, "div");
                b.AddAttribute(16, "class", "avd-problem");
                b.AddAttribute(17, "role", "alert");
                b.AddContent(18, "The briefing could not be read.");
                b.CloseElement();
                if (OnRetry.HasDelegate)
                {
                    b.OpenComponent<DsButtonControl>(19);
                    b.AddComponentParameter(20, "Label", "Try again");
                    b.AddComponentParameter(21, "OnClick", OnRetry);
                    b.CloseComponent();
                }
            }
            else
            {
                b.OpenComponent<DsStateLoading>(22);
                b.AddComponentParameter(23, "Label", "Loading the briefing");
                b.CloseComponent();
            }
        }
        else
        {
            // Held, only what is still pending is listed; the recent list shows everything.
            var shown = Held ? items.Where(i => i.Pending).ToList() : items.ToList();
            // The empty text is chosen by mode (AllRead when held, Empty otherwise). The list
            // element below is still rendered, just with no items in it.
            if (shown.Count == 0)
            {
                b.OpenComponent<DsStateEmpty>(24);
                b.AddComponentParameter(25, "Text", Held ? AllRead : Empty);
                b.CloseComponent();
            }
            b.OpenElement(26, "ul");
            b.AddAttribute(27, "class", "rs-brief-list");
            foreach (var item in shown)
            {
                b.OpenElement(28, "li");
                // Keyed by kind and item id, so when an acknowledged item leaves the held list
                // Blazor removes that exact entry instead of reusing its neighbour's markup.
                b.SetKey(item.Kind + ":" + item.ItemId);
                b.AddAttribute(29, "data-pending", item.Pending ? "1" : null);
                b.OpenElement(30, "b");
                b.AddContent(31, item.Title);
                b.CloseElement();
                b.OpenElement(32, "span");
                b.AddAttribute(33, "class", "avd-k");
                // Skips null or empty parts: a Section of "Kitchen", no Where and a Meta of "Tue"
                // reads "Kitchen · Tue".
                b.AddContent(34, string.Join(" · ", new[] { item.Section, item.Where, item.Meta }.Where(s => !string.IsNullOrEmpty(s))));
                b.CloseElement();
                b.OpenElement(35, "p");
                b.AddContent(36, item.Body);
                b.CloseElement();
                if (item.Pending && OnAcknowledge.HasDelegate)
                {
                    b.OpenElement(37, "button");
                    b.AddAttribute(38, "type", "button");
                    b.AddAttribute(39, "class", "pp-btn");
                    // Marks every pending button while any acknowledgement is running. The buttons
                    // stay clickable; AcknowledgeAsync drops the extra press.
                    b.AddAttribute(40, "aria-disabled", _busy is not null ? "true" : null);
                    b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcknowledgeAsync(item)));
                    b.AddContent(42, "I have read this");
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            // Open is offered only on the holding screen, only once no item is pending, and only
            // when the parent binds OnOpen.
            if (Held && shown.Count == 0 && OnOpen.HasDelegate)
            {
                b.OpenComponent<DsButtonControl>(43);
                b.AddComponentParameter(44, "Label", OpenLabel ?? "Open");
                b.AddComponentParameter(45, "OnClick", OnOpen);
                b.CloseComponent();
            }
        }
        b.CloseElement();
    }

    private async Task AcknowledgeAsync(BriefingItemDto item)
    {
        // One acknowledgement across all items at a time. _busy is cleared in finally, so a
        // failing callback does not lock the buttons, though its exception still reaches the
        // caller.
        if (_busy is not null) return;
        _busy = item;
        try { await OnAcknowledge.InvokeAsync(item); }
        finally { _busy = null; }
    }
}
