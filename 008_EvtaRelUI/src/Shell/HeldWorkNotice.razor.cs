using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The strip that tells someone their connection is not up, so a message they just sent
/// is not a message gone (item 5). It says how many things wait and where to see them,
/// and nothing else: no spinner, no count-up, no urgency beyond the sentence.
///
/// After "Not now" the strip is put away, and the button goes with it, so focus has to
/// land somewhere that still means something: the bell button, named with the same id
/// NotificationsButton uses. When that id is not on the page the call fails and focus
/// stays where the browser left it.
/// </summary>
public class HeldWorkNotice : ComponentBase
{
    /// <summary>The bell's id (NotificationsButton). Keep the two in step by hand; there is
    /// no markup reference across files to lean on.</summary>
    public const string FocusAfterNotNow = "nt-btn";

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private HeldWorkWatch Held { get; set; } = null!;

    /// <summary>The sentence the strip says.</summary>
    [Parameter, EditorRequired]
    public string Sentence { get; set; } = string.Empty;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "hw-band");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "hw-band-say");
        // The sentence comes from the parent; the strip itself holds no count or wording of its
        // own.
        __builder.AddContent(4, Sentence);
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\r\n    ");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "type", "button");
        __builder.AddAttribute(8, "class", "hw-band-see");
        // The id only marks this button; focus after "Not now" goes to the bell's id instead.
        __builder.AddAttribute(9, "id", "hw-see");
        __builder.AddAttribute(10, "aria-haspopup", "dialog");
        __builder.AddAttribute(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(Held.OpenList)));
        __builder.AddContent(12, "See them");
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n    ");
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "type", "button");
        __builder.AddAttribute(16, "class", "hw-band-see");
        __builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(() => NotNowAsync())));
        __builder.AddContent(18, "Not now");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Tell the watch the notice is on the screen, once it has rendered.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender) => Held.NoticeShownAsync();

    private async Task NotNowAsync()
    {
        // A JSException is the bell missing from the page; a dropped circuit leaves
        // nothing to focus either.
        try
        {
            // Focus is moved before the strip is put away, while the button that was pressed is
            // still on the page.
            var module = await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/shell.js");
            await module.InvokeVoidAsync("focusById", FocusAfterNotNow);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        // Reached on every path, so the strip goes away even when focus could not be moved.
        Held.PutNoticeAway();
    }
}
