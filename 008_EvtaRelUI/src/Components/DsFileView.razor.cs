using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// Shows what came back of a file, as a dialog or in the room beside what is being edited.
/// </summary>
/// <remarks>
/// <para>A <c>jpeg</c> or a <c>png</c> goes in an image, a <c>pdf</c> in the browser's own reader,
/// and anything else is named and left at that.  A drawing is answered with its own words, because
/// a thing that failed is not the same as a thing there is nothing to show, and the page has to be
/// able to tell the two apart.</para>
/// <para>The middle says the words the user hears, even while the drawing on it says a picture,
/// and the words it shows for what is not drawn are chosen by the page, in its own language.
/// Every turn comes from the page.  The readers' wires are freed with the component.</para>
/// </remarks>
public partial class DsFileView : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Only these three kinds are drawn; any other content type falls to Shown.Nothing and is
    /// named, not shown.
    /// </summary>
    private const string Jpeg = "image/jpeg";
    private const string Png = "image/png";
    private const string Pdf = "application/pdf";
    private const string Module = "./_content/EvtaRel.UI/docview.js";

    [Inject] private IJSRuntime Js { get; set; } = null!;

    private byte[]? _made;
    private string? _picture;
    private string? _frame;
    private bool _frameFailed;
    private bool _frameWanted;
    private string? _stale;
    private IJSObjectReference? _module;
    private bool _gone;

    /// <summary>
    /// Eight hex characters of a new Guid, such as "dfv-3f9a1c0e", so two viewers on one page do
    /// not share a stage id; the dialog focuses it and the script draws into it.
    /// </summary>
    private readonly string _stageId = $"dfv-{Guid.NewGuid().ToString("N")[..8]}";

    /// <summary>
    /// Whether the viewer is a ladder window the screen keeps, or a dialog it opens.
    /// </summary>
    [Parameter] public bool Windowed { get; set; }

    /// <summary>Whether the viewer is open.  A window is taken off and put on the ladder.</summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>The name shown over what was sent.</summary>
    [Parameter, EditorRequired] public string Name { get; set; } = string.Empty;

    /// <summary>What the file is, in whatever the page calls something.</summary>
    [Parameter] public string? Sub { get; set; }

    /// <summary>What the user hears, named by what the file is.</summary>
    [Parameter] public string? Spoken { get; set; }

    /// <summary>What came back, when something came back.</summary>
    [Parameter] public byte[]? Bytes { get; set; }

    /// <summary>The kind of it, as it came.</summary>
    [Parameter] public string? ContentType { get; set; }

    /// <summary>
    /// Whether the viewer can draw.  Off, the drawing is checked and the file said to be there,
    /// which is what a reader rather than a screen is for, reading the file through the same
    /// check.
    /// </summary>
    [Parameter] public bool Drawn { get; set; } = true;

    /// <summary>What was said about the drawing, when the thing the viewer is showing is not drawn.</summary>
    [Parameter] public string? Failure { get; set; }

    /// <summary>A short label for that.</summary>
    [Parameter] public string? FailureTitle { get; set; }

    /// <summary>What is said while the drawing is coming.</summary>
    [Parameter] public string? LoadingLabel { get; set; }

    /// <summary>
    /// What the middle says when the file is there but the screen has nothing to draw it
    /// with, and the same when the drawing is off.  Empty says nothing.
    /// </summary>
    [Parameter] public string? NotShownWords { get; set; }
    [Parameter] public string? NotDrawnWords { get; set; }

    /// <summary>The controls, when there are, and a word for each way when there is.</summary>
    [Parameter] public string? PreviousLabel { get; set; }
    [Parameter] public string? NextLabel { get; set; }
    [Parameter] public bool CanPrevious { get; set; }
    [Parameter] public bool CanNext { get; set; }
    [Parameter] public EventCallback OnPrevious { get; set; }
    [Parameter] public EventCallback OnNext { get; set; }

    /// <summary>The save control's word, its shape, and the page's saving.</summary>
    [Parameter] public string? SaveLabel { get; set; }
    [Parameter] public bool CanSave { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }

    /// <summary>What the user hears the viewer say, and whether it is said as an alert.</summary>
    [Parameter] public string? Said { get; set; }
    [Parameter] public bool SaidBad { get; set; }

    /// <summary>The page taking it off the screen.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Drawn off or no bytes wins over the content type, so a pdf with Drawn false is Nothing, and
    /// an unknown type is Nothing as well.
    /// </summary>
    private Shown Kind =>
        !Drawn || Bytes is null ? Shown.Nothing
            : ContentType is Jpeg or Png ? Shown.Picture
            : ContentType == Pdf ? Shown.Pdf
            : Shown.Nothing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A window renders its own header and footer in place and returns; only the dialog form
        // passes through DsDialog.
        if (Windowed)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dfv-window");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dfv-whead");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "dfv-wname");
            builder.AddContent(6, Name);
            builder.CloseElement();
            if (Sub is { Length: > 0 } sub)
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "dfv-wsub");
                builder.AddContent(9, sub);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n        ");
            builder.AddContent(11, Middle);
            builder.AddMarkupContent(12, "\n        ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "dfv-wfoot");
            builder.AddContent(15, Foot);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Sequence numbers carry on from the windowed branch so the two branches never share a
        // number in one tree.
        builder.OpenComponent<DsDialog>(16);
        builder.AddComponentParameter(17, "Open", Open);
        builder.AddComponentParameter(18, "Large", true);
        builder.AddComponentParameter(19, "Title", Name);
        builder.AddComponentParameter(20, "Sub", Sub);
        builder.AddComponentParameter(21, "FocusId", _stageId);
        builder.AddComponentParameter(22, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(body => body.AddContent(24, Middle)));
        builder.AddAttribute(25, "Footer", (RenderFragment)(foot => foot.AddContent(26, Foot)));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // A closed viewer counts as having no bytes, so reopening on the same array is treated as
        // a new file and drawn again.
        var made = Open ? Bytes : null;
        // Compared by reference, not content: a new array with the same bytes is redrawn, and the
        // same array passed again is left alone.
        if (ReferenceEquals(made, _made)) return;
        _made = made;
        // The frame being replaced is kept for disposal; a frame kept before it is revoked here.
        if (_frame is not null)
        {
            if (_stale is not null) _ = RevokeAsync(_module!, _stale);
            _stale = _frame;
        }
        _picture = null;
        _frame = null;
        _frameFailed = false;
        // The pdf is handed to the script after render, because the stage element must exist in
        // the page before it can be drawn into.
        _frameWanted = made is not null && Kind == Shown.Pdf;
        if (made is not null && Kind == Shown.Picture)
            _picture = $"data:{ContentType};base64,{Convert.ToBase64String(made)}";
    }

    /// <summary>
    /// Runs after every render, but the flag lets at most one show call go out per new file.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_frameWanted || _gone) return;
        // Cleared before the first await so a render that happens during the call does not start a
        // second one.
        _frameWanted = false;
        var asked = _made;
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            var made = await _module.InvokeAsync<string?>("show", _stageId, ContentType, Bytes);
            // The component may have been disposed while the call was pending; setting state then
            // would touch a dead component.
            if (_gone) return;
            if (!ReferenceEquals(asked, _made))
            {
                if (made is not null) await RevokeAsync(_module, made);
                return;
            }
            // A null from the script means it could not hang the file, which is shown as failed
            // rather than left loading forever.
            if (made is null) _frameFailed = true;
            else { HangOn(made); _frame = made; }
        }
        catch (Exception error)
        {
            if (_gone || !ReferenceEquals(asked, _made)) return;
            Console.Error.WriteLine($"DsFileView hung the file on the screen: {error}");
            _frameFailed = true;
        }
        // The frame or the failure is set after render, so one more render is needed to show it.
        StateHasChanged();
    }

    private Task OnKey(KeyboardEventArgs e) => e.Key switch
    {
        "ArrowLeft" => PreviousAsync(),
        "ArrowRight" => NextAsync(),
        _ => Task.CompletedTask
    };

    /// <summary>
    /// The controls are only aria-disabled, not disabled, so clicks and arrow keys still arrive
    /// here and are dropped when the move is not allowed.
    /// </summary>
    private Task PreviousAsync() => CanPrevious ? OnPrevious.InvokeAsync() : Task.CompletedTask;
    private Task NextAsync() => CanNext ? OnNext.InvokeAsync() : Task.CompletedTask;
    private Task SaveAsync() => CanSave ? OnSave.InvokeAsync() : Task.CompletedTask;

    private RenderFragment Middle => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dfv");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "ds-sr");
        builder.AddAttribute(4, "role", "status");
        // Spoken goes into a status region so a screen reader hears it even while the stage shows
        // a picture.
        builder.AddContent(5, Spoken);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n        ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "dfv-stage");
        builder.AddAttribute(9, "id", _stageId);
        builder.AddAttribute(10, "tabindex", "0");
        builder.AddAttribute(11, "role", "group");
        builder.AddAttribute(12, "aria-label", Spoken ?? Name);
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        // A page-supplied failure outranks everything else, so a failed load never looks the same
        // as a file with nothing to show.
        if (Failure is { } words)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "dfv-state");
            builder.OpenComponent<DsStateInlineError>(16);
            builder.AddComponentParameter(17, "Title", FailureTitle);
            builder.AddComponentParameter(18, "Message", words);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (Bytes is null || Kind == Shown.Pdf && _frame is null && !_frameFailed)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "dfv-state");
            builder.OpenComponent<DsStateLoading>(21);
            builder.AddComponentParameter(22, "Label", LoadingLabel);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (Kind == Shown.Picture)
        {
            builder.OpenElement(23, "img");
            builder.AddAttribute(24, "class", "dfv-img");
            builder.AddAttribute(25, "src", _picture);
            builder.AddAttribute(26, "alt", Name);
            builder.CloseElement();
        }
        else if (Kind == Shown.Pdf && _frame is not null)
        {
            builder.OpenElement(27, "iframe");
            builder.AddAttribute(28, "class", "dfv-frame");
            builder.AddAttribute(29, "src", _frame);
            builder.AddAttribute(30, "title", Name);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "dfv-note");
            builder.OpenElement(33, "b");
            builder.AddContent(34, Name);
            builder.CloseElement();
            builder.OpenElement(35, "span");
            // Nothing means drawing is off or the type is not drawn; a pdf whose frame failed
            // lands here with NotShownWords.
            builder.AddContent(36, Kind == Shown.Nothing ? NotDrawnWords : NotShownWords);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment Foot => builder =>
    {
        builder.AddMarkupContent(0, "\n        ");
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "dfv-said");
        // Null removes the attribute, so data-bad is only present while the message is bad.
        builder.AddAttribute(3, "data-bad", SaidBad ? "1" : null);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "role", "status");
        // Both regions always exist and the text moves between them, so the message is announced
        // as a status or as an alert but never as both.
        builder.AddContent(6, SaidBad ? null : Said);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n            ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "role", "alert");
        builder.AddContent(10, SaidBad ? Said : null);
        builder.CloseElement();
        builder.CloseElement();
        // Stepping controls appear only when both labels are non-empty; the save button is always
        // rendered.
        if (PreviousLabel is { Length: > 0 } previous && NextLabel is { Length: > 0 } next)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "pctl dfv-step");
            builder.AddAttribute(15, "aria-disabled", CanPrevious ? null : "true");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousAsync));
            builder.AddContent(17, previous);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "pctl dfv-step");
            builder.AddAttribute(22, "aria-disabled", CanNext ? null : "true");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextAsync));
            builder.AddContent(24, next);
            builder.CloseElement();
        }
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "pctl dfv-step");
        builder.AddAttribute(28, "aria-disabled", CanSave ? null : "true");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(30, SaveLabel);
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n    ");
    };

    /// <summary>A new frame is up: the one it replaced is handed back to the browser.</summary>
    private void HangOn(string made)
    {
        if (_stale is not { } old || old == made || _module is not { } module) return;
        _stale = null;
        _ = RevokeAsync(module, old);
    }

    private static async Task RevokeAsync(IJSObjectReference module, string made)
    {
        try { await module.InvokeVoidAsync("revoke", made); }
        catch (Exception error) when (error is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { }
    }

    private enum Shown { Nothing, Picture, Pdf }

    public async ValueTask DisposeAsync()
    {
        // Set first, so a show call still in flight returns without touching state.
        _gone = true;
        try
        {
            // With no module nothing was imported, so no frame was made and nothing needs
            // revoking.
            if (_module is null) return;
            foreach (var made in new[] { _stale, _frame })
                if (made is not null)
                    await _module.InvokeVoidAsync("revoke", made);
            await _module.DisposeAsync();
        }
        catch (Exception error) when (
            error is InvalidOperationException or JSException or TaskCanceledException
                or JSDisconnectedException)
        {
        }
    }
}
