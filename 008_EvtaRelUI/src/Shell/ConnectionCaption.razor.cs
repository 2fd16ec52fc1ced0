/*
 * Renders the connection caption in the bottom bar from two sources, checked in order. An offline
 * sitting that is not Dormant wins outright: it shows Offline, with its age wording as the title
 * and as the screen-reader text. Otherwise, when connection screens are on,
 * ConnectionCaptionRules.For builds a caption from status, side and the planned outage words; a
 * null caption, or screens being off, renders nothing. The component re-renders through OnChanged
 * whenever a subscribed source raises Changed.
 */
using System;
using Raldalio.Client.Offline;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The connection bandage: one small words caption in the shell's bottom bar,
/// with Try now as button text after it. It is lit only when something is
/// wrong; the rest of the answer rides its title and a screen-reader line.
/// </summary>
public partial class ConnectionCaption : ComponentBase, IDisposable
{
    [Inject] private IOfflineSitting Sitting { get; set; } = null!;
    [Inject] private PlannedOutage Planned { get; set; } = null!;
    [Inject] private TryNowGate TryNow { get; set; } = null!;
    [Inject] private ConnectionScreens Screens { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    /// <summary>
    /// Whether Try now sits beside the words.
    /// </summary>
    [Parameter] public bool WithTryNow { get; set; } = true;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 10 belong to this offline branch and 11 onward to the caption
        // branch. The two never render together, because this branch returns.
        if (Sitting.Phase != OfflineSittingPhase.Dormant)
        {
            // When there is no AsOf snapshot, the wording receives a null build time.
            var words = SittingShellWording.Caption(Sitting.AsOf?.BuiltAtUtc, DateTimeOffset.UtcNow);
            builder.OpenElement(0, "span"); builder.AddAttribute(1, "class", "cx");
            builder.AddAttribute(2, "data-state", "down");
            builder.OpenElement(3, "b"); builder.AddAttribute(4, "class", "cx-key");
            builder.AddAttribute(5, "title", words); builder.AddContent(6, "Offline"); builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "span"); builder.AddAttribute(9, "class", "ds-sr");
            builder.AddContent(10, words); builder.CloseElement();
            builder.CloseElement();
            return;
        }
        if (Screens.On)
        {
            var caption = ConnectionCaptionRules.For(Connection.Status, Connection.Side, Planned.CaptionWords);
            if (caption is not null)
            {
                builder.OpenElement(11, "span"); builder.AddAttribute(12, "class", "cx");
                // A caption that offers Try now is marked down; any other caption is marked slow.
                builder.AddAttribute(13, "data-state", caption.OffersTryNow ? "down" : "slow");
                builder.OpenElement(14, "b"); builder.AddAttribute(15, "class", "cx-key");
                builder.AddAttribute(16, "title", ConnectionCaptionRules.Line(caption));
                builder.AddContent(17, caption.KeyWord); builder.CloseElement();
                if (caption.Detail.Length > 0)
                { builder.OpenElement(18, "span"); builder.AddAttribute(19, "class", "ds-sr");
                  builder.AddContent(20, caption.Detail); builder.CloseElement(); }
                // Try now needs both the rule offering it and WithTryNow, which defaults to true.
                if (caption.OffersTryNow && WithTryNow)
                {
                    // While a check runs, the button stays in the tree and keeps its click
                    // handler. It gains data-checking and aria-disabled, and its text reads
                    // Checking….
                    var checking = TryNow.IsChecking;
                    builder.AddMarkupContent(21,
                        "<span class=\"cx-sep\" aria-hidden=\"true\">·</span>");
                    builder.OpenElement(22, "button"); builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "class", "cx-try");
                    builder.AddAttribute(25, "data-checking", checking ? "1" : null);
                    builder.AddAttribute(26, "aria-disabled", checking ? "true" : null);
                    builder.AddAttribute(27, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, TryNow.TryAsync));
                    builder.AddContent(28, checking ? "Checking…" : "Try now");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
    }

    protected override void OnInitialized()
    {
        Sitting.Changed += OnChanged;
        // When screens are off only the sitting is watched, because the offline branch renders
        // whether or not Screens.On is set.
        if (!Screens.On) return;
        Connection.Changed += OnChanged;
        TryNow.Changed += OnChanged;
        Planned.Changed += OnChanged;
    }

    /// <summary>
    /// InvokeAsync puts the re-render on the component's dispatcher, so a Changed event raised off
    /// that context still renders there.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Dispose removes all four handlers without checking Screens.On, even though OnInitialized
    /// added three of them only when it was on.
    /// </summary>
    public void Dispose()
    {
        Sitting.Changed -= OnChanged;
        Connection.Changed -= OnChanged;
        TryNow.Changed -= OnChanged;
        Planned.Changed -= OnChanged;
    }
}
