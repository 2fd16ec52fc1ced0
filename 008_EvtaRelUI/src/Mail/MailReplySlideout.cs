/*
 * Shows the threads slideout while the injected MailReplyPanel is open: the latest twenty threads,
 * or one thread's pane when the panel holds a thread id. The panel is the shared state that other
 * components also open, close and toggle. This component listens to its Changed event, reads the
 * list again each time the panel goes from closed to open on the list, and rerenders. Row clicks
 * and the pane's callbacks go back through the panel, or for a send navigate to the mail page, so
 * the panel alone decides what the slideout shows.
 */
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The threads slideout the shell's threads button toggles (<see cref="MailReplyPanel"/>): the
/// recent threads, or one thread read and answered without leaving the page.
/// </summary>
public class MailReplySlideout : ComponentBase, IDisposable
{
    /// <summary>The shell's freshness tracker, handed to the thread pane.</summary>
    [Parameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Shared panel state: IsOpen, ThreadId and the Open, Close and Toggle calls; its Changed event
    /// is what rerenders this component.
    /// </summary>
    [Inject] private MailReplyPanel Reply { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Null until a read succeeds, and set back to null after a failed one; the list then renders
    /// no rows.
    /// </summary>
    private List<MailThreadRowDto>? _rows;
    private string? _failure;
    /// <summary>
    /// Open state seen at the last change, so a list read happens only on the closed-to-open edge
    /// and not on every Changed event while open.
    /// </summary>
    private bool _wasOpen;

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the state is read; Dispose removes the handler.
        Reply.Changed += OnChanged;
        _wasOpen = Reply.IsOpen;
        // Being already open on the list at first render gives no edge for OnChanged to catch, so
        // the read is made here.
        if (Reply.IsOpen && Reply.ThreadId is null) await ReadRowsAsync();
    }

    /// <summary>
    /// Changed may be raised off the renderer's context; InvokeAsync runs the body there, and
    /// discarding the task means the raiser does not wait for the read.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(async () =>
    {
        // The list is read each time the slideout opens on it.
        if (Reply.IsOpen && Reply.ThreadId is null && !_wasOpen) await ReadRowsAsync();
        // Recorded after the check, so moving from a thread back to the list while open does not
        // read here; OpenList reads for that case.
        _wasOpen = Reply.IsOpen;
        StateHasChanged();
    });

    private async Task ReadRowsAsync()
    {
        // Any failure except cancellation clears the rows and puts the message in _failure, which
        // the drawer shows; cancellation is not caught.
        try
        {
            // First twenty of the "all" view with no search; a null response leaves _rows null.
            _rows = (await Api.GetMailListAsync(new MailListRequest { View = "all", Search = "", Skip = 0, Take = 20 }))?.Rows;
            _failure = null;
        }
        catch (Exception e) when (e is not OperationCanceledException) { _rows = null; _failure = "Your threads did not come. " + e.Message; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While closed nothing renders, so the drawer and the pane are gone and are built fresh on
        // the next open.
        if (!Reply.IsOpen) return;
        // The cascade hands the shell's tracker to everything inside the drawer; IsFixed tells it
        // the value will not change, so descendants are not notified of updates.
        builder.OpenComponent<CascadingValue<FreshnessTracker?>>(0);
        builder.AddComponentParameter(1, "Value", Freshness);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)Slideout);
        builder.CloseComponent();
    }

    private void Slideout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(6);
        builder.AddComponentParameter(7, "Open", true);
        builder.AddComponentParameter(8, "Kicker", "Skywire");
        builder.AddComponentParameter(9, "Title", "Threads");
        builder.AddComponentParameter(10, "ShowClose", true);
        builder.AddComponentParameter(11, "CancelLabel", "Close");
        builder.AddComponentParameter(12, "Failure", _failure);
        builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, Reply.Close));
        builder.AddComponentParameter(14, "Body", (RenderFragment)(body =>
        {
            if (Reply.ThreadId is { } threadId)
            {
                body.OpenComponent<MailThreadPane>(15);
                body.AddComponentParameter(16, "ThreadId", threadId);
                body.AddComponentParameter(17, "InSlideout", true);
                body.AddComponentParameter(18, "OnBack", EventCallback.Factory.Create(this, () => OpenList()));
                body.AddComponentParameter(19, "OnGone", EventCallback.Factory.Create(this, () => OpenList()));
                body.AddComponentParameter(20, "OnOpenThread", EventCallback.Factory.Create<int>(this, id => Reply.Open(id)));
                body.AddComponentParameter(21, "OnOpenSend", EventCallback.Factory.Create<int>(this, OpenSend));
                // Keyed by thread id, so opening another thread from inside the pane replaces the
                // pane instead of reusing it with a new parameter.
                body.SetKey(threadId);
                body.CloseComponent();
                return;
            }
            body.OpenElement(22, "div");
            body.AddAttribute(23, "class", "dbody");
            // One clock reading for every row, so all relative times are measured from the same
            // moment.
            var now = NzClock.Now;
            foreach (var row in _rows ?? [])
            {
                body.OpenComponent<MailRow>(24);
                body.AddComponentParameter(25, "Row", row);
                body.AddComponentParameter(26, "Now", now);
                body.AddComponentParameter(27, "OnOpen", EventCallback.Factory.Create(this, () => OpenRow(row)));
                // A send is keyed (send id, 0) and a thread (null, thread id), so send 7 and
                // thread 7 still get different keys.
                body.SetKey(row.Send is { } send ? (send.SendId, 0) : ((int?)null, row.Id));
                body.CloseComponent();
            }
            body.OpenElement(28, "a");
            body.AddAttribute(29, "href", MailWords.Route);
            body.AddAttribute(30, "onclick", EventCallback.Factory.Create(this, Reply.Close));
            body.AddContent(31, "All threads");
            body.CloseElement();
            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    private async Task OpenList()
    {
        // Returning to the list while open is no closed-to-open edge, so the list is read here.
        Reply.Open(null);
        await ReadRowsAsync();
    }

    private void OpenRow(MailThreadRowDto row)
    {
        if (row.Send is { } send) OpenSend(send.SendId);
        else Reply.Open(row.Id);
    }

    /// <summary>A send, to many people at once, opens on the mail page.</summary>
    private void OpenSend(int sendId)
    {
        // Closed first so the slideout does not stay over the mail page opening on the send.
        Reply.Close();
        Nav.NavigateTo($"{MailWords.Route}?send={sendId}");
    }

    public void Dispose() => Reply.Changed -= OnChanged;
}
