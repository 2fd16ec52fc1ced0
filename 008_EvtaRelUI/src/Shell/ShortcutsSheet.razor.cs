using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>The keyboard-shortcuts sheet.
/// A centred card over a scrim, and a <see cref="SurfaceBehind"/> surface: keys hold, a
/// drag keeps the rectangle selectable, the scroll escapes into the page.
/// Opened by <c>Ctrl+/</c> (<see cref="GlobalShortcuts"/>). The entries and their
/// predicates live in <see cref="Shortcuts"/> — the sheet owns none; a shortcut appears
/// here exactly when it also fires. The close control is the <c>Esc</c> keycap.</summary>
public class ShortcutsSheet : ComponentBase, IAsyncDisposable
{
    private bool _open;
    private bool _focusWanted;
    private ElementReference _panel;
    private SurfaceOpener? _opener;
    private bool _shown;

    private IJSObjectReference? _module;
    private IJSObjectReference? _hold;
    private DotNetObjectReference<ShortcutsSheet>? _self;

    [Inject] private IJSRuntime Js { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing at all is rendered while closed, so the panel reference and its hold only exist
        // between an open and the close that follows it.
        if (!_open) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sk-scrim");
        // A click on the scrim closes the sheet, and it is also how the sheet gets closed when the
        // JS hold could not be set up.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sk");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", "true");
        builder.AddAttribute(7, "aria-labelledby", "sk-title");
        builder.AddAttribute(8, "tabindex", "-1");
        builder.AddElementReferenceCapture(9, panel => _panel = panel);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sk-head");
        builder.AddMarkupContent(12, "<span class=\"sk-title\" id=\"sk-title\">Keyboard shortcuts</span>");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "sk-esc");
        builder.AddAttribute(16, "title", "Close (Esc)");
        builder.AddAttribute(17, "aria-label", "Close");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(19, "Esc");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "sk-body");
        builder.AddAttribute(23, "tabindex", "0");
        builder.AddAttribute(24, "role", "region");
        builder.AddAttribute(25, "aria-labelledby", "sk-title");
        // Each group heading is written before its rows are filtered, so a group whose shortcuts
        // all fail the predicate still shows an empty section.
        foreach (var group in Shortcuts.Groups)
        {
            builder.OpenElement(26, "section");
            builder.AddAttribute(27, "class", "sk-group");
            builder.OpenElement(28, "h2");
            builder.AddAttribute(29, "class", "sk-gname");
            builder.AddContent(30, group);
            builder.CloseElement();

            // With no Has delegate every need is refused, so only shortcuts that need nothing are
            // listed.
            var has = Has ?? Nothing;
            foreach (var shortcut in Shortcuts.For(has).Where(s => s.Group == group))
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "sk-row");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "sk-keys");
                builder.AddAttribute(35, "aria-label", shortcut.Display);
                // Display is split on spaces, and a lone "/" token becomes the word "or" between
                // keycaps, so "Ctrl+K / Ctrl+P" renders as two keycaps joined by "or".
                foreach (var token in Tokens(shortcut.Display))
                {
                    if (token == "/")
                    {
                        builder.AddMarkupContent(36, "<span class=\"sk-or\" aria-hidden=\"true\">or</span>");
                    }
                    else
                    {
                        builder.OpenElement(37, "kbd");
                        builder.AddAttribute(38, "aria-hidden", "true");
                        builder.AddContent(39, token);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "sk-label");
                builder.AddContent(43, shortcut.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The shell's feasibility test — the same delegate
    /// <see cref="GlobalShortcuts"/> opens this sheet against, so the room lists nothing
    /// it refuses.</summary>
    [Parameter] public Func<string, bool>? Has { get; set; }

    private static bool Nothing(string need) => false;

    /// <summary>True while the sheet is showing.</summary>
    public bool IsOpen => _open;

    /// <summary>Open it when closed, close it when open — <c>Ctrl+/</c>'s one job.</summary>
    public void Toggle()
    {
        _open = !_open;
        // Focus is wanted only on an open; a toggle to closed clears it, so OnAfterRenderAsync
        // goes down its release branch instead.
        _focusWanted = _open;
        StateHasChanged();
    }

    /// <summary>Close — the <c>Esc</c> keycap, and a second answer from
    /// <see cref="SurfaceBehind"/> if the page's key gate refused it first.</summary>
    public void Close()
    {
        // A second close, such as the Esc callback arriving after the keycap already closed it,
        // does nothing and causes no extra render.
        if (!_open) return;
        _open = false;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The one moment a shown sheet becomes hidden here: it was keeping the focus from
        // the moment it opened, and the close hands it back.
        if (!_open && _shown)
        {
            _shown = false;
            await ReleaseAsync();
            if (_opener is not null)
                await _opener.ClosedAsync(".pal .pal-input", ".ds-rail-account");
            return;
        }

        // This runs only on the render right after an open, not on every later render while the
        // sheet stays open.
        if (!_focusWanted) return;
        _focusWanted = false;
        _shown = true;

        _opener ??= new(Js);
        await _opener.OpenedAsync();

        // Keyboard focus goes to the panel so Tab starts inside and Esc is heard; a mouse
        // open leaves it there too, where the scroll hotspot already has it.
        try { await _panel.FocusAsync(preventScroll: true); } catch { }
        await HoldAsync();
    }

    private async Task HoldAsync()
    {
        try
        {
            // Any earlier hold is released first, so there is never more than one live hold for
            // this sheet.
            await ReleaseAsync();
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import",
                "./_content/EvtaRel.UI/shell.js");
            // The .NET reference is created once and reused for every hold, and it is disposed
            // only in DisposeAsync.
            _self ??= DotNetObjectReference.Create(this);
            _hold = await _module.InvokeAsync<IJSObjectReference>(
                "holdSurface", _panel, _self);
        }
        catch (JSException)
        {
            // No hold: the sheet still works; clicking outside closes it instead.
        }
        catch (JSDisconnectedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    private async Task ReleaseAsync()
    {
        // The field is cleared before anything is awaited, so a release that overlaps this one
        // finds null and does not dispose the same hold a second time.
        var hold = _hold;
        _hold = null;
        if (hold is null) return;
        try
        {
            await hold.InvokeVoidAsync("dispose");
            await hold.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary><c>holdSurface</c>'s <c>Esc</c> callback — scoped to this sheet by the
    /// hold's teardown, so it can never close a surface that was not listening.</summary>
    [JSInvokable]
    public Task CloseFromKey() => InvokeAsync(Close);

    public async ValueTask DisposeAsync()
    {
        // The hold is released before the .NET reference is disposed, so JS is left with no
        // callback pointing at a disposed object.
        await ReleaseAsync();
        _self?.Dispose();
        try { if (_module is not null) await _module.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        if (_opener is not null) await _opener.DisposeAsync();
    }

    private static IEnumerable<string> Tokens(string display) =>
        display.Split(' ', StringSplitOptions.RemoveEmptyEntries);
}
