/*
 * Draws a status band from the injected offline sign-in flow's phase. While Sitting it shows
 * "Offline" with wording built from the offline copy's build time and usable-until time. While
 * ReturnOffered, and only if a close time is set, it shows "Online" with wording about that close
 * time and a "Sign in now" button that runs the flow's ReturnNowAsync. In any other phase it draws
 * nothing. It redraws when the flow raises Changed, subscribing on initialisation and
 * unsubscribing on disposal.
 */
namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Services.OfflineSignIn;
using Raldalio.Client.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>The screen-shape top band: "Offline" while there is no line, then "Online" for a short while after.</summary>
public class OfflineSittingBand : ComponentBase, IDisposable
{
    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The Sitting branch returns early, so at most one of the two bands is drawn in any
        // render.
        if (Offline.Phase == OfflineSittingPhase.Sitting)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mx-band ob-band");
            builder.AddAttribute(2, "data-tone", "info");
            builder.AddAttribute(3, "role", "status");
            builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
            builder.AddMarkupContent(5, "<span class=\"mx-band-word\">Offline</span>\r\n        ");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "mx-band-verb");
            // AsOf may be null, and then the wording gets a null build time. The current time is
            // read while the tree is built, so the text moves on only when the band renders again.
            builder.AddContent(8, SittingShellWording.Band(Offline.View.AsOf?.BuiltAtUtc, Offline.View.UsableUntilUtc, DateTimeOffset.UtcNow));
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The property pattern binds a non-null closesAt. ReturnOffered with no ClosesAtUtc draws
        // nothing at all.
        if (Offline.Phase == OfflineSittingPhase.ReturnOffered && Offline.View.ClosesAtUtc is { } closesAt)
        {
            // Sequence numbers continue from 9 rather than restarting, so the diff never matches
            // this band's elements with the Sitting band's.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "mx-band ob-band");
            builder.AddAttribute(11, "data-tone", "info");
            builder.AddAttribute(12, "role", "status");
            builder.AddMarkupContent(13, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
            builder.AddMarkupContent(14, "<span class=\"mx-band-word\">Online</span>\r\n        ");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "mx-band-verb");
            builder.AddContent(17, OfflineSittingWording.ReturnOffered(closesAt, DateTimeOffset.UtcNow));
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n        <span class=\"mx-band-gap\"></span>\r\n        ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "mx-band-action");
            // The button's click runs the flow's ReturnNowAsync through an EventCallback bound to
            // this component, so the renderer awaits the task and renders again afterwards.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Offline.ReturnNowAsync));
            builder.AddContent(23, "Sign in now");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized() => Offline.Changed += OnChanged;

    /// <summary>
    /// Changed may be raised off the renderer's context, so InvokeAsync marshals the redraw onto
    /// it. The returned task is discarded.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes the same handler added in OnInitialized so the flow stops calling into a disposed
    /// component.
    /// </summary>
    public void Dispose() => Offline.Changed -= OnChanged;
}
