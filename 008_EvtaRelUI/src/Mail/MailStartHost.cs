using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Where the start of a thread opens, in every window, and, in the main window
/// (<see cref="WithSlideouts"/>), the threads slideout the shell's threads button toggles.
/// </summary>
public class MailStartHost : ComponentBase, IDisposable
{
    [Parameter] public bool WithSlideouts { get; set; }

    [Inject] private MailStartPanel Start { get; set; } = null!;
    [Inject] private MailReplyPanel Reply { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    private List<MailThreadRowDto>? _rows;
    private string? _failure;
    private bool _wasOpen;

    protected override void OnInitialized()
    {
        Start.Changed += OnChanged;
        Reply.Changed += OnChanged;
    }

    private void OnChanged() => _ = InvokeAsync(async () =>
    {
        // The list is read each time the slideout opens on it.
        if (WithSlideouts && Reply.IsOpen && Reply.ThreadId is null && !_wasOpen) await ReadRowsAsync();
        _wasOpen = Reply.IsOpen;
        StateHasChanged();
    });

    private async Task ReadRowsAsync()
    {
        try
        {
            _rows = (await Api.GetMailListAsync(new MailListRequest { View = "all", Search = "", Skip = 0, Take = 20 }))?.Rows;
            _failure = null;
        }
        catch (Exception e) when (e is not OperationCanceledException) { _rows = null; _failure = "Your threads did not come. " + e.Message; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MailNewDrawer>(0);
        builder.AddComponentParameter(1, "Open", Start.IsOpen);
        builder.AddComponentParameter(2, "Opening", Start.Opening);
        builder.AddComponentParameter(3, "OnPage", Start.OnPage);
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Start.Close));
        builder.AddComponentParameter(5, "Started", (Func<MailSentDto, Task<bool>>)Start.StartedAsync);
        builder.CloseComponent();

        if (!WithSlideouts || !Reply.IsOpen) return;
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
                body.SetKey(threadId);
                body.CloseComponent();
                return;
            }
            body.OpenElement(22, "div");
            body.AddAttribute(23, "class", "dbody");
            var now = NzClock.Now;
            foreach (var row in _rows ?? [])
            {
                body.OpenComponent<MailRow>(24);
                body.AddComponentParameter(25, "Row", row);
                body.AddComponentParameter(26, "Now", now);
                body.AddComponentParameter(27, "OnOpen", EventCallback.Factory.Create(this, () => OpenRow(row)));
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
        Reply.Close();
        Nav.NavigateTo($"{MailWords.Route}?send={sendId}");
    }

    public void Dispose()
    {
        Start.Changed -= OnChanged;
        Reply.Changed -= OnChanged;
    }
}
