/*
 * Runs an address field with autocomplete. Each keystroke goes through Typed, which gives up any
 * earlier pick and cancels the lookup still waiting. After a 300 ms pause it asks the API client
 * for suggestions. Pick or UseTyped then fixes the value and reports it through Changed. All
 * methods share _text, _picked, _suggestions, _notFound and _looking, and the render shows one
 * message from them. _seen holds the last value reported so that OnParametersSet does not
 * overwrite the words when the parent passes that value back.
 */
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// <para>An address field. The person types free text and, as they do, the addresses
/// the map finds appear beneath it; to put the place on the map they must choose one of
/// those. Where it is allowed and no address is found, the words can be used as typed.
/// <see cref="Value"/> is the address chosen, and null until then.</para>
/// </summary>
public class FormAddressInput : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The address chosen, or null until one is.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>The id of the label naming the field.</summary>
    [Parameter] public string? LabelId { get; set; }

    /// <summary>Called when an address is chosen, with it, and with null when the choice is moved from.</summary>
    [Parameter] public EventCallback<string?> Changed { get; set; }

    /// <summary>
    /// True where an address the map cannot find may still be taken as typed.
    /// </summary>
    [Parameter] public bool TypedWhenNotFound { get; set; }

    private string _text = "";
    private List<AddressSuggestionDto> _suggestions = [];
    private bool _notFound;
    private bool _picked;
    private bool _looking;
    private CancellationTokenSource? _debounce;

    /// <summary>The value the field last took, so the page telling it of the same is not undone by it.</summary>
    private string? _seen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "fm-addr");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "fm-in");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "aria-labelledby", LabelId);
        builder.AddAttribute(6, "value", _text);
        builder.AddAttribute(7, "placeholder", "Start typing an address");
        builder.AddAttribute(8, "autocomplete", "off");
        builder.AddAttribute(9, "aria-autocomplete", "list");
        // This tracks the same count that decides whether the list below is drawn, so it is "true"
        // only while buttons are shown.
        builder.AddAttribute(10, "aria-expanded", _suggestions.Count > 0 ? "true" : "false");
        builder.AddAttribute(11, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(e.Value?.ToString())));
        builder.CloseElement();

        if (_suggestions.Count > 0)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "fm-addr-list");
            builder.AddAttribute(14, "role", "group");
            builder.AddAttribute(15, "aria-label", "Addresses found");
            foreach (var suggestion in _suggestions)
            {
                // Each button's click handler captures the suggestion of its own row, and Pick
                // reports that row's DisplayAddress.
                var pick = suggestion;
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(pick)));
                builder.AddContent(19, pick.DisplayAddress);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Only one message shows, tested in this order: the lookup in flight, then the offer to
        // use the words as typed, then the warning to pick. Empty or blank text shows none of
        // them.
        if (_looking)
        {
            builder.AddMarkupContent(20, "<span class=\"fm-k\">Looking the address up…</span>");
        }
        else if (TypedWhenNotFound && _notFound && _text.Trim().Length > 0 && !_picked)
        {
            builder.AddMarkupContent(21, "<span class=\"fm-k\" role=\"status\">No address was found on the map.</span> ");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "fm-lnk");
            builder.AddAttribute(25, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, UseTyped));
            builder.AddContent(26, "Use the words as typed");
            builder.CloseElement();
        }
        else if (_text.Trim().Length > 0 && !_picked)
        {
            builder.AddMarkupContent(27, "<span class=\"fm-k\" data-tone=\"bad\">Pick the address from the list so it is on the map.</span>");
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // If the person types after a pick, Typed sets _seen to null and reports null. The parent
        // then sends null back, which matches _seen, so the words just typed are not wiped.
        if (Value == _seen)
        {
            return; // the parent echoing back what this field has just reported
        }

        _seen = Value;
        // A null or empty Value from the parent leaves the words and the picked state as they are.
        // Only a non-empty one replaces the text and counts as chosen.
        if (Value is { Length: > 0 } chosen)
        {
            _text = chosen;
            _picked = true;
        }
    }

    /// <summary>
    /// The words changed. A picked address is given up the moment the words move away from
    /// it; what is typed is looked up, a beat at a time, and the addresses shown.
    /// </summary>
    private async Task Typed(string? text)
    {
        _text = text ?? "";
        _notFound = false;

        // Null is reported once per move away from a pick, because _picked is cleared here.
        if (_picked)
        {
            _picked = false;
            _seen = null;
            await Changed.InvokeAsync(null);
        }

        _debounce?.Cancel();

        var query = _text.Trim();
        // For example, "ab " trims to "ab", which is two characters, so no lookup runs. The cancel
        // above has already stopped any pending one, and its finally clears _looking because
        // _debounce still points at it.
        if (query.Length < 3)
        {
            _suggestions = [];
            return;
        }

        // Every call owns its own source, and _debounce always points at the newest.
        var cts = _debounce = new CancellationTokenSource();
        try
        {
            // A newer keystroke cancels this delay and lands in the OperationCanceledException
            // catch. Only a pause of 300 ms therefore sends a request.
            await Task.Delay(300, cts.Token);
            _looking = true;
            StateHasChanged();

            // The request gets no token and runs to its end. The check below drops its result if
            // newer typing or a pick came in meanwhile.
            var found = await Api.GeocodeAutocompleteAsync(query);
            if (cts.IsCancellationRequested)
            {
                return; // something newer has since been typed
            }

            _suggestions = found;
            _notFound = found.Count == 0;
        }
        catch (OperationCanceledException)
        {
            // typed on before it came back
        }
        catch (Exception)
        {
            // The lookup failing is treated as nothing found.
            _suggestions = [];
            _notFound = true;
        }
        finally
        {
            // Only the newest lookup may clear the indicator. An older one finishing late must not
            // hide the message for one still running.
            if (ReferenceEquals(_debounce, cts))
            {
                _looking = false;
            }
        }
    }

    /// <summary>Takes the address chosen from those found.</summary>
    private async Task Pick(AddressSuggestionDto pick)
    {
        // Cancelling makes a lookup still in flight drop its result instead of reopening the list
        // after the choice.
        _debounce?.Cancel();
        _text = pick.DisplayAddress;
        _picked = true;
        _looking = false;
        _suggestions = [];
        // This is set before Changed runs, so the parent echoing the address back is ignored.
        _seen = pick.DisplayAddress;
        await Changed.InvokeAsync(pick.DisplayAddress);
    }

    /// <summary>
    /// Takes what is typed as the address, where the map cannot find one and that is
    /// acceptable.
    /// </summary>
    private async Task UseTyped()
    {
        _debounce?.Cancel();
        // The trimmed words are what is shown and reported.
        _text = _text.Trim();
        _picked = true;
        _notFound = false;
        _seen = _text;
        await Changed.InvokeAsync(_text);
    }

    public void Dispose()
    {
        // A waiting delay stops, and a request already sent has its result dropped by the
        // cancellation check.
        _debounce?.Cancel();
    }
}
