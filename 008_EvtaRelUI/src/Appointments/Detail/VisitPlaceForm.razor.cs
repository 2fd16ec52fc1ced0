/*
 * Lets a carer change where a shift meets and where it ends. It does not touch the shift's times
 * or people. On start it registers unsaved edits with the editor registry, loads the booking draft
 * and the place choices together, hands the draft's booking request to BookWhere, and records the
 * starting place ids. The save button stays disabled until either id differs from that record.
 * Saving sends the new ids with the card's version and the no-notice tick, then reports a problem
 * (also raising OnStale for a stale version) or gives the updated shift to OnChanged. A
 * DetailRefocus decides after a render whether focus returns to Save or Back.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

public class VisitPlaceForm : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    /// <summary>
    /// Without a Centre, Kind is null, and BookWhere gets false for both OfficeType and HomeType.
    /// </summary>
    [Parameter] public ApptCentreDto? Centre { get; set; }
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Inject] EditorRegistry Editors { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    readonly DetailRefocus _keys = new();
    ElementReference _back, _commit;
    ApptBookRequest? _booking;
    ApptBookDraftDto? _draft;
    ApptBookChoicesDto? _choices;
    /// <summary>
    /// These are the ids as loaded, and Changes compares the live booking against them. For
    /// example, PlaceId loaded as 7 and still 7 while EndPlaceId goes from null to 3 counts as a
    /// change; null on both sides does not.
    /// </summary>
    int? _wasPlace, _wasEnd;
    string? _problem, _failure;
    bool _busy, _noNotice;
    IDisposable? _tracked;

    /// this card's kind: where the shift may meet a change
    ApptKindDto? Kind => Centre?.Kinds.FirstOrDefault(k => k.Id == Detail.Card.KindId);

    /// nothing has moved then there is nothing to save, so the button will not take it
    bool Changes => _booking is { } b && (b.PlaceId != _wasPlace || b.EndPlaceId != _wasEnd);

    /// <summary>
    /// A null value removes aria-disabled instead of writing "false", so the buttons announce
    /// themselves disabled only while a save is running.
    /// </summary>
    string? Busy => _busy ? "true" : null;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Reports this render's busy state to the refocus helper, which OnAfterRenderAsync then
        // consults through Take.
        _keys.Drawn(_busy);
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec avd-form");
        __builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Keydown stops here, so Escape inside the form is handled by KeyAsync alone and not also
        // by enclosing handlers.
        __builder.AddEventStopPropagationAttribute(3, "onkeydown", true);
        __builder.AddMarkupContent(4, "<h3 class=\"avd-sh\">Change the place</h3>\r\n    ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "avd-fm");
        // A load failure takes precedence. While there is neither a failure nor a booking, the
        // loading state shows.
        if (_failure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(7);
            __builder.AddComponentParameter(8, "Title", "The places did not load");
            __builder.AddComponentParameter(9, "Message", failure);
            __builder.CloseComponent();
        }
        else if (_booking is not { } booking)
        {
            __builder.OpenComponent<DsStateLoading>(10);
            __builder.AddComponentParameter(11, "Label", "Loading the places");
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "abk");
            __builder.OpenComponent<BookWhere>(14);
            __builder.AddComponentParameter(15, "Booking", booking);
            __builder.AddComponentParameter(16, "Choices", _choices);
            __builder.AddComponentParameter(17, "Draft", _draft);
            // A booking with no clients is passed to BookWhere as staff only.
            __builder.AddComponentParameter(18, "StaffOnly", booking.Clients.Count == 0);
            __builder.AddComponentParameter(19, "OfficeType", Kind?.StartsAtOffice == true);
            __builder.AddComponentParameter(20, "HomeType", Kind?.DoneAtHome == true);
            __builder.AddComponentParameter(21, "AsksHeld", false);
            // Any edit in BookWhere clears the last save problem, since that problem may no longer
            // apply.
            __builder.AddComponentParameter(22, "OnChanged", EventCallback.Factory.Create(this, Changed));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n            ");
            __builder.AddMarkupContent(24,
                "<span class=\"avd-k\">Only where the shift meets changes. Its times and people stay as they are.</span>");
        }
        if (_problem is { } problem)
        {
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "avd-problem");
            __builder.AddAttribute(27, "role", "alert");
            __builder.AddContent(28, problem);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(29, "\r\n    ");
        __builder.OpenElement(30, "div");
        __builder.AddAttribute(31, "class", "avd-facts");
        __builder.OpenComponent<NoNoticeTick>(32);
        __builder.AddComponentParameter(33, "Show", true);
        __builder.AddComponentParameter(34, "Value", _noNotice);
        // The tick's new value is stored here and sent with the next save.
        __builder.AddComponentParameter(35, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => _noNotice = value));
        __builder.CloseComponent();
        __builder.AddMarkupContent(36, "\r\n        ");
        __builder.OpenElement(37, "button");
        __builder.AddAttribute(38, "type", "button");
        __builder.AddAttribute(39, "class", "dcancel");
        __builder.AddAttribute(40, "aria-disabled", Busy);
        __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        __builder.AddElementReferenceCapture(42, value => _back = value);
        __builder.AddContent(43, "Back");
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\r\n        ");
        __builder.OpenElement(45, "button");
        __builder.AddAttribute(46, "type", "button");
        __builder.AddAttribute(47, "class", "dsave");
        // This only stops clicks while nothing has changed; SaveAsync checks Changes again on its
        // own.
        __builder.AddAttribute(48, "disabled", !Changes);
        __builder.AddAttribute(49, "aria-disabled", Busy);
        __builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        __builder.AddElementReferenceCapture(51, value => _commit = value);
        __builder.AddContent(52, "Change the place");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered before the loads start. The callback names the edit only while Changes holds.
        // The registration uses the window's Closed value, or the default when no lifetime is
        // cascaded.
        _tracked = Editors.Track(
            () => Changes ? "Shift place" : null,
            Lifetime?.Closed ?? default);
        try
        {
            // Both requests start before either is awaited, so the two loads run at the same time.
            var drafting = Api.GetAppointmentDraftAsync(Detail.Card.Key, false);
            var places = Api.GetVisitPlaceChoicesAsync(Detail.Card.Key);
            _draft = await drafting;
            _choices = await places;
            // BookWhere edits this request as the carer picks: bound, not copied either way, so
            // what leaves is what is on screen (adr 0130)
            _booking = _draft.Booking;
            // The snapshot is taken from the bound request right after loading, so later edits in
            // BookWhere show up as differences from it.
            _wasPlace = _booking.PlaceId;
            _wasEnd = _booking.EndPlaceId;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _failure = ex.ToUserMessage();
        }
    }

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Does nothing unless the helper reports a pending refocus for this busy state.
        if (!_keys.Take(_busy)) return;
        // With edits still pending after a failed save, focus goes to Save for a retry; otherwise
        // it goes to Back. Focus errors are swallowed.
        try { await (Changes ? _commit : _back).FocusAsync(); }
        catch { /* moved on already */ }
    }

    void Changed() => _problem = null;

    async Task SaveAsync()
    {
        // A click while busy, with nothing changed, or before the booking has loaded is ignored,
        // so one save runs at a time.
        if (!Changes || _busy || _booking is not { } booking) return;
        _busy = true; _problem = null;
        // landed stays false on a problem, on an exception, and when the outcome carries neither a
        // problem nor a shift.
        var landed = false;
        try
        {
            var outcome = await Api.ChangeVisitPlaceAsync(new ApptChangePlaceRequest
            {
                Key = Detail.Card.Key,
                Version = Detail.Card.Version,
                PlaceId = booking.PlaceId,
                EndPlaceId = booking.EndPlaceId,
                NoNotice = _noNotice,
            });
            if (outcome.Problem is { } problem)
            {
                _problem = problem;
                // A stale version also notifies the parent through OnStale, and the problem stays
                // on screen.
                if (DetailWrites.IsStale(problem)) await OnStale.InvokeAsync();
            }
            else if (outcome.Shift is { } shift)
            {
                landed = true;
                // On success the parent gets the updated shift, and no refocus is requested.
                await OnChanged.InvokeAsync(shift);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            _busy = false;
            // Only a save that did not land asks for focus, so the next render puts it back on a
            // button.
            if (!landed) _keys.Want();
        }
    }

    /// <summary>
    /// Back and Escape do nothing while a save is running.
    /// </summary>
    Task BackAsync() => _busy ? Task.CompletedTask : OnBack.InvokeAsync();

    /// <summary>
    /// Only Escape acts here; other keys pass through unhandled.
    /// </summary>
    Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;
}
