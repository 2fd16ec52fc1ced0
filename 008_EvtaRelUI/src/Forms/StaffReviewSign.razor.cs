/*
 * Collects two signatures, the manager's and the staff member's, in either order, in a modal
 * dialog, and hands both to OnFinish once both exist. The dialog has two views chosen by _at: a
 * list of the two sides when it is null, and a drawing pad for one side when it is set. PadAsync
 * switches to the pad and sets _wirePad, so that after the next render OnAfterRenderAsync loads
 * the script module and wires a fresh pad to the newly rendered canvas. The script calls Inked to
 * enable the Sign button, and SignAsync reads the pad's png string into the side's ink and returns
 * to the list. OnParametersSet wipes all progress each time Open goes from false to true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Client;

namespace EvtaRel.UI.Forms;

public class StaffReviewSign : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>Shown at the top.</summary>
    [Parameter] public string Title { get; set; } = "Sign the review";

    /// <summary>Who the manager is, and who the staff member is.</summary>
    [Parameter] public string ManagerName { get; set; } = "";
    [Parameter] public string StaffName { get; set; } = "";

    /// <summary>"this Wednesday at 10am", for the header.</summary>
    [Parameter] public string MeetingWords { get; set; } = "";

    /// <summary>Called with the manager's and the staff member's signatures.
    /// Returns a problem to show, or null.</summary>
    [Parameter] public Func<string, string, Task<string?>>? OnFinish { get; set; }

    /// <summary>
    /// While false nothing is rendered; the component never sets this itself, so it stays open
    /// until the host passes false.
    /// </summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>
    /// Raised by StopAsync after both inks are dropped; closing the dialog is left to the host.
    /// </summary>
    [Parameter] public EventCallback OnStop { get; set; }

    private enum Side { Manager, Staff }
    /// <summary>
    /// Sets the row order of the list view, with the manager first.
    /// </summary>
    private static readonly Side[] Sides = { Side.Manager, Side.Staff };

    // Which text size, as 0 1 2 on the host, so the component owns none of
    // the type sizes. Reset when it is opened afresh.
    private int _scale;

    // Which side is showing on the pad, and what each has signed.
    private Side? _at;
    /// <summary>
    /// Null means not yet signed; Both needs both to be non-null before Finish is enabled.
    /// </summary>
    private string? _managerInk, _staffInk;
    /// <summary>
    /// Local clock time, taken when SignAsync stores the ink, and shown by SignedAt.
    /// </summary>
    private DateTime? _managerAt, _staffAt;

    /// <summary>
    /// _inked is the pad's last report of whether it holds ink, _busy covers the OnFinish call,
    /// _wasOpen is Open at the last parameter set, and _wirePad asks the next after-render pass to
    /// wire a pad.
    /// </summary>
    private bool _inked, _busy, _wasOpen, _wirePad;
    private string? _problem;

    /// <summary>
    /// Filled in during rendering, so it only points at the canvas after a render, which is why
    /// wiring waits for OnAfterRenderAsync.
    /// </summary>
    private ElementReference _canvas;
    /// <summary>
    /// The module is imported once and reused; the pad object is replaced every time the pad view
    /// opens.
    /// </summary>
    private IJSObjectReference? _module, _pad;
    /// <summary>
    /// Lets the script call Inked; created once on first wiring and disposed in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<StaffReviewSign>? _self;

    private bool Both => _managerInk != null && _staffInk != null;

    private string NameOf(Side s) => s == Side.Manager ? ManagerName : StaffName;

    private static string RoleOf(Side s) => s == Side.Manager ? "Manager" : "Staff member";

    private string? Ink(Side s) => s == Side.Manager ? _managerInk : _staffInk;

    /// <summary>
    /// For 14:05 the invariant format gives "2:05PM", which is lowered to "2:05pm"; an unsigned
    /// side gives "".
    /// </summary>
    private string SignedAt(Side s)
        => (s == Side.Manager ? _managerAt : _staffAt)?
            .ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant() ?? "";

    // The first name only, because the pad says "sign below"
    private static string FirstOf(string name)
        => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>
    /// The loop below reuses sequence numbers 26 to 33 for each size button, which is allowed
    /// because they stay fixed per source position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Open) return;

        // The index of each name is the value stored in _scale and written to data-z.
        var sizeNames = new[] { "Normal text", "Large text", "Largest text" };

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ags srs");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", Title);
        // Exposes 0, 1 or 2 so the host's styles can pick the text size.
        builder.AddAttribute(5, "data-scale", _scale);
        builder.AddAttribute(6, "tabindex", "-1");
        // Keeps key presses inside the dialog from bubbling to elements outside it.
        builder.AddEventStopPropagationAttribute(7, "onkeydown", true);

        builder.OpenElement(8, "header");
        builder.AddAttribute(9, "class", "ags-head");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "ags-head-t");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "ags-step");
        builder.AddContent(14, StaffName);
        builder.AddMarkupContent(15, " · Meeting ");
        builder.AddContent(16, MeetingWords);
        builder.CloseElement();
        builder.AddMarkupContent(17, " ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "ags-title");
        builder.AddContent(20, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "ags-sizes");
        builder.AddAttribute(24, "role", "group");
        builder.AddAttribute(25, "aria-label", "Text size");
        for (var i = 0; i < sizeNames.Length; i++)
        {
            // Copies the loop index, because all iterations share i and every lambda would
            // otherwise see 3 once the loop ends.
            var size = i;
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "data-z", size);
            builder.AddAttribute(29, "aria-pressed", _scale == size ? "true" : "false");
            builder.AddAttribute(30, "title", sizeNames[size]);
            builder.AddAttribute(31, "aria-label", sizeNames[size]);
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _scale = size; }));
            builder.AddContent(33, "A");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(34, " ");
        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class", "ags-stop");
        // Stop is disabled while OnFinish is running, so the signatures cannot be dropped
        // mid-save.
        builder.AddAttribute(38, "disabled", _busy);
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
        builder.AddContent(40, "Stop");
        builder.CloseElement();
        builder.CloseElement();

        // No side chosen gives the list view; otherwise the pad for that side.
        if (_at is not Side at)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "ags-scroll");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "ags-form srs-list");
            foreach (var s in Sides)
            {
                var done = Ink(s) != null;
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "srs-row");
                builder.AddAttribute(47, "data-done", done ? "1" : "0");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "srs-who");
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "srs-name");
                builder.AddContent(52, NameOf(s));
                builder.CloseElement();
                builder.AddMarkupContent(53, " ");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "srs-role");
                builder.AddContent(56, RoleOf(s));
                builder.CloseElement();
                builder.CloseElement();
                if (done)
                {
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "srs-done");
                    builder.AddMarkupContent(59, "<i aria-hidden=\"true\"></i>Signed ");
                    builder.AddContent(60, SignedAt(s));
                    builder.CloseElement();
                    builder.AddMarkupContent(61, " ");
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "type", "button");
                    builder.AddAttribute(64, "class", "ags-clear");
                    builder.AddAttribute(65, "disabled", _busy);
                    // Reopens the pad; the earlier ink stays until a new signing replaces it, so
                    // Back keeps it.
                    builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PadAsync(s)));
                    builder.AddContent(67, "Sign again");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(68, "button");
                    builder.AddAttribute(69, "type", "button");
                    builder.AddAttribute(70, "class", "ags-go srs-sign");
                    builder.AddAttribute(71, "disabled", _busy);
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PadAsync(s)));
                    builder.AddContent(73, "Sign");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Set only by FinishAsync; PadAsync and the next FinishAsync clear it.
            if (_problem is string problem)
            {
                builder.OpenElement(74, "p");
                builder.AddAttribute(75, "class", "ags-problem");
                builder.AddAttribute(76, "role", "alert");
                builder.AddContent(77, problem);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(78, " ");
            builder.OpenElement(79, "footer");
            builder.AddAttribute(80, "class", "ags-foot");
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "type", "button");
            builder.AddAttribute(83, "class", "ags-go");
            // FinishAsync repeats this check, so a stale click does nothing.
            builder.AddAttribute(84, "disabled", !Both || _busy);
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishAsync));
            builder.AddContent(86, _busy ? "Saving…" : "Finish and save");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            var name = NameOf(at);
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "ags-scroll");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "ags-form");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "ags-pad");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "ags-pad-h");
            builder.OpenElement(95, "span");
            // Only the first word of the name, for example "first last" gives "first"; a blank
            // name falls back to the name itself.
            builder.AddContent(96, FirstOf(name));
            builder.AddContent(97, ", sign below");
            builder.CloseElement();
            builder.OpenElement(98, "button");
            builder.AddAttribute(99, "type", "button");
            builder.AddAttribute(100, "class", "ags-clear");
            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
            builder.AddContent(102, "Clear");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(103, " ");
            builder.OpenElement(104, "canvas");
            builder.AddAttribute(105, "aria-label", $"Signature pad for {name}. Sign with a finger, pen or mouse.");
            // Assigns _canvas each time this canvas renders, ready for OnAfterRenderAsync.
            builder.AddElementReferenceCapture(106, value => _canvas = value);
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");
            builder.OpenElement(108, "span");
            builder.AddAttribute(109, "class", "ags-hint");
            // Switches when the script reports ink through Inked, or when Clear resets it.
            builder.AddContent(110, _inked ? "Press Clear to start again." : "Sign in the white box with a finger, pen or mouse.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(111, " ");
            builder.OpenElement(112, "footer");
            builder.AddAttribute(113, "class", "ags-foot");
            builder.OpenElement(114, "button");
            builder.AddAttribute(115, "type", "button");
            builder.AddAttribute(116, "class", "ags-back");
            // Leaves the pad without storing anything, and any earlier ink for this side is kept.
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddContent(118, "Back");
            builder.CloseElement();
            builder.AddMarkupContent(119, " ");
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "type", "button");
            builder.AddAttribute(122, "class", "ags-go");
            // Enabled only once the script has reported ink.
            builder.AddAttribute(123, "disabled", !_inked);
            builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignAsync));
            builder.AddContent(125, "Sign as ");
            builder.AddContent(126, name);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Resets only when Open goes from false to true, so parameter updates while the dialog is open
    /// keep signatures already made.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Each time it opens, from the start, because it is usually a
        // different review and the last set of ink is not for this one.
        if (Open && !_wasOpen)
        {
            _at = null; _managerInk = _staffInk = null;
            _managerAt = _staffAt = null;
            _problem = null; _inked = false; _scale = 0;
        }
        _wasOpen = Open;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only after PadAsync asked for a pad and the pad view, with its canvas, has been
        // rendered; firstRender plays no part.
        if (!_wirePad || _at is null) return;
        // Cleared first, so later renders of the same pad do not wire it again.
        _wirePad = false;
        _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/signpad.js");
        _self ??= DotNetObjectReference.Create(this);
        // A new pad each time, rather than re-wiring an old one, because
        // the canvas is rendered afresh whenever the pad is opened.
        if (_pad != null) await _pad.InvokeVoidAsync("dispose");
        // Disposing the previous pad first avoids leaving one attached to a canvas that is gone.
        _pad = await _module.InvokeAsync<IJSObjectReference>("wire", _canvas, _self);
    }

    /// <summary>
    /// Called from the script; InvokeAsync moves the re-render onto the renderer's context, since
    /// the call may arrive outside it.
    /// </summary>
    [JSInvokable]
    public Task Inked(bool inked)
    {
        _inked = inked;
        return InvokeAsync(StateHasChanged);
    }

    // ----- the two sides -----

    private Task PadAsync(Side side)
    {
        // Clearing _inked makes the new pad start with Sign disabled, and _wirePad makes the
        // render that follows this click wire it.
        _problem = null;
        _at = side;
        _inked = false;
        _wirePad = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns to the list without touching either side's stored ink.
    /// </summary>
    private void Back()
    {
        _at = null;
        _inked = false;
    }

    /// <summary>
    /// Resets _inked even when no pad is wired, which keeps Sign disabled.
    /// </summary>
    private async Task ClearAsync()
    {
        if (_pad != null) await _pad.InvokeVoidAsync("clear");
        _inked = false;
    }

    private async Task SignAsync()
    {
        // Does nothing before a pad is wired or when the list view is showing.
        if (_pad is null || _at is not Side side) return;
        // Stores whatever string the pad's png function returns as this side's signature.
        var ink = await _pad.InvokeAsync<string>("png");
        if (side == Side.Manager) { _managerInk = ink; _managerAt = DateTime.Now; }
        else { _staffInk = ink; _staffAt = DateTime.Now; }
        // Back to the list, where this side's row now shows as signed.
        _at = null;
        _inked = false;
    }

    private async Task FinishAsync()
    {
        // Guards against a second click during a save and against a host that gave no callback.
        if (!Both || OnFinish is null || _busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // Both was checked above, so neither ink is null here; a null result means no problem
            // to show.
            _problem = await OnFinish(_managerInk!, _staffInk!);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Drops both signatures and tells the host.
    /// </summary>
    private async Task StopAsync()
    {
        // Only the inks are dropped; the times stay, but no row shows them because a row counts as
        // signed only when it has ink.
        _managerInk = _staffInk = null;
        _at = null;
        await OnStop.InvokeAsync();
    }

    /// <summary>
    /// Script calls fail once the connection is gone, so those two exception types are ignored, and
    /// the .NET reference is still released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_pad != null) await _pad.InvokeVoidAsync("dispose");
            if (_module != null) await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
        _self?.Dispose();
    }
}
