/*
 * Renders the shift section of an appointment's detail from Detail and, when it is given, Centre.
 * It draws a heading with an optional edit button, a "What changed" story, label and value rows,
 * start and finish places, and call buttons. The edit does not happen here: a BookSlide is handed
 * to OnSlide for the parent to act on. The call buttons are built in OnParametersSetAsync, which
 * reads the client and worker files through optional services. It caches the result by a key so
 * that repeated parameter sets do not read again, and it drops results if the key changed while
 * the reads ran. Clicking a call goes through an optional launcher and falls back to showing the
 * number.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Profile;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The shift section of an appointment's detail: its rows, where it starts
/// and finishes, and whom to call about it.
/// </summary>
public class VisitAppointment : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// <summary>
    /// The register behind this shift, when there is one: it gives the viewer
    /// and the appointment kinds.
    /// </summary>
    [Parameter] public ApptCentreDto? Centre { get; set; }

    /// <summary>A move to edit or remake goes through the page, which owns the slide.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// Every condition must hold, otherwise the button is left out. With no OnSlide delegate there
    /// is nowhere to send the edit. A missing Edit action, or one with a non-null Why, also hides
    /// it. Only a Proposed shift with an assigned worker qualifies.
    /// </summary>
    private bool CanEdit =>
        OnSlide.HasDelegate
        && Detail.Actions?.Edit is { Why: null }
        && Detail.Card.State == ShiftState.Proposed
        && Detail.Card.WorkerId is not null
        // A worker's acceptance leads: they answer for themselves, so the
        // member does not reopen it to decide for them. Refusing is the review.
        && !Detail.Card.AwaitsReview
        // Statuses and marks are their own screen, not an edit of the date.
        && !DetailWords.NotGoing(Detail.Card)
        // Somebody asked clients too. Editing as though only the worker did
        // would silently narrow who was asked.
        && !DetailWords.SharedShift(Detail);

    /// <summary>
    /// The slide carries only the shift key and the ClientSide value. Whatever else the edit needs
    /// is for the receiver to load.
    /// </summary>
    private Task EditAsync() => OnSlide.InvokeAsync(new BookSlide(new BookSeed
    {
        Key = Detail.Card.Key,
        AsClientId = DetailWords.ClientSide(Detail),
    }));

    /// <summary>
    /// How to reach the client or the worker. The services for that are looked
    /// up when present, since not every host registers them.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// Holds the call buttons for the current key. It is emptied as soon as the key changes, so
    /// buttons from an earlier shift never linger while new reads run.
    /// </summary>
    private IReadOnlyList<Call> _calls = [];

    /// <summary>
    /// The key that _calls was built for. It is checked on each parameter set to skip repeated
    /// work, and again after the awaits to drop stale results.
    /// </summary>
    private string? _callsFor;

    /// <summary>
    /// Set after a failed dial. It is cleared on a new key and on a successful dial.
    /// </summary>
    private string? _callNote;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Null when there is no Centre or no kind matches the card's KindId.
        // DetailRows.Appointment receives that null as it is.
        var kind = Centre?.Kinds.FirstOrDefault(k => k.Id == Detail.Card.KindId);

        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec");

        __builder.OpenElement(2, "h3");
        __builder.AddAttribute(3, "class", "avd-sh");
        __builder.AddMarkupContent(4, " Shift ");
        if (CanEdit)
        {
            __builder.OpenElement(5, "button");
            __builder.AddAttribute(6, "type", "button");
            __builder.AddAttribute(7, "class", "avd-ib");
            __builder.AddAttribute(8, "aria-label", "Edit shift");
            __builder.AddAttribute(9, "title", "Edit shift");
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditAsync));
            __builder.AddMarkupContent(11, "✎");
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // The story block is drawn only when there is at least one line.
        if (DetailStory.Lines(Detail) is { Count: > 0 } story)
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "avd-story");
            __builder.AddAttribute(14, "role", "group");
            __builder.AddAttribute(15, "aria-labelledby", "avd-story-head");
            __builder.AddMarkupContent(16, "<b id=\"avd-story-head\">What changed</b>");
            foreach (var text in story)
            {
                __builder.OpenElement(17, "p");
                __builder.AddContent(18, text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "avd-rows");
        foreach (var row in DetailRows.Appointment(Detail, kind))
        {
            __builder.OpenElement(21, "span");
            // An empty tone gives null, which Blazor drops, so data-t appears only on rows that
            // have a tone.
            __builder.AddAttribute(22, "data-t", row.Tone.Length > 0 ? row.Tone : null);
            __builder.AddContent(23, row.Label);
            __builder.AddMarkupContent(24, " ");
            __builder.OpenElement(25, "b");
            // A present Kind adds a small colour swatch before the value. The swatch is hidden
            // from screen readers.
            if (row.Kind is { } colour)
            {
                __builder.OpenElement(26, "i");
                __builder.AddAttribute(27, "class", "avd-sw");
                __builder.AddAttribute(28, "data-kc", colour);
                __builder.AddAttribute(29, "aria-hidden", "true");
                __builder.CloseElement();
            }
            __builder.AddContent(30, row.Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // A null Places means no place block at all.
        if (DetailRows.Places(Detail.Card) is { } places)
        {
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "avd-wp");
            // data-two marks the two-place layout only when a finish exists. The start's label
            // comes from places, while the finish's label is fixed text.
            __builder.AddAttribute(33, "data-two", places.Finish is not null ? "1" : null);
            __builder.AddAttribute(34, "role", "group");
            __builder.AddAttribute(35, "aria-label", "Where the shift starts and finishes");

            __builder.OpenElement(36, "span");
            __builder.AddAttribute(37, "class", "d");
            __builder.AddContent(38, PlaceIcons.Start);
            __builder.CloseElement();
            __builder.AddMarkupContent(39, " ");
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "t");
            __builder.AddContent(42, places.StartLabel);
            __builder.OpenElement(43, "b");
            __builder.AddContent(44, places.Start.Name);
            __builder.CloseElement();
            if (places.Start.Address is { } startAddress)
            {
                __builder.OpenElement(45, "span");
                __builder.AddContent(46, startAddress);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (places.Finish is { } finish)
            {
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "d");
                __builder.AddContent(49, PlaceIcons.Finish);
                __builder.CloseElement();
                __builder.AddMarkupContent(50, " ");
                __builder.OpenElement(51, "span");
                __builder.AddAttribute(52, "class", "t");
                __builder.AddContent(53, "Finishes at");
                __builder.OpenElement(54, "b");
                __builder.AddContent(55, finish.Name);
                __builder.CloseElement();
                if (finish.Address is { } finishAddress)
                {
                    __builder.OpenElement(56, "span");
                    __builder.AddContent(57, finishAddress);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (places.DriveOn is { } driveOn)
            {
                __builder.OpenElement(58, "p");
                __builder.AddAttribute(59, "class", "avd-k");
                __builder.AddContent(60, driveOn);
                __builder.CloseElement();
            }
        }

        // These buttons appear only after the reads in OnParametersSetAsync found at least one
        // number.
        if (_calls.Count > 0)
        {
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "avd-acts");
            __builder.AddAttribute(63, "role", "group");
            __builder.AddAttribute(64, "aria-label", "Call about this shift");
            foreach (var call in _calls)
            {
                __builder.OpenElement(65, "button");
                __builder.AddAttribute(66, "type", "button");
                __builder.AddAttribute(67, "class", "dcancel");
                __builder.AddAttribute(68, "title", call.Label + ", " + call.Number);
                // Each handler captures its own loop variable, so each button dials its own
                // number.
                __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CallAsync(call.Number)));
                __builder.AddContent(70, call.Label);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Needs is null on the worker's call, so only the client's communication needs can be
            // listed here.
            foreach (var needs in _calls.Select(x => x.Needs).OfType<string>())
            {
                __builder.OpenElement(71, "span");
                __builder.AddAttribute(72, "class", "avd-k");
                __builder.AddContent(73, needs);
                __builder.CloseElement();
            }
        }

        // role="status" lets screen readers announce the note when it appears after a failed dial.
        if (_callNote is { } note)
        {
            __builder.OpenElement(74, "span");
            __builder.AddAttribute(75, "class", "avd-k");
            __builder.AddAttribute(76, "role", "status");
            __builder.AddContent(77, note);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        var card = Detail.Card;
        var viewer = Centre?.Viewer;
        // A client call is offered only for a single-client shift: exactly one entry in Clients
        // and zero OtherClients. Two clients, or one plus others, give null.
        var client = card.Clients is [{ } only] && card.OtherClients == 0 ? only : null;
        // When the viewer is the shift's worker there is no one to look up:
        // the viewer's own contact is theirs.
        int? withWorker = viewer is not null && card.WorkerId != viewer.UserId ? card.WorkerId : null;
        // For example, key 42, client 7, worker 9 and a staff viewer give "42|7|9|False". A change
        // in any of these four parts triggers fresh reads, while other changes to Detail do not.
        var key = $"{card.Key}|{client?.ClientId}|{withWorker}|{viewer?.IsClient}";
        if (key == _callsFor) return;
        _callsFor = key;
        _callNote = null;
        // The reset happens before the reads so that stale buttons and notes never outlive their
        // shift.
        _calls = [];

        // A client viewer never has anyone to call here, which saves a round trip.
        if (viewer is not null && !viewer.IsClient && Services.GetService<IRaldalioApiClient>() is { } api)
        {
            // The client is not read when the viewer is that client. Both reads start before the
            // await, so they run together.
            var clientRead = client is { ClientId: var cid } && cid != viewer.UserId ? ReadAsync(api, cid) : Task.FromResult<UserDetailDto?>(null);
            var workerRead = withWorker is { } wid ? ReadAsync(api, wid) : Task.FromResult<UserDetailDto?>(null);
            await Task.WhenAll(clientRead, workerRead);
            // The parameters changed while the reads were running, so a newer call now owns
            // _callsFor. These results belong to the old key and are dropped.
            if (key != _callsFor) return;

            var calls = new List<Call>();
            // The client's call is offered only when the file came back, the contact is not
            // withheld and ContactRing.First finds a number. Needs are joined with " · ", or left
            // null when there are none.
            if (clientRead.Result is { ContactWithheld: false } file && ContactRing.First(file) is { } number)
                calls.Add(new Call(ContactRing.CallLabel(file, client!.ClientName), number, CommunicationNeeds.Of(file, false) is { Count: > 0 } needs ? string.Join(" · ", needs) : null));
            // The worker's label falls back to the file's FullName when the card has no
            // WorkerName.
            if (workerRead.Result is { ContactWithheld: false } other && ContactRing.First(other) is { } workerNumber)
                calls.Add(new Call(ContactRing.CallLabel(other, card.WorkerName ?? other.FullName), workerNumber, null));
            // Assigned only once both reads are done. The render Blazor makes while the reads
            // await sees the empty list set above.
            _calls = calls;
        }
    }

    // A file you may not read, or no answer: fail shut, so an error means no
    // call button, never a name or a number that should not travel.
    private static async Task<UserDetailDto?> ReadAsync(IRaldalioApiClient api, int id)
    {
        try { return await api.GetUserByIdAsync(id); }
        catch { return null; }
    }

    /// <summary>
    /// The note clears when a launcher is registered and reports success. With no launcher, or a
    /// false result, the note shows the number so it can be dialled by hand.
    /// </summary>
    private async Task CallAsync(string number)
        => _callNote = Services.GetService<IContactLauncher>() is { } dial && await dial.CallAsync(number) ? null : $"No calling app on this computer. The number is {number}.";

    /// <summary>
    /// Needs is set only on the client's call.
    /// </summary>
    private sealed record Call(string Label, string Number, string? Needs);
}
