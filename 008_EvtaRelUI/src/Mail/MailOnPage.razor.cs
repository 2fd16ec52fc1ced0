using Raldalio.Application.DTOs.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Links that make an email concrete: a patient, a fund, an episode, on the page you are reading. You still choose which ones
/// this email is about.
/// </summary>
public class MailOnPage : ComponentBase, IAsyncDisposable
{
    /// <summary>The thing just added, for the screen reader.</summary>
    private string? _said;

    /// <summary>Bumped on every addition, so a line that announces once announces again when the next one lands on the same words.</summary>
    private int _saidAt;

    /// <summary>The position of the line just added, until the focus can be placed.</summary>
    private int? _focusAt;

    /// <summary>The little script that moves that focus on the other side of the render: it needs the line drawn first.</summary>
    private Microsoft.JSInterop.IJSObjectReference? _module;

    /// <summary>
    /// Used only to load the focus script, once, after a render.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>The id of the list of offers; the heading's id is made from it.</summary>
    [Parameter, EditorRequired] public string Id { get; set; } = string.Empty;

    /// <summary>What the page is offering to link right now: a patient, a fund, and so on.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<MailLinkDto> Offers { get; set; } = Array.Empty<MailLinkDto>();

    [Parameter] public EventCallback<MailLinkDto> OnAdd { get; set; }

    /// <summary>
    /// The heading's id is the list's id with "-h" added: an Id of "ml-on" gives "ml-on-h", and the
    /// group is labelled by it.
    /// </summary>
    private string HeadId => Id + "-h";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The live region: a new key on every addition makes it speak again.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-sr");
        builder.AddAttribute(2, "role", "status");
        if (_said is { } said)
        {
            builder.OpenElement(3, "span");
            // A new key on every addition makes the renderer replace the inner span rather than
            // update its text. Then "Link added." is read out again even when the words have not
            // changed.
            builder.SetKey(_saidAt);
            builder.AddContent(4, said);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The live region is drawn before this return, so an announcement still lands when the
        // last offer is taken and the list empties.
        if (Offers.Count == 0) { return; }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "ml-onpage");
        builder.AddAttribute(7, "role", "group");
        builder.AddAttribute(8, "aria-labelledby", HeadId);

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "ml-linkpick-k");
        builder.AddAttribute(11, "id", HeadId);
        builder.AddContent(12, "On this page");
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n        ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "ds-chips");
        builder.AddAttribute(16, "id", Id);
        foreach (var offer in Offers)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "ds-chip");
            builder.AddAttribute(20, "title", MailWords.LinkLine(offer.Kind, offer.Title, offer.Detail));
            builder.AddAttribute(21, "aria-label", MailWords.AddLinkTo(offer.Kind, offer.Title, offer.Detail));
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAsync(offer)));
            // Keyed by kind and record, so the buttons that stay keep their elements when an offer
            // drops out. The same pair must not appear twice in Offers.
            builder.SetKey((offer.Kind, offer.RecordKey));
            builder.AddContent(23, MailWords.LinkChip(offer.Kind, offer.Title));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task AddAsync(MailLinkDto offer)
    {
        // Measured before the add can change the list: the position of the offer taken.
        var at = 0;
        // Found by reference, not by value, and before OnAdd, because the parent may take the
        // offer out of Offers. If it is missing, the position equals Offers.Count.
        while (at < Offers.Count && !ReferenceEquals(Offers[at], offer)) { at++; }

        await OnAdd.InvokeAsync(offer);

        _said = "Link added.";
        _saidAt++;
        // The focus is only placed after the next render. By then the list may be shorter, and the
        // position may point at the next offer or past the end.
        _focusAt = at;
    }

    /// <summary>Moves the focus to the line at the remembered position, through the script, once the render has drawn it.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Cleared before any await, so a render that comes in meanwhile does not move the focus a
        // second time.
        if (_focusAt is not { } at) { return; }
        _focusAt = null;
        try
        {
            // The module is imported once and reused. A failed import leaves it null, so the next
            // addition tries again.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/mail.js");
            if (_module is not null) { await _module.InvokeVoidAsync("toOffer", Id, at, FallbackId); }
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        {
            // Nothing of the focus placement: announcing still happens, and so do the links.
        }
    }

    /// <summary>Handed to the script along with the list's id.</summary>
    [Parameter] public string? FallbackId { get; set; }

    /// <summary>
    /// Disposing a module whose circuit has already gone throws the exceptions listed below. They
    /// are swallowed because nothing is left to release.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try { if (_module is not null) { await _module.DisposeAsync(); } }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        {
            // The script is gone with the page: nothing to release.
        }
    }
}
