/*
 * Shows one access code of a place as a chip, masked until the user asks to see it. Pressing Show
 * fetches the code through the API client, keeps it in _code and starts a countdown. When the
 * countdown runs out after ShownFor, the code is cleared. Hide, a later reveal, or disposal
 * cancels the pending countdown. _code decides what renders: the masked or plain value, the
 * data-shown flag, and whether the Show or Hide button appears. _busy and _failure cover the fetch
 * in progress and its last error.
 */
using EvtaRel.UI.Components;
using Raldalio.Client;
using Raldalio.Application.DTOs.MeetingPlaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A place's access code, hidden until asked for, with who saw it recorded.
/// </summary>
/// <remarks>
/// The code is fetched from the service only when shown, and hidden again after a little while.
/// </remarks>
public class AccessCodeChip : ComponentBase, IDisposable
{
    /// <summary>The place the code belongs to.</summary>
    [Parameter, EditorRequired] public int PlaceId { get; set; }

    /// <summary>The code as the place holds it, the word and where it is.</summary>
    [Parameter, EditorRequired]
    public MeetingPlaceAccessCodeDto Code { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>How long a code stays on show before it is gone again.</summary>
    public static readonly TimeSpan ShownFor = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Null while the code is hidden; the plain code once it has been fetched.
    /// </summary>
    private string? _code;
    /// <summary>
    /// Message of the last failed fetch, cleared each time Show is pressed again.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// True only while a fetch is awaited; it disables the Show button and turns away repeated
    /// clicks.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Source for the current countdown; each reveal replaces it, so only the newest countdown can
    /// clear the code.
    /// </summary>
    private CancellationTokenSource? _timer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "acc-chip");
        builder.AddAttribute(2, "data-shown", _code is null ? "0" : "1");

        builder.OpenElement(3, "b");
        builder.AddContent(4, Code.KindLabel);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "acc-val");
        builder.AddAttribute(8, "aria-live", "polite");
        // While hidden, the value is masked; aria-live lets screen readers announce the code when
        // it replaces the mask.
        builder.AddContent(9, _code ?? "••••");
        builder.CloseElement();

        // A null or empty location renders no span.
        if (Code.WhereItIs is { Length: > 0 } where)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "acc-where");
            builder.AddContent(12, where);
            builder.CloseElement();
        }

        // Only one button renders: Show while hidden, Hide while the code is on show.
        if (_code is null)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "acc-show");
            builder.AddAttribute(16, "disabled", _busy);
            builder.AddAttribute(17, "title", "Show this code. Who saw it is recorded on the person's History.");
            builder.AddAttribute(18, "aria-label", "Show the " + Code.KindLabel.ToLowerInvariant() + " code");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAsync));
            builder.AddContent(20, "Show");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "acc-show");
            builder.AddAttribute(24, "aria-label", "Hide the " + Code.KindLabel.ToLowerInvariant() + " code");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
            builder.AddContent(26, "Hide");
            builder.CloseElement();
        }

        if (_failure is { } failure)
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "acc-fail");
            builder.AddAttribute(29, "role", "alert");
            builder.AddContent(30, failure);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Because the callback is bound to this component, Blazor re-renders it when the handler first
    /// yields, showing the disabled button, and again when the task ends, showing the code or the
    /// failure.
    /// </summary>
    private async Task ShowAsync()
    {
        if (_busy) return;
        _busy = true;
        _failure = null;
        try
        {
            // On failure _code stays null, so the chip remains masked and the Show button comes
            // back.
            _code = await Api.RevealAccessCodeAsync(PlaceId, Code.Id);
            StartTimer();
        }
        catch (Exception ex)
        {
            _failure = ex.Message;
        }
        finally
        {
            // Resets the flag on both outcomes, so a failed fetch can be tried again.
            _busy = false;
        }
    }

    private void Hide()
    {
        // Cancelling makes a pending countdown return without touching _code.
        _timer?.Cancel();
        _code = null;
    }

    private void StartTimer()
    {
        // For example, showing, hiding after 10 seconds and showing again at 15 seconds keeps the
        // code up until 45 seconds, not 30.
        _timer?.Cancel();
        _timer = new CancellationTokenSource();
        var token = _timer.Token;

        // The continuation runs whether the delay finishes or is cancelled, so it checks
        // IsCanceled itself.
        _ = Task.Delay(ShownFor, token).ContinueWith(async t =>
        {
            if (t.IsCanceled) return; // hidden or showing again already
            // This runs on a pool thread outside any UI event, so the render has to be requested
            // and marshalled through InvokeAsync.
            _code = null;
            await InvokeAsync(StateHasChanged);
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Cancelling here stops a running countdown from re-rendering a component that is already
    /// gone.
    /// </summary>
    public void Dispose()
    {
        _timer?.Cancel();
        _code = null;
    }
}
