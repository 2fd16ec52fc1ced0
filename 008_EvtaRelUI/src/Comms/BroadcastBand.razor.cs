/*
 * Shows one broadcast strip from the shared BroadcastFeed, taking the first entry of Feed.Shown,
 * unless Feed.OnPage is set. Each strip offers either a read confirmation or a Hide button. On
 * start the component subscribes to the feed's Changed event and to navigation, builds a
 * PollResume whose callback force-reloads the feed, then force-loads the feed once itself. Each
 * navigation starts PollTurns.BroadcastsAsync without awaiting it, and feed changes re-render
 * through InvokeAsync. Dispose undoes both subscriptions and releases the PollResume.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Comms;

/// <summary>The broadcast that is showing now, above the surface it arrived on.</summary>
public partial class BroadcastBand : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only to pass into LevelZero.IsOn when the PollResume is built.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IConnectionState Connection { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private BroadcastFeed Feed { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// _busy disables the confirm button while a confirmation is in flight. _problem holds the text
    /// returned by the last confirmation and stays under the band until a later one returns null.
    /// _resume is kept so Dispose can release it.
    /// </summary>
    private bool _busy; private PollResume? _resume; private string? _problem;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders while Feed.OnPage is true, or when Shown is null or empty.
        if (!Feed.OnPage)
        {
            var shown = Feed.Shown;
            if (shown is { Count: > 0 })
            {
                var b = shown[0];

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "cm-band");
                __builder.AddAttribute(2, "role", "region");
                __builder.AddAttribute(3, "aria-label", "Broadcast");

                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "cm-band-i");
                __builder.AddAttribute(6, "aria-hidden", "true");

                __builder.OpenComponent<DsStrokeIcon>(7);
                __builder.AddComponentParameter(8, "Kind", "bell");
                __builder.AddComponentParameter(9, "Size", "15");
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.AddMarkupContent(10, "\r\n        ");

                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "cm-band-t");

                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "cm-bcard-h");
                __builder.AddContent(15, b.Title);
                __builder.CloseElement();

                __builder.AddMarkupContent(16, "\r\n            ");

                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "cm-bcard-b");
                __builder.AddContent(19, b.Body);
                __builder.CloseElement();

                __builder.AddMarkupContent(20, "\r\n            ");

                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "cm-k");
                __builder.AddContent(23, b.By);
                __builder.AddMarkupContent(24, " · ");
                __builder.AddContent(25, CommsCentreRules.Day(b.FromDate));
                // Counts the broadcasts queued behind the one shown: with three in Shown this
                // reads " · 2 more after this", and with one it adds an empty string.
                __builder.AddContent(26, (shown.Count > 1 ? $" · {shown.Count - 1:N0} more after this" : ""));
                __builder.CloseElement();

                var __currentProblem = _problem;
                if (__currentProblem != null)
                {
                    __builder.OpenElement(27, "span");
                    __builder.AddAttribute(28, "class", "cm-warn");
                    __builder.AddAttribute(29, "role", "alert");
                    __builder.AddContent(30, __currentProblem);
                    __builder.CloseElement();
                }

                __builder.CloseElement();

                // A broadcast that needs a read confirmation gets no Hide button, so it can leave
                // the band only through ConfirmAsync. Any other broadcast is dismissed by
                // Feed.Hide, which is called without the API client.
                if (b.ConfirmRead)
                {
                    __builder.OpenElement(31, "button");
                    __builder.AddAttribute(32, "type", "button");
                    __builder.AddAttribute(33, "class", "cm-bcard-ok");
                    __builder.AddAttribute(34, "disabled", (bool)(_busy));
                    __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmAsync(b.Id)));
                    __builder.AddContent(36, "I have read this");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(37, "button");
                    __builder.AddAttribute(38, "type", "button");
                    __builder.AddAttribute(39, "class", "cm-band-hide");
                    __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Feed.Hide(b.Id)));
                    __builder.AddContent(41, "Hide");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        Feed.Changed += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
        _resume = new PollResume(Connection, LevelZero.IsOn(Provider), () => Feed.LoadAsync(Api, force: true));
        await Feed.LoadAsync(Api, force: true);
    }

    public void Dispose()
    {
        _resume?.Dispose();
        Feed.Changed -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    /// <summary>
    /// Feed events may arrive off the renderer's context, so StateHasChanged is marshalled through
    /// InvokeAsync and the returned task is discarded.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Every navigation starts a broadcast poll and discards the task, so the handler never waits
    /// on the API.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        => _ = PollTurns.BroadcastsAsync(Connection, Feed, Api);

    /// <summary>
    /// Setting _busy before the await lets Blazor's re-render at the first await show the button
    /// disabled. A null result clears an earlier problem, and the event callback re-renders again
    /// once the task finishes.
    /// </summary>
    private async Task ConfirmAsync(int id)
    {
        _busy = true;
        _problem = await Feed.ConfirmAsync(Api, id);
        _busy = false;
    }
}
