/*
 * Renders a status live region followed by a labelled group of link chips, each with a cross
 * button that removes it. A click records the chip's position and calls OnRemove, then sets a
 * spoken message. After the next render, a lazily imported script module receives Id, that
 * position and AddId so it can place focus. Disposal releases the module if it was ever imported.
 */
using Raldalio.Application.DTOs.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

public class MailLinkChips : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter][EditorRequired] public IReadOnlyList<MailLinkDto> Links { get; set; } = [];
    [Parameter][EditorRequired] public string Id { get; set; } = string.Empty;
    [Parameter] public string? AddId { get; set; }
    [Parameter] public EventCallback<MailLinkDto> OnRemove { get; set; }

    // The screen-reader live region is owned here.
    private string? _said;
    /// <summary>
    /// Counts removals. It is used as the message span's key, so every removal gets a fresh element
    /// even when the text is the same.
    /// </summary>
    private int _saidAt;
    private int? _focusAt;

    private IJSObjectReference? _module;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-sr");
        builder.AddAttribute(2, "role", "status");
        if (_said is { } said)
        {
            builder.OpenElement(3, "span");
            // A new key makes the renderer replace the span instead of updating it, so the
            // repeated "Link removed." arrives as new content in the status region.
            builder.SetKey(_saidAt);
            builder.AddContent(4, said);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Links.Count > 0)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ml-linkchips");
            builder.AddAttribute(7, "id", Id);
            builder.AddAttribute(8, "role", "group");
            builder.AddAttribute(9, "aria-label", "Links in your message");
            foreach (var link in Links)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "ml-chip");
                builder.AddAttribute(12, "title", MailWords.LinkLine(link.Kind, link.Title, link.Detail));
                // Chips are matched by kind and record key, so removing one leaves the other
                // chips' elements in place.
                builder.SetKey((link.Kind, link.RecordKey));

                builder.OpenElement(13, "span");
                builder.AddContent(14, MailWords.LinkChip(link.Kind, link.Title));
                builder.CloseElement();
                builder.AddMarkupContent(15, " ");

                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "ml-chip-x");
                builder.AddAttribute(19, "title", MailWords.RemoveLink(link.Kind, link.Title));
                builder.AddAttribute(20, "aria-label", MailWords.RemoveLink(link.Kind, link.Title));
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(link)));
                builder.AddMarkupContent(22, "✕");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The position is found by reference before OnRemove runs, because Links may change after the
    /// callback. With three chips, removing the third gives 2. A link that is not found gives
    /// Links.Count.
    /// </summary>
    private async Task RemoveAsync(MailLinkDto link)
    {
        // The chip is removed entirely that instant, so focus has to move by hand or it is lost.
        var at = 0;
        while (at < Links.Count && !ReferenceEquals(Links[at], link)) at++;

        await OnRemove.InvokeAsync(link);

        _said = "Link removed.";
        _saidAt++;
        _focusAt = at;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The pending position is cleared before any await, so a later render does not move focus
        // a second time.
        if (_focusAt is not int at) return;
        _focusAt = null;
        try
        {
            // The module is imported the first time focus has to move, and the same reference is
            // reused after that.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/mail.js");
            if (_module != null) await _module.InvokeVoidAsync("toLinkCross", Id, at, AddId);
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        { // pre-render or detached - nothing to do
        }
    }

    /// <summary>
    /// The module is released only if it was imported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try { if (_module != null) await _module.DisposeAsync(); }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        { // already gone
        }
    }
}
