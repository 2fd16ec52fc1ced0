using Raldalio.Application.DTOs.Geocoding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>An address box that only accepts what the search offers.</b> This control's job is to keep the text and
/// the picked offer from drifting apart. Typing after a pick clears the pick: <see cref="ValueChanged"/> reports
/// null, and the box asks for an address from the list again. <see cref="TextChanged"/> reports every edit.
/// </summary>
public class DsAddressPicker : ComponentBase, IDisposable
{
    /// <summary>The picked address. Picking from the menu puts the offer's display address here and notifies the
    /// parent with it through <see cref="ValueChanged"/>.</summary>
    [Parameter] public string? Value { get; set; }
    /// <summary>Reports a pick with its address, and null when typing undoes a pick.</summary>
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    /// <summary>Offers for the text typed so far — the caller's address search.
    /// The control debounces (300 ms), ignores queries under three characters and shows at most six offers.</summary>
    [Parameter] public Func<string, Task<List<AddressSuggestionDto>>>? Search { get; set; }
    /// <summary>Fires on every edit with the raw text.</summary>
    [Parameter] public EventCallback<string?> TextChanged { get; set; }
    /// <summary>The input's element id, so an error summary can focus it.</summary>
    [Parameter] public string? Id { get; set; }
    /// <summary>The box's accessible name, when the field's own label is rendered elsewhere.</summary>
    [Parameter] public string? AriaLabel { get; set; }
    /// <summary>The box's placeholder. Left unset it reads "Start typing an address".</summary>
    [Parameter] public string Placeholder { get; set; } = "Start typing an address";
    /// <summary>Disabled, for a box that cannot be filled in here.</summary>
    [Parameter] public bool Disabled { get; set; }

    private string _text = "";
    private bool _picked;
    private bool _looking;
    private bool _searched;
    private List<AddressSuggestionDto> _suggestions = [];
    private CancellationTokenSource? _debounce;
    private string? _seen;

    /// <summary>
    /// The box is not flagged as unpicked while a lookup is running, so the error does not flash
    /// during a search.
    /// </summary>
    private bool Unpicked => !_picked && _text.Trim().Length > 0 && !_looking;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "ds-addr");
        __builder.OpenElement(2, "input");
        __builder.AddAttribute(3, "class", "ds-input");
        __builder.AddAttribute(4, "type", "text");
        __builder.AddAttribute(5, "id", Id);
        __builder.AddAttribute(6, "aria-label", AriaLabel);
        __builder.AddAttribute(7, "value", _text);
        __builder.AddAttribute(8, "placeholder", Placeholder);
        __builder.AddAttribute(9, "autocomplete", "off");
        __builder.AddAttribute(10, "disabled", Disabled);
        __builder.AddAttribute(11, "aria-autocomplete", "list");
        __builder.AddAttribute(12, "aria-expanded", _suggestions.Count > 0 ? "true" : "false");
        __builder.AddAttribute(13, "aria-invalid", Unpicked ? "true" : null);
        __builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TypedAsync(e.Value?.ToString())));
        __builder.CloseElement();
        if (_suggestions.Count > 0)
        {
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "ds-addr-list");
            __builder.AddAttribute(17, "role", "group");
            __builder.AddAttribute(18, "aria-label", "Addresses found");
            foreach (AddressSuggestionDto suggestion in _suggestions)
            {
                AddressSuggestionDto pick = suggestion;
                __builder.OpenElement(19, "button");
                __builder.AddAttribute(20, "type", "button");
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(pick)));
                __builder.AddContent(22, pick.DisplayAddress);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        if (_looking)
        {
            __builder.AddMarkupContent(23, "<span class=\"ds-addr-note\" role=\"status\">Looking the address up…</span>");
        }
        else if (_searched && _suggestions.Count == 0 && !_picked)
        {
            __builder.AddMarkupContent(24, "<span class=\"ds-addr-note\" data-tone=\"bad\" role=\"status\">No address found. Try the street and suburb on their own.</span>");
        }
        else if (Unpicked)
        {
            __builder.AddMarkupContent(25, "<span class=\"ds-addr-note\" data-tone=\"bad\">Pick the address from the list so it is on the map.</span>");
        }
        __builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The control only resets when the parent sends a value it has not seen. Otherwise a
        // re-render would wipe the text being typed.
        if (Value == _seen)
        {
            return;
        }
        _seen = Value;
        _text = Value ?? "";
        // A non-empty value from the parent counts as picked; null or empty leaves the box
        // unpicked.
        _picked = !string.IsNullOrEmpty(Value);
    }

    private async Task TypedAsync(string? text)
    {
        _text = text ?? "";
        _searched = false;
        await TextChanged.InvokeAsync(_text);
        // The first edit after a pick drops it. _seen is reset to null so that, when the parent
        // echoes the null back, the text just typed is kept.
        if (_picked)
        {
            _picked = false;
            _seen = null;
            await ValueChanged.InvokeAsync(null);
        }

        // Any pending search is cancelled, whether or not a new one starts.
        _debounce?.Cancel();
        string query = _text.Trim();
        // Under three characters, or with no search given, the offers are cleared and no lookup
        // runs.
        if (query.Length < 3 || Search is null)
        {
            _suggestions = [];
            return;
        }

        // Each call owns its token, so only the newest edit's search can land.
        CancellationTokenSource cts = _debounce = new CancellationTokenSource();
        try
        {
            await Task.Delay(300, cts.Token);
            _looking = true;
            StateHasChanged();
            List<AddressSuggestionDto> found = await Search(query);
            // A search superseded while it was running is discarded, even if it finished.
            if (cts.IsCancellationRequested)
            {
                return;
            }
            // At most six offers are kept, whatever the search returns.
            _suggestions = [.. found.Take(6)];
            _searched = true;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception)
        {
            // A failed search clears the offers and leaves _searched false, so the "No address
            // found" note is not shown.
            _suggestions = [];
        }
        finally
        {
            // Only the newest call clears the looking flag. An older call finishing late must not
            // hide the newer lookup's note.
            if (ReferenceEquals(_debounce, cts))
            {
                _looking = false;
            }
        }
    }

    private async Task PickAsync(AddressSuggestionDto pick)
    {
        // Cancelling stops a pending search from overwriting the pick with fresh offers.
        _debounce?.Cancel();
        _text = pick.DisplayAddress;
        _picked = true;
        _looking = false;
        _searched = false;
        _suggestions = [];
        // Recording the pick as seen stops the parent's echo of this value from resetting the box.
        _seen = pick.DisplayAddress;
        await ValueChanged.InvokeAsync(pick.DisplayAddress);
    }

    /// <summary>
    /// Disposal cancels a pending debounce so that no search runs after the control is gone.
    /// </summary>
    public void Dispose() => _debounce?.Cancel();
}
