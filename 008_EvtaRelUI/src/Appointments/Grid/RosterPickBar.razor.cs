/*
 * Draws the ribbon that sits over the calendar while grouping is on or shifts are picked, with a
 * count, an optional note, and Done and Cancel buttons. DoneWhy is the one rule for a valid group.
 * It sets aria-disabled on Done along with the reason line, and it also stops DoneAsync, so Done
 * stays clickable but raises OnDone only for a valid group. Once the ribbon is shown it imports a
 * JS module and keeps it. Cancel uses that module to move focus before raising OnCancel. Any JS
 * disconnect or error is swallowed, so focus handling can fail without blocking the callbacks.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// The ribbon shown over the calendar grid while grouping is on or shifts are picked.
/// </summary>
public class RosterPickBar : ComponentBase, IAsyncDisposable
{
    private const string WhyId = "rgd-pick-why";

    /// <summary>
    /// Order matters: Cancel sends the Key of the last item to the focus call.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<ApptShiftCardDto> Picked { get; set; } = Array.Empty<ApptShiftCardDto>();
    [Parameter] public bool Grouping { get; set; }

    /// <summary>What happened to the last group, a short line to leave on it.</summary>
    [Parameter] public string? Note { get; set; }

    [Parameter] public EventCallback OnDone { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Captured from the root div, so it is only set once the ribbon has been shown.
    /// </summary>
    private ElementReference _el;
    /// <summary>
    /// Set once on a successful import and never replaced. It stays null after a failed import, so
    /// a later render tries again.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// Nothing on it while grouping is off and nothing is picked.
    /// </summary>
    private bool Shown => this.Grouping || this.Picked.Count > 0;

    /// <summary>Why Done is not being offered, kept here so the button and the line that
    /// says why cannot be given two answers to the same question.</summary>
    private string? Why => DoneWhy(this.Picked);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (this.Shown)
        {
            string? why = this.Why;
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "rgd-pick");
            __builder.AddAttribute(2, "role", "region");
            __builder.AddAttribute(3, "aria-label", "Grouping");
            __builder.AddAttribute(4, "data-grouping", "1");
            __builder.AddElementReferenceCapture(5, (Action<ElementReference>)((ElementReference __value) => this._el = __value));
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "rgd-pn");
            __builder.AddAttribute(8, "aria-live", "polite");
            // With nothing picked the ribbon gives the instruction; otherwise it shows the count
            // in bold, such as "3 picked".
            if (this.Picked.Count == 0)
            {
                __builder.AddMarkupContent(9, "<b>Grouping</b>");
                __builder.AddContent(10, " · Click the shifts to put in the group");
            }
            else
            {
                __builder.AddMarkupContent(11, "<b>Grouping</b>");
                __builder.AddContent(12, " · ");
                __builder.OpenElement(13, "b");
                __builder.AddContent(14, this.Picked.Count);
                __builder.CloseElement();
                __builder.AddContent(15, " picked");
            }
            string? note = this.Note;
            if (note != null)
            {
                __builder.OpenElement(16, "span");
                __builder.AddAttribute(17, "class", "rgd-pnote");
                __builder.AddContent(18, " · " + note);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n        ");
            __builder.OpenElement(20, "button");
            __builder.AddAttribute(21, "type", "button");
            __builder.AddAttribute(22, "class", "rgd-pb");
            __builder.AddAttribute(23, "data-t", "accent");
            // aria-disabled, unlike disabled, leaves the button focusable and clickable, which is
            // why DoneAsync checks the rule again.
            __builder.AddAttribute(24, "aria-disabled", why != null ? "true" : null);
            __builder.AddAttribute(25, "aria-describedby", why != null ? "rgd-pick-why" : null);
            __builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<Task>(this.DoneAsync)));
            __builder.AddContent(27, "Done");
            __builder.CloseElement();
            if (why != null)
            {
                __builder.OpenElement(28, "span");
                RenderTreeBuilder renderTreeBuilder = __builder;
                int num = 29;
                // The reason span takes a different class when nothing is picked than when some
                // shifts are.
                string str1 = (this.Picked.Count > 0 ? "rgd-pw" : "rsh-sr");
                renderTreeBuilder.AddAttribute(num, "class", str1);
                __builder.AddAttribute(30, "id", "rgd-pick-why");
                __builder.AddContent(31, why);
                __builder.CloseElement();
            }
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "type", "button");
            __builder.AddAttribute(34, "class", "rgd-pb");
            __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<Task>(this.CancelAsync)));
            __builder.AddContent(36, "Cancel");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Why the group cannot be put, given what is in it, or null when it can.
    ///
    /// A group needs two or more shifts, each with a staff member, all of them the same one.
    /// </summary>
    public static string? DoneWhy(IReadOnlyList<ApptShiftCardDto> picked) => picked.Count >= 2 && !picked.Any(c => c.WorkerId == null) && picked.Select(c => c.WorkerId).Distinct().Count() <= 1 ? null : "Pick two or more of one staff member's shifts";

    /// <summary>
    /// Rechecks the rule on every click, so an invalid group never reaches OnDone.
    /// </summary>
    private Task DoneAsync() => this.Why != null ? Task.CompletedTask : this.OnDone.InvokeAsync();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is ignored: every render while shown tries the import until one succeeds.
        if (this._module != null || !this.Shown)
        {
            return;
        }
        try
        {
            IJSObjectReference jsObjectReference = await Microsoft.JSInterop.JSRuntimeExtensions.InvokeAsync<IJSObjectReference>(this.Js, "import", new object[1] { "./_content/EvtaRel.UI/roster.js" });
            this._module = jsObjectReference;
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    private async Task CancelAsync()
    {
        // The key of the last picked shift, or null when none are picked.
        string? sel = (this.Picked.Count <= 0) ? null : this.Picked[this.Picked.Count - 1].Key;
        IJSObjectReference? module = this._module;
        if (module != null)
        {
            try
            {
                // A failed focus call still goes on to raise OnCancel.
                await module.InvokeVoidAsync("focusRoster", this._el, sel);
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
        await this.OnCancel.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Nothing to release when the import never succeeded.
            if (this._module != null)
            {
                await this._module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
