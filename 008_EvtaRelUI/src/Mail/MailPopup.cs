using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The pop-up that tells a person a thread is waiting: when the <see cref="MailUnread"/> count
/// rises, it reads the threads and names who wrote on the unread ones and their subjects, never
/// what they wrote. It stays until it is opened or dismissed.
/// </summary>
public class MailPopup : ComponentBase, IDisposable
{
    /// <summary>How many threads the pop-up names at most.</summary>
    private const int Room = 3;

    [Inject] private MailUnread Unread { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>Threads put away with Dismiss; they pop up again only with a new message.</summary>
    private readonly Dictionary<int, DateTime> _dismissed = [];
    private List<MailThreadRowDto> _rows = [];
    private int? _last;

    protected override void OnInitialized()
    {
        _last = Unread.Count;
        Unread.Changed += OnChanged;
    }

    private void OnChanged() => _ = InvokeAsync(async () =>
    {
        var before = _last;
        _last = Unread.Count;
        // The first count is where the pop-up starts from; only a rise after it pops up.
        if (before is null || Unread.Count is not { } now || now <= before) return;
        try
        {
            var list = await Api.GetMailListAsync(new MailListRequest { View = "all", Search = "", Skip = 0, Take = 20 });
            _rows = (list?.Rows ?? [])
                .Where(r => r.Unread && !(_dismissed.TryGetValue(r.Id, out var at) && at >= r.Activity))
                .OrderByDescending(r => r.Activity).ToList();
        }
        catch (Exception e) when (e is not OperationCanceledException) { return; }
        StateHasChanged();
    });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_rows.Count == 0) return;
        builder.OpenComponent<DsPopUp>(0);
        builder.AddComponentParameter(1, "Title", MailWords.PopupTitle(_rows.Count));
        builder.AddComponentParameter(2, "TitleId", "ml-popup-title");
        builder.AddComponentParameter(3, "Class", "ml-popup");
        builder.AddComponentParameter(4, "Live", true);
        builder.AddComponentParameter(5, "aria-label", MailWords.PopupSaid(_rows.Count, _rows[0].LastLineBy ?? ""));
        builder.AddComponentParameter(6, "Rows", (RenderFragment)(b =>
        {
            foreach (var row in _rows.Take(Room))
            {
                b.OpenElement(7, "li");
                b.SetKey(row.Id);
                b.OpenElement(8, "span");
                b.AddAttribute(9, "class", "ml-popup-who");
                b.AddContent(10, row.LastLineBy ?? string.Join(", ", row.People));
                b.CloseElement();
                b.OpenElement(11, "span");
                b.AddAttribute(12, "class", "ml-popup-subj");
                b.AddContent(13, MailWords.PopupSubject(row.Subject));
                b.CloseElement();
                b.CloseElement();
            }
            if (_rows.Count > Room)
            {
                b.OpenElement(14, "li");
                b.AddAttribute(15, "class", "ds-popup-more");
                b.AddContent(16, MailWords.PopupMore(_rows.Count - Room));
                b.CloseElement();
            }
        }));
        builder.AddComponentParameter(17, "Foot", (RenderFragment)(b =>
        {
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "ml-popup-foot");
            b.AddContent(20, MailWords.PopupFoot(_rows.Count));
            b.CloseElement();
            b.OpenElement(21, "button");
            b.AddAttribute(22, "type", "button");
            b.AddAttribute(23, "class", "pctl");
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create(this, Open));
            b.AddContent(25, MailWords.PopupOpen);
            b.CloseElement();
            b.OpenElement(26, "button");
            b.AddAttribute(27, "type", "button");
            b.AddAttribute(28, "class", "pctl");
            b.AddAttribute(29, "onclick", EventCallback.Factory.Create(this, Dismiss));
            b.AddContent(30, MailWords.PopupDismiss);
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>One thread opens itself; several open the mail page.</summary>
    private void Open()
    {
        var to = _rows.Count == 1 ? $"{MailWords.Route}/{_rows[0].Id}" : MailWords.Route;
        _rows = [];
        Nav.NavigateTo(to);
    }

    private void Dismiss()
    {
        foreach (var row in _rows) _dismissed[row.Id] = row.Activity;
        _rows = [];
    }

    public void Dispose() => Unread.Changed -= OnChanged;
}
