using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// The visitor's "they are coming for you" card.
/// 
/// It shows what arrived, lets the visitor answer that they are on their way, and
/// gets out of the way. Which log entry the answer belongs to is decided by
/// <see cref="VisitorArrivalRules"/>; this file is the shell.
/// </summary>
public class VisitorArrivalPopup : ComponentBase, IDisposable
{
    /// <summary>
    /// The button that takes focus when the card opens.
    /// <c>DsDialog</c> focuses the element whose id matches <c>FocusId</c>; after the
    /// visitor's reply has replaced the button, focus rests on the Close button, which
    /// still carries this id. Naming it once keeps that handoff obvious.
    /// </summary>
    private const string ComingId = "vi-arr-coming";

    [Inject] private VisitorArrivals Arrivals { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private bool _busy;

    /// <summary>
    /// Set once the visitor has told the host they are coming. The card then reads as
    /// done rather than vanishing the moment the request returns, so a visitor who
    /// reads slowly can still see that it worked.
    /// </summary>
    private long? _done;

    /// <summary>
    /// Why the visitor's reply did not reach the host, shown plainly on the card.
    /// Cleared when the card closes.
    /// </summary>
    private string? _problem;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var item = Arrivals.Showing;
        // Nothing is rendered while the holder has no arrival to show. The Changed handler
        // re-renders once one appears.
        if (item is null) return;

        builder.OpenComponent<DsDialog>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "Alert", true);
        builder.AddComponentParameter(3, "Title", item.Line);
        builder.AddComponentParameter(4, "Sub", item.Subject);
        builder.AddComponentParameter(5, "FocusId", ComingId);
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, () => Close(item.Id)));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(body =>
        {
            // The success note is tied to the arrival's id, so a later arrival shown by the holder
            // never inherits the previous card's "Done".
            if (_done == item.Id)
            {
                body.OpenElement(8, "p");
                body.AddAttribute(9, "class", "vi-arr-done");
                body.AddAttribute(10, "role", "status");
                body.AddContent(11, "Done. Reception can see you are on your way.");
                body.CloseElement();
                return;
            }
            if (_problem is { } problem)
            {
                body.OpenElement(12, "p");
                body.AddAttribute(13, "class", "vi-arr-bad");
                body.AddAttribute(14, "role", "alert");
                body.AddContent(15, problem);
                body.CloseElement();
            }
        }));
        builder.AddAttribute(16, "Footer", (RenderFragment)(footer =>
        {
            // After success only the Close button remains, and it takes the same id so the
            // dialog's focus target still exists once the reply button is gone.
            if (_done == item.Id)
            {
                footer.OpenElement(17, "button");
                footer.AddAttribute(18, "type", "button");
                footer.AddAttribute(19, "class", "pctl ds-dialog-go");
                footer.AddAttribute(20, "id", ComingId);
                footer.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(item.Id)));
                footer.AddContent(22, "Close");
                footer.CloseElement();
                return;
            }
            footer.OpenElement(23, "button");
            footer.AddAttribute(24, "type", "button");
            footer.AddAttribute(25, "class", "pctl");
            footer.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(item.Id)));
            footer.AddContent(27, "Close");
            footer.CloseElement();
            footer.AddMarkupContent(28, "\r\n                ");
            footer.OpenElement(29, "button");
            footer.AddAttribute(30, "type", "button");
            footer.AddAttribute(31, "class", "pctl ds-dialog-go");
            footer.AddAttribute(32, "id", ComingId);
            // Passing null drops the attribute entirely. The button stays focusable while busy,
            // and the busy check in ComingAsync is what ignores repeat presses.
            footer.AddAttribute(33, "aria-disabled", _busy ? "true" : null);
            footer.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ComingAsync(item)));
            footer.AddContent(35, _busy ? "Telling them…" : "On my way");
            footer.CloseElement();
        }));
        // Keying the dialog by the item's id makes a different arrival build a fresh dialog
        // instead of reusing the old one's state, so focus and open state start over for each
        // card.
        builder.SetKey(item.Id);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Every subscription needs the matching unsubscribe in Dispose, or the holder keeps this
        // component alive and calls into it after removal.
        Arrivals.Changed += OnChanged;
    }

    public void Dispose()
    {
        Arrivals.Changed -= OnChanged;
    }

    private void OnChanged()
    {
        // The holder may raise this off the render thread.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// This does nothing when the rules give no log entry for the item. In that case the click
    /// changes nothing on the card.
    /// </summary>
    private async Task ComingAsync(NotificationFeedItemDto item)
    {
        // Two replies in flight against the same log row would race two writes and
        // let a late failure overwrite a saved one.
        if (_busy || VisitorArrivalRules.Entry(item) is not { } id) return;
        // This is set before the await, so a second click that arrives during the request sees it
        // and returns early.
        _busy = true;
        // Clearing the earlier failure means a retry shows the busy label, not the stale error.
        _problem = null;
        try
        {
            await VisitorLogApi.VisitorHostComingAsync(Api, id);

            // Record that it is done and leave the card up. Auto-dismissing here would
            // read as a failure when it was a success. The visitor closes it.
            _done = item.Id;
        }
        catch (Exception ex)
        {
            // The failure text ends with a way forward, because the card stays open and the
            // visitor can press again.
            _problem = "Your reply was not saved. " + ex.ToClause()
                + " Press On my way again, or tell reception yourself.";
        }
        finally
        {
            _busy = false;
        }
    }

    private void Close(long id)
    {
        // Both flags are reset so the next arrival opens with neither a success note nor an old
        // error.
        _done = null;
        _problem = null;
        Arrivals.Close(id);
    }
}
