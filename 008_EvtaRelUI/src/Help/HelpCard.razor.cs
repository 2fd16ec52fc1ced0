using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Help;

/// <summary>
/// Help is a small card sitting in the corner. The user reads it alongside
/// the screen, pastes from it, keeps it as a little pinned note.
///
/// It moves because it gets in the way and they know best where to put it.
/// They drag it by its top edge. They DOUBLE-CLICK its top edge to put it
/// back in the corner we chose. They SIZE it by dragging any edge.
/// Neither survives a close: next time it opens in the corner at its own
/// size.
///
/// It never keeps a dimming veil, and Escape closes only it.
/// </summary>
public class HelpCard : ComponentBase, IAsyncDisposable
{
    [Inject] IJSRuntime Js { get; set; } = null!;
    [Inject] IRecordPopout Popout { get; set; } = null!;
    [Inject] HelpState Help { get; set; } = null!;

    ElementReference _card;
    bool _wasOpen;

    IJSObjectReference? _module;
    IJSObjectReference? _moving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders while closed, so _card is stale until the next opening.
        // OnAfterRenderAsync uses _wasOpen to notice that.
        if (!Help.CardOpen) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "hlp-card");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "false");
        builder.AddAttribute(4, "aria-labelledby", "hlp-card-title");
        // The key handler sits on the section, so Escape and "/" work only while focus is inside
        // the card. The negative tabindex below lets the section take that focus.
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(6, "tabindex", "-1");
        builder.AddElementReferenceCapture(7, r => _card = r);

        builder.OpenElement(8, "header");
        builder.AddAttribute(9, "class", "hlp-head");
        builder.AddAttribute(10, "title", "Drag to move Help. Double-click to put it back in the corner.");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "ds-caption-tile");
        builder.OpenComponent<DsStrokeIcon>(13);
        builder.AddComponentParameter(14, "Kind", "help");
        builder.AddComponentParameter(15, "Size", "14");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "hlp-titles");
        builder.OpenElement(18, "b");
        builder.AddAttribute(19, "class", "hlp-title");
        builder.AddAttribute(20, "id", "hlp-card-title");
        builder.AddContent(21, "Help");
        builder.CloseElement();
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "ds-caption-chip");
        builder.AddContent(24, Help.ReportsShown ? "Your reports" : Help.Screen);
        builder.CloseElement();
        builder.CloseElement();

        if (Popout.CanPopOut)
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "hlp-ic");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "title", "Pop out into its own window");
            builder.AddAttribute(29, "aria-label", "Pop out into its own window");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PopOut));
            builder.OpenComponent<DsStrokeIcon>(31);
            builder.AddComponentParameter(32, "Kind", "popout");
            builder.AddComponentParameter(33, "Size", "14");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "hlp-ic");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "title", "Close Help (Esc)");
        builder.AddAttribute(38, "aria-label", "Close Help");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Help.Close));
        builder.AddContent(40, "✕");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "hlp-body");
        if (Help.ReportsShown)
        {
            builder.OpenComponent<HelpReports>(43);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<HelpBody>(44);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized() => Help.Changed += OnChanged;

    /// <summary>
    /// Changed can fire outside the renderer's context, so the re-render goes through InvokeAsync.
    /// </summary>
    void OnChanged() => InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _wasOpen turns each close-to-open change into one setup. Later renders of an open card
        // do not focus it again or attach a second mover.
        if (Help.CardOpen && !_wasOpen)
        {
            _wasOpen = true;

            try
            {
                // Focus goes into the card so its keydown handler, and with it Escape, works at
                // once without a click.
                await _card.FocusAsync();

                // The module is imported once per component and kept across closes. Only the mover
                // is made again on each opening.
                _module ??= await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/help-card.js");

                // Any mover from an earlier opening is released first, so only one ever watches
                // the card.
                await LetGoAsync();
                _moving = await _module.InvokeAsync<IJSObjectReference>("movable", _card);
            }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException)
            {
                // Without it, the card still shows. It just cannot be
                // dragged, and nothing here should throw on a page that
                // has not finished loading.
            }

            // It can close while the module is still arriving: the workspace
            // switched during render, Escape, or the card's own close. Then
            // this begins after the close and would leave the mover watching
            // a node that is no longer on the page.
            if (!Help.CardOpen) await LetGoAsync();
        }
        else if (!Help.CardOpen && _wasOpen)
        {
            // Clearing the flag lets the next opening run the setup again. Releasing the mover
            // drops its hold on the node that has left the page.
            _wasOpen = false;
            await LetGoAsync();
        }
    }

    void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            Help.Close();
            return;
        }

        // Shift is not checked, so "/" still counts on layouts that need Shift to type it. Ctrl
        // and Alt combinations are left to other uses.
        if (e.Key == "/" && !e.CtrlKey && !e.AltKey)
            Help.WantSearch();
    }

    void PopOut()
    {
        // Help is told it popped out before the window opens.
        Help.PoppedOut();
        Popout.Open(HelpWindowRecord.Handle());
    }

    async Task LetGoAsync()
    {
        // Calling this again, or with no mover, does nothing.
        if (_moving is null) return;
        // The field is cleared before any await. A second call made during the await then returns
        // early instead of disposing the same reference twice.
        var m = _moving;
        _moving = null;
        // The script's own dispose runs first to detach its handlers, and only then is the
        // reference released. Failures are swallowed because the page or connection may already be
        // gone.
        try { await m.InvokeVoidAsync("dispose"); await m.DisposeAsync(); }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
            or TaskCanceledException or JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing comes first, so no re-render is queued for a component that is being
        // disposed.
        Help.Changed -= OnChanged;
        await LetGoAsync();
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException) { }
        }
    }
}
