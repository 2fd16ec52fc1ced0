using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The titlebar button that opens and closes the reminders panel.
///
/// The panel is alone: opening it closes the notification feed, so only one
/// of the two is open at a time.
/// </summary>
public class RemindersButton : ComponentBase, IDisposable
{
    [Inject] NotificationFeed Feed { get; set; } = null!;
    [Inject] ReminderList List { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "id", "rm-btn");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "class", "ds-caption-popout ds-caption-icon nt-btn");
        __builder.AddAttribute(4, "aria-haspopup", "dialog");
        // aria-expanded follows the shared list's flag, not local state, so the slide-out closing
        // itself (scrim, Escape, navigation) is reflected here once Changed re-renders this
        // button.
        __builder.AddAttribute(5, "aria-expanded", List.PanelOpen ? "true" : "false");
        __builder.AddAttribute(6, "aria-label", AccessibleName);
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));

        __builder.OpenComponent<DsStrokeIcon>(8);
        __builder.AddComponentParameter(9, "Kind", "alarm");
        __builder.AddComponentParameter(10, "Size", "16");
        __builder.CloseComponent();

        // The badge is drawn only for a count above zero; with no items loaded yet the count is
        // zero, so nothing shows until the list arrives.
        if (DueNow > 0)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "ds-caption-count");
            __builder.AddAttribute(13, "aria-hidden", "true");
            __builder.AddContent(14, DueNow);
            __builder.CloseElement();
        }

        __builder.OpenComponent<CaptionTip>(15);
        __builder.AddComponentParameter(16, "Button", "reminders");
        __builder.AddComponentParameter(17, "Name", "Reminders");
        __builder.AddComponentParameter(18, "Line", DueNow > 0 ? $"{DueNow} due now" : "Nothing due now");
        __builder.CloseComponent();

        __builder.CloseElement();
    }

    /// <summary>
    /// How many reminders are due now, counted from the shell's shared list.
    /// </summary>
    int DueNow => (List.Items ?? Array.Empty<Raldalio.Application.DTOs.Manager.PersonalReminderDto>())
        .Count(r => ReminderWords.IsDueNow(r, NzClock.Now));

    public void Dispose()
    {
        // Unhooks the handler added in OnInitializedAsync; the list is shared across the shell and
        // would otherwise keep calling into a disposed component.
        List.Changed -= OnChanged;
    }

    /// <summary>
    /// The name the reader hears.
    ///
    /// Not the badge, which is hidden from assistive technology: a bare digit
    /// is not a name, so the name says what the number counts.
    /// </summary>
    string AccessibleName => DueNow == 0 ? "Reminders" : $"Reminders, {DueNow} due now";

    void Toggle()
    {
        // Reads the state once so the feed is closed only on the opening transition; closing the
        // reminders leaves the feed as it is.
        bool wasOpen = List.PanelOpen;
        if (!wasOpen)
        {
            // Opening the reminders closes the feed.
            Feed.SetPanel(false);
        }

        List.SetPanel(!wasOpen);
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribes before loading so the Changed raised by LoadAsync re-renders this button.
        List.Changed += OnChanged;

        // Loads the list only when nothing has loaded it yet.
        if (List.Items is null)
        {
            await List.LoadAsync(Api);
        }
    }

    /// <summary>
    /// Changed can be raised off the renderer's context, so the re-render is marshalled through
    /// InvokeAsync.
    /// </summary>
    void OnChanged() => InvokeAsync(StateHasChanged);
}
