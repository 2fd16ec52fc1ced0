/*
 * Displays the first reminder that ReminderList reports as firing at the current NZ time as a
 * warning band. The band also shows how many other reminders are firing, an optional link, a
 * snooze control and a done button. It is rebuilt on each render from List.Firing, so it holds no
 * reminder of its own. Redraws come from the list's Changed event and a one-minute timer, both set
 * up in OnInitialized and removed in Dispose. Snooze and done hand the work to the list with the
 * API client, mark the band busy while awaiting, and show any returned failure text.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The first reminder due now, shown as a band with open, snooze and done controls; redrawn every minute
/// and whenever the reminder list changes.
/// </summary>
public class ReminderBand : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ReminderList List { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Forces a redraw each minute, so a reminder that becomes due appears without any change to
    /// the list.
    /// </summary>
    private System.Threading.Timer? _clock;
    /// <summary>
    /// True while a snooze or done call is awaiting; it disables the done button and is passed to
    /// the snooze control.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Text returned by the last snooze or done call, shown as an alert whenever it is not null.
    /// </summary>
    private string? _failure;

    private PersonalReminderDto? Current => List.Firing(NzClock.Now).FirstOrDefault();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var r = Current;
        if (r is null) return;
        // Firing is evaluated again here; for example three firing reminders give others = 2 for
        // the meta text.
        int others = List.Firing(NzClock.Now).Count - 1;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-band rm-band");
        builder.AddAttribute(2, "data-tone", "warning");
        builder.AddAttribute(3, "role", "status");
        builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\n");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "mx-band-word");
        builder.AddContent(7, ReminderWords.DueWord(r, NzClock.Today));
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "mx-band-lead rm-band-text");
        builder.AddAttribute(11, "title", r.Text);
        builder.AddContent(12, r.Text);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "mx-band-verb");
        builder.AddContent(16, ReminderWords.BandMeta(r, others, NzClock.Today));
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n<span class=\"mx-band-gap\"></span>");

        if (_failure is { } failure)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "rm-band-err");
            builder.AddAttribute(20, "role", "alert");
            builder.AddContent(21, failure);
            builder.CloseElement();
        }

        // The Open button appears only when the reminder has a non-empty route.
        if (r.LinkRoute is { Length: > 0 } route)
        {
            builder.OpenComponent<DsButtonControl>(22);
            builder.AddComponentParameter(23, "Label", "Open " + r.LinkLabel);
            builder.AddComponentParameter(24, "Size", "band");
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, () => Nav.NavigateTo(route)));
            builder.CloseComponent();
        }

        builder.OpenComponent<ReminderSnooze>(26);
        builder.AddComponentParameter(27, "Busy", _busy);
        builder.AddComponentParameter(28, "Band", true);
        builder.AddComponentParameter(29, "Down", true);
        // The handlers capture the reminder r drawn in this render, so a click acts on that
        // reminder even if the list changes before the click lands.
        builder.AddComponentParameter(30, "OnSnooze", EventCallback.Factory.Create<SnoozeChoice>(this, c => SnoozeAsync(r, c)));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\n");

        builder.OpenComponent<DsButtonControl>(32);
        builder.AddComponentParameter(33, "Label", ReminderWords.ToastDone(r));
        builder.AddComponentParameter(34, "Size", "band");
        builder.AddComponentParameter(35, "Disabled", _busy);
        builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create(this, () => DoneAsync(r)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        List.Changed += OnChanged;
        // The first tick comes one minute after start, then one every minute; InvokeAsync moves
        // StateHasChanged onto the renderer's context because timer callbacks run on a thread-pool
        // thread.
        _clock = new(_ => InvokeAsync(StateHasChanged), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    public void Dispose()
    {
        // Unsubscribing stops the injected list from calling back into a disposed component.
        List.Changed -= OnChanged;
        _clock?.Dispose();
    }

    private void OnChanged() => InvokeAsync(StateHasChanged);

    private async Task SnoozeAsync(PersonalReminderDto r, SnoozeChoice choice)
    {
        _busy = true;
        // Each call overwrites _failure, so a null result clears an earlier alert.
        _failure = await List.SnoozeAsync(Api, r, choice.Date, choice.Time);
        _busy = false;
    }

    private async Task DoneAsync(PersonalReminderDto r)
    {
        _busy = true;
        _failure = await List.DoneAsync(Api, r);
        _busy = false;
    }
}
