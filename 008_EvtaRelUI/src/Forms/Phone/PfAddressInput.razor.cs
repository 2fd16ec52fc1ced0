using Microsoft.AspNetCore.Components;

using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Client;

namespace EvtaRel.UI.Forms.Phone;

public partial class PfAddressInput : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; }

    private string _text = "";
    private bool _notFound;
    private bool _picked;
    private bool _looking;
    private List<AddressSuggestionDto> _suggestions = [];
    private CancellationTokenSource _debounce;

    /// <summary>
    /// The address the page holds. When the page sets a value other than the last one seen, the
    /// line shows it as picked.
    /// </summary>
    [Parameter] public string Value { get; set; }

    [Parameter] public string InputId { get; set; }
    [Parameter] public string LabelledBy { get; set; }
    [Parameter] public string DescribedBy { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Raised with the address once the member has picked one from the list, and also when they
    /// take the words as typed. Picking again raises it again with the new address. Changing the
    /// line after a pick raises it with null, so the old address is not kept behind new words.
    /// </summary>
    [Parameter] public EventCallback<string> Changed { get; set; }

    /// <summary>
    /// Whether the member may use the words as typed when no address is found.
    /// </summary>
    [Parameter] public bool TypedWhenNotFound { get; set; }

    /// <summary>
    /// The last value seen from the page or raised by the component itself: a Value that differs
    /// from it comes from the page and is put in the line.
    /// </summary>
    private string _seen;

    protected override void OnParametersSet()
    {
        // A re-render with the value already seen, including one the component raised itself,
        // leaves the typed words alone.
        if (Value == _seen)
            return;

        _seen = Value;

        // A null or empty value from the page does not clear the line; only a non-empty one
        // replaces it.
        if (!string.IsNullOrEmpty(Value))
        {
            _text = Value;
            _picked = true;
        }
    }

    /// <summary>
    /// The member is typing: a pick is forgotten (and raised as null), and once three characters
    /// are there the lookup is asked after a short pause; an answer to words since changed is
    /// dropped.
    /// </summary>
    private async Task Typed (string text)
    {
        _text = text ?? "";
        _notFound = false;

        if (_picked)
        {
            _picked = false;
            // Clearing what was seen lets the page hand back the same address later and have it
            // shown as picked again.
            _seen = null;

            await Changed.InvokeAsync(null);
        }

        _debounce?.Cancel();

        string query = _text.Trim();

        // Under three trimmed characters no lookup runs; the pending one is already cancelled, and
        // old suggestions are cleared.
        if (query.Length < 3)
        {
            _suggestions = [];
            return;
        }

        // Each keystroke gets its own source, kept locally so this call checks its own token even
        // after the field moves on to a newer one.
        CancellationTokenSource cts = _debounce = new CancellationTokenSource();

        try
        {
            // The 300 ms pause throws when a newer keystroke cancels it, so only the last pause in
            // a burst reaches the lookup.
            await Task.Delay(300, cts.Token);

            _looking = true;
            StateHasChanged();

            List<AddressSuggestionDto> suggestions = await Api.GeocodeAutocompleteAsync(query);

            // The answer can arrive after newer typing, a pick or disposal; the cancelled source
            // marks it as stale, so it must not replace the newer suggestions.
            if (cts.IsCancellationRequested)
                return;

            _suggestions = suggestions;
            _notFound = suggestions.Count == 0;
        }
        catch (OperationCanceledException)
        {
            // The member typed on; the newer lookup carries the line on.
        }
        catch (Exception)
        {
            // The lookup is not there right now: no candidates, and the words can be taken as
            // typed.
            _suggestions = [];
            // A failed lookup counts as not found, so taking the typed words stays possible.
            _notFound = true;
        }
        finally
        {
            // Only the newest lookup clears the flag; an older one that was cancelled or overtaken
            // would otherwise hide the status of the lookup still running.
            if (ReferenceEquals(_debounce, cts))
                _looking = false;
        }
    }

    /// <summary>
    /// The member picked an address: the line holds it and it is sent on.
    /// </summary>
    private async Task Pick (AddressSuggestionDto pick)
    {
        _debounce?.Cancel();

        _text = pick.DisplayAddress;
        _picked = true;
        _looking = false;
        _suggestions = [];

        // The value the page is about to put back is this address: the line keeps it.
        _seen = pick.DisplayAddress;

        await Changed.InvokeAsync(pick.DisplayAddress);
    }

    /// <summary>
    /// No address was found to pick: the member's own words, trimmed, stand as the address.
    /// </summary>
    private async Task UseTyped()
    {
        _debounce?.Cancel();

        _text = _text.Trim();
        _picked = true;
        _notFound = false;

        // The value the page is about to put back is what the member has: the line keeps it.
        _seen = _text;

        await Changed.InvokeAsync(_text);
    }

    public void Dispose()
    {
        _debounce?.Cancel();
    }
}
