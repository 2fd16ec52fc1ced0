using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Mail;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The panel the '+' reply button opens: here is who it is to, there is the box
/// to write it in, here it is attached, and this is how you send it.
/// </summary>
public class MailWriter : ComponentBase
{
    /// <summary>The eyebrow over the title.</summary>
    [Parameter] public string Kicker { get; set; } = "Skywire · Reply";
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string? Subtitle { get; set; }
    /// <summary>Who it is to and which line; read out as the description of the box.</summary>
    [Parameter] public string? Line { get; set; }
    [Parameter] public bool Open { get; set; }

    /// <summary>The aside on the foot of the drawer.</summary>
    [Parameter] public RenderFragment? FootLeft { get; set; }

    /// <summary>
    /// What was written here before. The card is about one line and is rebuilt on
    /// every render the page makes; the words have to be held by whoever draws it,
    /// not by the box, or the next render is the first word gone.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] [EditorRequired] public string Label { get; set; } = string.Empty;
    [Parameter] public string? Placeholder { get; set; }
    /// <summary>Whether SEND is live, which is a rule the caller knows and this does not have to</summary>
    [Parameter] public bool CanSend { get; set; }
    [Parameter] public bool Busy { get; set; }
    [Parameter] public string SendLabel { get; set; } = "Send";
    [Parameter] public string BusyLabel { get; set; } = "Sending…";
    [Parameter] public string? Failure { get; set; }
    [Parameter] public EventCallback OnSend { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>The body content - the attachments, the address book, whatever it is.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the card offers Raldalio, and whether it is already open each time
    /// the card is opened.
    /// </summary>
    [Parameter] public bool MayAssist { get; set; }
    [Parameter] public bool AssistAtStart { get; set; }

    /// <summary>The invitation shown on the drop area.</summary>
    [Parameter] public string? DropLine { get; set; }
    [Parameter] public bool DropEnabled { get; set; } = true;

    /// <summary>
    /// Connects the box's aria-describedby to the Line span drawn under it.
    /// </summary>
    private readonly string _lineId = "mw-line-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Captured only so UseAsync can ask the box to move the cursor to the end.
    /// </summary>
    private MailWriteBox? _box;
    private bool _assist;
    private bool _wasOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Open);
        // Wrapped so that closing the drawer calls back through this component, and it renders
        // again along with the host.
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
        builder.AddComponentParameter(3, "Kicker", Kicker);
        builder.AddComponentParameter(4, "Title", Title);
        builder.AddComponentParameter(5, "Subtitle", Subtitle);
        builder.AddComponentParameter(6, "Wide", 1);
        builder.AddComponentParameter(7, "Fill", true);
        builder.AddComponentParameter(8, "BodyClass", "mw-writer-b");
        builder.AddComponentParameter(9, "SaveLabel", SendLabel);
        builder.AddComponentParameter(10, "CanSave", CanSend);
        builder.AddComponentParameter(11, "Busy", Busy);
        builder.AddComponentParameter(12, "BusyLabel", BusyLabel);
        builder.AddComponentParameter(13, "OnSave", EventCallback.Factory.Create(this, () => OnSend.InvokeAsync()));
        // Cancel closes the drawer and hands back to the small box; the text lives in the host's
        // Value and is kept.
        builder.AddComponentParameter(14, "CancelLabel", "Back to the small box");
        builder.AddComponentParameter(15, "Failure", Failure);
        builder.AddComponentParameter(16, "FootLeft", FootLeft);
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<DsFileDrop>(18);
            drawer.AddComponentParameter(19, "Paste", true);
            drawer.AddComponentParameter(20, "Class", "mw-writer");
            drawer.AddComponentParameter(21, "Enabled", DropEnabled);
            drawer.AddComponentParameter(22, "data-drop-line", DropLine);
            drawer.AddComponentParameter(23, "ChildContent", (RenderFragment)(drop =>
            {
                if (MayAssist && _assist)
                {
                    drop.OpenComponent<MailAssistPanel>(24);
                    // An empty or all-whitespace body asks for a new draft; any other text asks
                    // for an adjustment of it.
                    drop.AddComponentParameter(25, "Mode", string.IsNullOrWhiteSpace(Value) ? MailAssistMode.Draft : MailAssistMode.Adjust);
                    drop.AddComponentParameter(26, "Body", Value);
                    drop.AddComponentParameter(27, "OnUse", EventCallback.Factory.Create<string>(this, UseAsync));
                    // The panel closes without changing the words; only the local flag is cleared.
                    drop.AddComponentParameter(28, "OnClose", EventCallback.Factory.Create(this, () => { _assist = false; }));
                    drop.CloseComponent();
                }

                drop.OpenElement(29, "div");
                drop.AddAttribute(30, "class", "mw-writer-box");
                drop.OpenComponent<MailWriteBox>(31);
                drop.AddComponentParameter(32, "Big", true);
                drop.AddComponentParameter(33, "Tools", true);
                drop.AddComponentParameter(34, "Value", Value);
                // Passed through without being stored here, so the host stays the only owner of
                // Value, as the Value summary requires.
                drop.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ValueChanged.InvokeAsync(v)));
                drop.AddComponentParameter(36, "Label", Label);
                drop.AddComponentParameter(37, "Placeholder", Placeholder);
                drop.AddComponentParameter(38, "DescribedBy", _lineId);
                drop.AddComponentParameter(39, "ToolsEnd", (RenderFragment)(tools =>
                {
                    if (MayAssist)
                    {
                        tools.AddMarkupContent(40, "<span class=\"mw-tools-sep\" aria-hidden=\"true\"></span>");
                        tools.OpenElement(41, "button");
                        tools.AddAttribute(42, "type", "button");
                        tools.AddAttribute(43, "class", "mw-tool");
                        tools.AddAttribute(44, "data-w", "1");
                        tools.AddAttribute(45, "aria-pressed", _assist ? "true" : "false");
                        tools.AddAttribute(46, "title", "Raldalio drafts the message, or adjusts the one you have written");
                        // Toggles on the host side only; no script call is made, so the box's
                        // selection is not touched.
                        tools.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _assist = !_assist; }));
                        tools.AddMarkupContent(48, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M8 1.8l1.5 4.2 4.2 1.5-4.2 1.5L8 13.2 6.5 9 2.3 7.5 6.5 6z\"></path></svg>");
                        tools.AddContent(49, "Raldalio");
                        tools.CloseElement();
                    }
                }));
                drop.AddComponentReferenceCapture(50, reference => _box = (MailWriteBox)reference);
                drop.CloseComponent();
                drop.CloseElement();

                drop.OpenElement(52, "span");
                drop.AddAttribute(53, "class", "ml-k");
                drop.AddAttribute(54, "id", _lineId);
                drop.AddContent(55, Line);
                drop.CloseElement();

                drop.AddContent(57, ChildContent);
            }));
            drawer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // The assistant's start state is applied only when the drawer goes from closed to open.
        // Re-renders while it stays open keep whatever the user toggled.
        if (Open && !_wasOpen) _assist = AssistAtStart;
        _wasOpen = Open;
    }

    private async Task UseAsync(string body)
    {
        // Closed first, so the render that follows ValueChanged shows the box alone with the new
        // text.
        _assist = false;
        await ValueChanged.InvokeAsync(body);
        // The words were put in from outside and the cursor does not follow
        // them; point it at the end of them.
        _box?.FocusEnd();
    }
}
