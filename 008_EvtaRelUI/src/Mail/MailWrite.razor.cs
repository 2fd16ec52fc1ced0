using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Core.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Keeps a contenteditable box and a bound Value in step through a script module. While the box is
/// live, its own text wins; Value is pushed into it only when it differs from the last words either
/// side reported.
/// </summary>
public class MailWriteBox : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter] [EditorRequired] public string Label { get; set; } = string.Empty;
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? DescribedBy { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool Tools { get; set; }
    [Parameter] public RenderFragment? ToolsEnd { get; set; }
    [Parameter] public bool Big { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnSend { get; set; }

    /// <summary>
    /// Eight hex characters of a fresh Guid, so two boxes on one page get different ids when no Id
    /// is given.
    /// </summary>
    private readonly string _id = "mw-" + Guid.NewGuid().ToString("N")[..8];
    private ElementReference _box;
    private IJSObjectReference? _module;
    private DotNetObjectReference<MailWriteBox>? _self;

    /// <summary>Whatever the host said the words were, until we hear otherwise.</summary>
    private string _held = "";
    /// <summary>The host speaks; owe the box its words before it is shown again.</summary>
    private bool _owed;
    /// <summary>
    /// Set by FocusEnd and used up after the next render, once the words are already in the box.
    /// </summary>
    private bool _focusOwed;
    /// <summary>
    /// Holds the toolbar flag letters reported by the script; a button reads as pressed when its
    /// letter appears in here.
    /// </summary>
    private string _pressed = "";
    /// <summary>
    /// The last OnSend.HasDelegate value told to the script, so the script is only told again when
    /// that changes.
    /// </summary>
    private bool _sends;

    /// <summary>
    /// The toolbar's aria-controls and the box share this id, so a caller's Id must be unique on
    /// the page.
    /// </summary>
    private string? BoxId => Id ?? _id;

    // Drawn by Razor until the page comes alive. The room is there at once, the
    // words are there, and there is no raw markup to look at while typing works.
    private string _firstValue = "";
    /// <summary>
    /// Server-drawn content for the box, made once from the first Value. It is never rebuilt later,
    /// so re-renders never write over what is being typed.
    /// </summary>
    private MarkupString _first;
    private bool _drawn;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Tools)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mw-tools");
            builder.AddAttribute(2, "role", "toolbar");
            builder.AddAttribute(3, "aria-label", "Format the message");
            builder.AddAttribute(4, "aria-controls", BoxId);
            builder.AddContent(5, Tool("bold", "b", "Bold (Ctrl+B)", "Bold", glyph =>
                glyph.AddMarkupContent(6, "<b>B</b>")));
            builder.AddContent(8, Tool("italic", "i", "Italic (Ctrl+I)", "Italic", glyph =>
                glyph.AddMarkupContent(9, "<i>I</i>")));
            builder.AddContent(11, Tool("heading", "h", "Heading", "Heading", glyph =>
                glyph.AddMarkupContent(12, "<svg width=\"15\" height=\"15\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M3 3v10M10 3v10M3 8h7\"></path><path d=\"M12.5 7.5l1.5-1v6.5\"></path></svg>")));
            builder.AddContent(14, Tool("bullet", "u", "Bulleted list", "Bulleted list", glyph =>
                glyph.AddMarkupContent(15, "<svg width=\"15\" height=\"15\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M6 4h8M6 8h8M6 12h8\"></path><circle cx=\"2.6\" cy=\"4\" r=\".9\" fill=\"currentColor\"></circle><circle cx=\"2.6\" cy=\"8\" r=\".9\" fill=\"currentColor\"></circle><circle cx=\"2.6\" cy=\"12\" r=\".9\" fill=\"currentColor\"></circle></svg>")));
            builder.AddContent(17, Tool("number", "o", "Numbered list", "Numbered list", glyph =>
                glyph.AddMarkupContent(18, "<svg width=\"15\" height=\"15\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" aria-hidden=\"true\"><path d=\"M7 4h7M7 8h7M7 12h7\"></path><path d=\"M2 2.8l1.2-.6v3.6\" stroke-width=\"1.2\"></path><path d=\"M1.9 9.6c.2-.6 1.9-.8 1.8.3-.1.7-1.9 1.4-1.9 2.2h2\" stroke-width=\"1.2\"></path></svg>")));
            builder.AddContent(20, ToolsEnd);
            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "mw-box " + Class);
        builder.AddAttribute(23, "id", BoxId);
        builder.AddAttribute(24, "data-mailwrite", "1");
        // A null value leaves the attribute off, which keeps the CSS hook to a yes-or-no check.
        builder.AddAttribute(25, "data-big", Big ? "1" : null);
        builder.AddAttribute(26, "contenteditable", Disabled ? "false" : "true");
        builder.AddAttribute(27, "role", "textbox");
        builder.AddAttribute(28, "aria-multiline", "true");
        builder.AddAttribute(29, "aria-label", Label);
        builder.AddAttribute(30, "aria-describedby", DescribedBy);
        builder.AddAttribute(31, "aria-disabled", Disabled ? "true" : null);
        builder.AddAttribute(32, "data-placeholder", Placeholder);
        // Kept from Value, so the placeholder's empty flag follows the host's copy of the text.
        builder.AddAttribute(33, "data-empty", string.IsNullOrWhiteSpace(Value) ? "1" : "0");
        builder.AddAttribute(34, "spellcheck", "true");
        builder.AddAttribute(35, "lang", "en-NZ");
        builder.AddElementReferenceCapture(36, reference => _box = reference);
        builder.AddContent(37, _first);
        builder.CloseElement();
    }

    [JSInvokable]
    public async Task Typed(string marks)
    {
        // Recorded before the host is told, so when the host's Value comes back with these same
        // words, OnParametersSet finds nothing owed.
        _held = marks ?? "";
        await ValueChanged.InvokeAsync(_held);
    }

    private async Task UseToolAsync(string what)
    {
        if (_module is null || Disabled) return;
        try { await _module.InvokeVoidAsync("tool", _box, what); }
        catch (JSDisconnectedException) { } // they left the page; nothing to tell them to
    }

    [JSInvokable]
    public async Task Put(string marks)
    {
        // _held is left alone on purpose: the returned Value then differs from it, and the box is
        // rewritten with the new words.
        await ValueChanged.InvokeAsync(marks ?? "");
        // The host keeps what it was handed (Value, through a binding) and draws it
        // back through Value, and the next paint puts it on the box.
        StateHasChanged();
    }

    [JSInvokable]
    public Task Send() => OnSend.InvokeAsync();

    /// <summary>Which of the things on this box are done and undone. Told the moment
    /// one of them changes, so the bar never has to stop and ask.</summary>
    [JSInvokable]
    public void Pressed(string flags)
    {
        // The script may report flags that have not changed; returning here skips a render that
        // would do nothing.
        if (flags == _pressed) return;
        _pressed = flags ?? "";
        // Only the toolbar reads these flags, so without one there is nothing to draw.
        if (Tools) StateHasChanged();
    }

    private RenderFragment Tool(string what, string flag, string title, string name, RenderFragment face) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "mw-tool");
        builder.AddAttribute(3, "title", title);
        // A glyph is not a name; say it out loud to whoever cannot see it.
        builder.AddAttribute(4, "aria-label", name);
        builder.AddAttribute(5, "disabled", Disabled);
        builder.AddAttribute(6, "aria-pressed", _pressed.Contains(flag) ? "true" : "false");
        // Not a click that happens to arrive first - let the editor see it coming.
        builder.AddEventPreventDefaultAttribute(7, "onmousedown", true);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UseToolAsync(what)));
        builder.AddContent(9, face);
        builder.CloseElement();
    };

    protected override void OnParametersSet()
    {
        // Runs only on the first parameter set; after that the box holds its own content.
        if (!_drawn)
        {
            _drawn = true;
            _firstValue = Value ?? "";
            _first = new MarkupString(MailMarkup.EditorHtml(_firstValue));
        }

        // The box is the truth while it is alive. Pass the same words back in and
        // nothing is owed; pass different words in and it is put back.
        if ((Value ?? "") != _held) _owed = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/mailwrite.js");
                _self = DotNetObjectReference.Create(this);
                _held = Value ?? "";
                _owed = false;
                _sends = OnSend.HasDelegate;

                // Null tells the script to keep the server-drawn markup. New markup is sent only
                // when Value changed between the first paint and now.
                await _module.InvokeVoidAsync("attach", _box, _self, _held == _firstValue ? null : MailMarkup.EditorHtml(_held), _sends);
            }
            else if (_module is not null)
            {
                if (_owed)
                {
                    _held = Value ?? "";
                    _owed = false;
                    await _module.InvokeVoidAsync("set", _box, MailMarkup.EditorHtml(_held), _held);
                }
                // Whether Send is wired can change after attach, so the script is told again when
                // it does.
                if (_sends != OnSend.HasDelegate)
                {
                    _sends = OnSend.HasDelegate;
                    await _module.InvokeVoidAsync("sends", _box, _sends);
                }
            }
            // Placed after the set call, so the cursor lands at the end of the words that were
            // just put in.
            if (_focusOwed && _module is not null)
            {
                _focusOwed = false;
                await _module.InvokeVoidAsync("focusEnd", _box);
            }
        }
        catch (JSDisconnectedException) { }
        // The page can turn a render's work away before it starts. There is nothing to
        // attach to once they have gone, and no box left to put the words back into.
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Point the cursor at the end of what is here. Asked for straight after Value
    /// has been drawn into the box, once the next render has left the words in it -
    /// which is why it is a render, and not a call there and then.
    /// </summary>
    public void FocusEnd()
    {
        _focusOwed = true;
        StateHasChanged();
    }

    /// <summary>
    /// Detach comes before the module is disposed; once disposed, the module can no longer be
    /// called. The errors caught here are expected when the page is already gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("detach", _box);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            catch (ObjectDisposedException) { }
        }
        // Disposed last, so the script can no longer call back into a component that has been
        // disposed.
        _self?.Dispose();
    }
}
