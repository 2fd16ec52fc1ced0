/*
 * Blazor form that adds or changes a client's time away, asks the office for one, or approves one
 * a person asked for. OnParametersSet seeds the fields from a pending request, from an existing
 * absence found by EditKey, from a prefill or from defaults, and then asks the API to check them.
 * Each field change runs CheckAsync again, after a pause and numbered so that only the latest
 * answer lands. An answer counts only while Typing() still matches the fields it was taken for,
 * and Offer turns that answer into the primary button's action and label. Saving goes through
 * CommitAsync, or AskAsync when Ask is set, and the markup renders as a page or inside a zone,
 * with buttons and heading optionally sent to sections.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// Renders by hand in BuildRenderTree; Dispose marks pending checks as stale and ends the editor
/// tracking set up in OnInitialized.
/// </summary>
public class ClientAwayForm : ComponentBase, IDisposable
{
    /// <summary>
    /// Goes into every check and save, and is part of the key that decides when the fields are
    /// seeded again.
    /// </summary>
    [Parameter] public int ClientId { get; set; }
    /// <summary>
    /// Supplies the client's name, residence and listed aways; when it is null, the name parts come
    /// out empty and no existing absence can be found.
    /// </summary>
    [Parameter] public ApptAvailabilityDto? Availability { get; set; }
    /// <summary>
    /// Supplies Now for the default dates and the block reasons offered, and is passed on to
    /// NotifyNote.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>A time away to change; null to add one.</summary>
    [Parameter] public string? EditKey { get; set; }
    /// <summary>
    /// Receives the save result, or an empty result after a request is sent.
    /// </summary>
    [Parameter] public EventCallback<ApptBlockResultDto> OnSaved { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>Shown inside a zone rather than as a form of its own.</summary>
    [Parameter] public bool InZone { get; set; }

    /// <summary>New only: the dates the form opens on.</summary>
    [Parameter] public AvailabilityPrefill? Prefill { get; set; }

    /// <summary>Ask the office to file it instead of filing it. Save says Send request.</summary>
    [Parameter] public bool Ask { get; set; }

    /// <summary>A request the person made earlier, opened to be checked and approved.</summary>
    [Parameter] public ApptAvailabilityRequestDto? FromRequest { get; set; }
    [Parameter] public object? FootSection { get; set; }          // Section the buttons go to, if any
    [Parameter] public object? HeadSection { get; set; }          // Section the heading goes to in a zone

    /// <summary>
    /// Its Closed value, or default when no lifetime cascades, is handed to the editor registry
    /// together with the name function.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Maps the segment's string value back to an offered reason; a value that matches no reason is
    /// ignored.
    /// </summary>
    void PickReasonById(string key)
    {
        var reason = Reasons.FirstOrDefault(r => r.Id.ToString() == key);
        if (reason is not null) PickReason(reason);
    }
    /// <summary>
    /// Eight hex characters of a new GUID give per-instance ids, so aria-labelledby links stay
    /// distinct when several forms are on one page.
    /// </summary>
    private readonly string _id = "abl-af" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Left out of the offered reasons, and shown as a locked label when an edited absence's reason
    /// is no longer offered.
    /// </summary>
    private const string AbsentReason = "Absent";
    private const string CheckingWords = "Checking…";

    /// <summary>
    /// Zero means no reason; it is the fallback when no reasons are offered or an absence has none.
    /// </summary>
    private int _reasonId;
    private ResidentialAbsenceKind? _kind;
    private DateTime _from;
    private DateTime _to;
    private bool _openEnd;
    private string? _note;
    /// <summary>
    /// Key of the absence being changed; null for a new one, which makes Editing false.
    /// </summary>
    private string? _key;
    /// <summary>
    /// Parameter key the fields were last seeded for; it stays null until the first
    /// OnParametersSet, which keeps HoldsTyping false before seeding.
    /// </summary>
    private string? _initFor;
    // The request being approved, if any, sent with every check and save.
    private int? _requestId;

    /// <summary>
    /// Last check answer, kept together with _checkedFor, the Typing() value it was taken for.
    /// </summary>
    private ApptBlockResultDto? _check;
    private string? _checkedFor;
    /// <summary>
    /// Message from a check call that threw; Refusals shows it as a warning, and each new check
    /// clears it at once.
    /// </summary>
    private string? _checkFailure;
    /// <summary>
    /// Problem from a save or request, shown as an alert in the foot.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Stops a second save while one is running and marks the buttons aria-disabled.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Typing() as seeded or as last saved; the form holds unsaved typing whenever the fields
    /// differ from it.
    /// </summary>
    private string _openedAs = "";
    private IDisposable? _tracked;
    /// <summary>
    /// Set by Dispose so that a check finishing later neither writes state nor renders again.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Focus requests raised during event handling and carried out in OnAfterRenderAsync, once the
    /// elements exist.
    /// </summary>
    private bool _focusBox;
    private bool _focusChecks;
    /// <summary>
    /// Numbers each check call; a call goes on only while its number is still the latest.
    /// </summary>
    private int _checkSeq;
    private ElementReference _box;
    private ElementReference _checks;

    /// <summary>
    /// The centre's current time, not the machine clock, decides the default dates.
    /// </summary>
    private DateTime Today => Centre.Now.Date;
    private bool Editing => _key is not null;

    /// <summary>
    /// Ask comes before an approval, which comes before an edit; for a new absence, TrimEnd drops
    /// the trailing space when the name part is empty.
    /// </summary>
    private string Title => Ask
        ? (Editing ? "Ask to change this time away" : "Ask for time away")
        : FromRequest is not null
            ? AvailabilityWords.First(FromRequest.PersonName) + " asked for this"
            : Editing
                ? "Change this time away"
                : ("Time away for " + AvailabilityWords.First(Availability?.Name ?? "")).TrimEnd();

    /// <summary>
    /// Built again on each read, so Seed, Why and PickReasonById all see the same filtered list.
    /// </summary>
    private IReadOnlyList<ApptBlockReasonDto> Reasons
        => AvailabilityWords.AwayReasons(Centre.BlockReasons).Where(r => r.Name != AbsentReason).ToList();

    // Where the home needs to know why, the kind of absence is asked instead of a reason.
    private ApptResidenceDto? Home => Availability?.Residence;
    /// <summary>
    /// True only when the client has a residence with SeesWhy set; the kind then takes the place of
    /// the reason, and Request sends the kind and the house.
    /// </summary>
    private bool PicksKind => Home?.SeesWhy == true;

    /// <summary>
    /// Built once and shared by all instances; each kind's enum name is the option value that Why
    /// parses back with Enum.Parse.
    /// </summary>
    private static readonly DsSegment.Option[] KindOptions = AbsenceFundingRules.Kinds
        .Select(k => new DsSegment.Option(k.ToString(), AbsenceFundingRules.Name(k)))
        .ToArray();

    private string WhyLabel => PicksKind ? "Kind of absence" : "Why";

    /// <summary>
    /// Picking the kind already chosen does nothing; any other pick starts a check after the pause.
    /// </summary>
    private void PickKind(ResidentialAbsenceKind kind)
    {
        if (_kind == kind) return;
        _kind = kind;
        _ = CheckAsync();
    }

    /// <summary>Every field the check looks at, so an answer holds only for the fields it was given.</summary>
    private string? Typing()
        => string.Join('|', _reasonId, _kind, _from.ToString("yyyyMMdd", CultureInfo.InvariantCulture), _openEnd ? "open" : _to.ToString("yyyyMMdd", CultureInfo.InvariantCulture));

    /// <summary>
    /// Example: after seeding, moving From and then putting it back makes Typing() equal _openedAs
    /// again, so the registry stops naming this form; the note is not in Typing(), so note edits
    /// never count.
    /// </summary>
    private bool HoldsTyping => _initFor is not null && Typing() != _openedAs;

    /// <summary>The check's answer, held while the fields are as they were checked.</summary>
    private ApptBlockResultDto? Answer => _check is not null && _checkedFor == Typing() ? _check : null;
    /// <summary>
    /// Holds only for an answer taken on exactly the fields now shown; editing the note leaves the
    /// answer current.
    /// </summary>
    private bool Current => Answer is not null;
    /// <summary>
    /// False when no answer matches the fields; otherwise true when the answer's checks refuse or
    /// it carries a problem.
    /// </summary>
    private bool Blocked => Answer is { } resulted && (AvailabilityWords.Refuses(resulted.Checks) || resulted.Problem is not null);

    /// <summary>Checks the fields with the server, after a short pause unless asked at once; the latest call wins.</summary>
    private async Task CheckAsync(bool immediate = false)
    {
        // Requests are never checked; Offer treats them as ready to send.
        if (Ask) return;
        // Example: changing From and then To within 250 ms starts calls 1 and 2; call 1 wakes to
        // find the counter at 2 and returns, so only call 2 reaches the API.
        var seq = ++_checkSeq;
        _checkFailure = null;
        // The pause is skipped when seeding, on Check again, and after a refused save whose fields
        // changed in the meantime.
        if (!immediate) await Task.Delay(250);
        if (seq != _checkSeq || _disposed) return;
        // Snapshot taken after the pause, from the same fields the request is built from.
        var typing = Typing();
        try
        {
            var result = await Api.CheckClientAwayAsync(Request(false));
            // A newer call, or disposal, while the request was running drops this result.
            if (seq != _checkSeq || _disposed) return;
            _check = result;
            _checkedFor = typing;
        }
        catch (Exception x)
        {
            // The same staleness test applies to failures, so an old error never replaces a newer
            // answer.
            if (seq != _checkSeq || _disposed) return;
            _checkFailure = x.ToUserMessage();
        }
        // This code runs after the triggering handler has already rendered, so a render is asked
        // for explicitly through the dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Input that does not parse is ignored and the previous date stays.
    /// </summary>
    private void SetFrom(ChangeEventArgs e)
    {
        if (!TryDate(e, out var date)) return;
        _from = date;
        // Pulls To forward so the range never ends before it starts; moving From to day 10 while
        // To is day 8 sets To to day 10.
        if (_to < _from) _to = _from;
        _ = CheckAsync();
    }

    /// <summary>
    /// No clamp here; the To field gets From as its Min.
    /// </summary>
    private void SetTo(ChangeEventArgs e)
    {
        if (!TryDate(e, out var date)) return;
        _to = date;
        _ = CheckAsync();
    }

    private void ToggleOpenEnd()
    {
        _openEnd = !_openEnd;
        // When the end becomes known again, the kept To is lifted to From if the start moved past
        // it while the end was open.
        if (!_openEnd && _to < _from) _to = _from;
        _ = CheckAsync();
    }

    /// <summary>
    /// Picking the reason already chosen does not start a check.
    /// </summary>
    private void PickReason(ApptBlockReasonDto reason)
    {
        if (_reasonId == reason.Id) return;
        _reasonId = reason.Id;
        _ = CheckAsync();
    }

    /// <summary>
    /// Accepts only the yyyy-MM-dd text the date fields send; null or any other format fails.
    /// </summary>
    private static bool TryDate(ChangeEventArgs e, out DateTime date)
        => DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Checks and saves share this shape, and cancelVisits is true only for a save that cancels the
    /// shown visits. An open end sends To as null, and Home! cannot be null because PicksKind needs
    /// a residence.
    /// </summary>
    private ApptClientAwayRequest Request(bool cancelVisits) => new()
    {
        Key = _key,
        ClientId = ClientId,
        ReasonId = _reasonId,
        From = _from.Date,
        To = _openEnd ? null : _to.Date,
        Note = _note,
        CancelVisits = cancelVisits,
        RequestId = _requestId,
        // Only where the home asks the kind of absence.
        ResidentialKind = PicksKind ? _kind : null,
        HouseId = PicksKind ? Home!.HouseId : null,
    };

    /// <summary>
    /// aria-busy is "true" only while Offer is Nothing, the same state the primary button labels as
    /// checking.
    /// </summary>
    private string? Busy => Offer is AwayCommit.Nothing ? "true" : "false";
    /// <summary>
    /// Text for the zone's empty visits list: checking while Offer is Nothing, a no-shifts line
    /// when Save is offered, and none otherwise.
    /// </summary>
    private string? ZoneEmpty => Offer switch
    {
        AwayCommit.Nothing => CheckingWords,
        AwayCommit.Save => "No shifts booked for " + AvailabilityWords.First(Availability?.Name ?? "") + " then.",
        _ => null,
    };

    /// <summary>
    /// Returns null rather than "false", so Blazor leaves the attribute out entirely when the
    /// button is enabled.
    /// </summary>
    private static string? Off(bool off) => off ? "true" : null;

    private IReadOnlyList<ApptCheckDto> CurrentChecks => Answer?.Checks ?? [];

    private IReadOnlyList<ApptZoneVisitDto> CheckVisits => Answer?.Visits ?? [];
    /// <summary>
    /// Zero when no answer matches or the answer is blocked, so a blocked answer never offers to
    /// cancel visits.
    /// </summary>
    private int Cancellable => Answer is { } result && !Blocked ? AvailabilityWords.Cancellable(result.Visits) : 0;

    /// <summary>
    /// A request skips checking and always offers Save; otherwise AvailabilityCommit picks the
    /// offer from whether the answer is current, failed, blocked and how many visits can be
    /// cancelled.
    /// </summary>
    private AwayCommit Offer => Ask
        ? AwayCommit.Save
        : AvailabilityCommit.Away(Current, _checkFailure is not null, Blocked, Cancellable);

    /// <summary>
    /// The registry reads the name function, which returns a name only while the fields differ from
    /// how they were opened or last saved.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => HoldsTyping ? EditorRegistry.Name(Title, Availability?.Name) : null,
        Lifetime?.Closed ?? default);

    protected override void OnParametersSet()
    {
        // The client, edit key, prefill, mode and request together define what is being edited;
        // when the parent renders again with the same values, the user's typing is kept.
        var key = $"{ClientId}|{EditKey}|{Prefill}|{Ask}|{FromRequest?.Id}";

        if (key == _initFor)
        {
            return;
        }

        _initFor = key;
        // Seed runs before the snapshot, so the opening values count as unchanged.
        Seed();
        _openedAs = Typing();
        // Only the page layout takes focus on opening; inside a zone, focus stays where it is.
        _focusBox = !InZone;
        if (!Ask) _ = CheckAsync(immediate: true);
    }

    /// <summary>
    /// Clears the previous answer and messages first, so an answer for other fields is never shown.
    /// </summary>
    private void Seed()
    {
        _check = null;
        _checkedFor = null;
        _checkFailure = null;
        _problem = null;
        // Set even when the request has no Away part, so saves still name the request being
        // approved.
        _requestId = FromRequest?.Id;

        // A request's own fields take precedence over EditKey.
        if (FromRequest?.Away is { } request)
        {
            _key = request.Key;
            _reasonId = request.ReasonId;
            _kind = request.ResidentialKind;
            _from = request.From.Date;
            _openEnd = request.To is null;
            _to = request.To?.Date ?? _from;
            _note = request.Note;
            return;
        }

        // EditKey must be an absence key and match one of the client's listed aways; otherwise the
        // form falls through to a new absence.
        if (AvailabilityKeys.IsAbsence(EditKey) && Availability?.Away.FirstOrDefault(a => a.Key == EditKey) is { } away)
        {
            _key = away.Key;
            _reasonId = away.BlockReasonId ?? 0;
            _kind = away.ResidentialKind;
            _from = away.Start.Date;
            // LastDay turns the stored end into the last day away; null means no end is known, so
            // the end is left open and To falls back to From.
            var last = BlockRules.LastDay(away.End);
            _openEnd = last is null;
            _to = last ?? _from;
            _note = away.Note;
            return;
        }

        // A new absence has no key, so Editing is false and the title reads as adding.
        _key = null;
        _note = null;
        _openEnd = false;
        // Defaults to the first offered reason, or zero when none are offered.
        _reasonId = Reasons.FirstOrDefault()?.Id ?? 0;
        _kind = null;

        if (Prefill?.Start is { } from)
        {
            _from = from.Date;
            // An end at midnight is read as exclusive. Example: a start at day 3 09:00 with an end
            // at midnight opening day 6 gives To day 5, while an end at day 6 17:00 gives day 6;
            // an end not after the start gives To equal to From.
            _to = Prefill.End is { } until && until > from
                ? (until.TimeOfDay == TimeSpan.Zero ? until.AddDays(-1).Date : until.Date)
                : _from;
            // Keeps To no earlier than From, whatever the prefill held.
            if (_to < _from) _to = _from;
            return;
        }

        // Without a prefill the range runs from tomorrow to the day after, by the centre's clock.
        _from = Today.AddDays(1);
        _to = _from.AddDays(1);
    }

    /// <summary>
    /// Saves and keeps the shifts; only the second button, shown when cancelling visits is offered,
    /// calls this.
    /// </summary>
    private async Task SaveAsync() => await CommitAsync(cancelVisits: false);

    /// <summary>One button that does what the current answer offers.</summary>
    private Task PrimaryAsync() => Offer switch
    {
        AwayCommit.Nothing => Task.CompletedTask,
        AwayCommit.ShowChecks => CheckAsync(true),
        AwayCommit.Cancel => CommitAsync(true),
        _ => CommitAsync(false),
    };

    /// <summary>
    /// Follows Offer; a plain save reads Send request when asking, Approve when a request id is
    /// set, and Save otherwise.
    /// </summary>
    private string PrimaryLabel => Offer switch
    {
        AwayCommit.Nothing => CheckingWords,
        AwayCommit.ShowChecks => "Check again",
        AwayCommit.Blocked => "Fix to save",
        AwayCommit.Cancel => InZone
            ? AvailabilityWords.SaveAndCancelVisits(Cancellable)
            : AvailabilityWords.SaveAndCancel(Cancellable),
        _ => Ask ? "Send request" : _requestId is not null ? "Approve" : "Save",
    };

    /// <summary>Sends the time away as a request for the office to approve.</summary>
    private async Task AskAsync()
    {
        // Uses the same _saving guard as CommitAsync; a request is sent without a check first.
        if (_saving) return;
        _saving = true;
        _problem = null;
        try
        {
            var result = await Api.AskAvailabilityAsync(new ApptAvailabilityAskRequest
            {
                Act = Raldalio.Core.Entities.Tenant.Roster.AvailabilityAsk.ClientAway,
                Away = Request(false),
                Note = _note,
            });
            if (result.Problem is not null)
            {
                _problem = result.Problem;
                return;
            }

            // Resets the baseline before the parent is told, so the registry no longer sees
            // unsaved typing.
            _openedAs = Typing();
            // A sent request has no block result, so an empty one is passed on.
            await OnSaved.InvokeAsync(new ApptBlockResultDto());
        }
        catch (Exception x)
        {
            _problem = x.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Needs a current answer; a blocked answer only moves focus to the checks, and cancelling
    /// needs at least one cancellable visit.
    /// </summary>
    private async Task CommitAsync(bool cancelVisits)
    {
        if (Ask)
        {
            await AskAsync();
            return;
        }

        // Pressing save while a check is pending or stale does nothing.
        if (_saving || !Current) return;
        if (Blocked)
        {
            _focusChecks = true;
            return;
        }
        if (cancelVisits && Cancellable == 0) return;

        // Snapshot of the fields being saved, compared after the await to see whether the user
        // kept typing.
        var typing = Typing();
        _saving = true;
        _problem = null;
        try
        {
            // WithShown sends the visits from the current answer with the request; a refusal for
            // which AvailabilityCancel.Changed is true is handled as the shifts having changed
            // since they were shown.
            var result = await Api.SaveClientAwayAsync(
                AvailabilityCancel.WithShown(Request(cancelVisits), Answer?.Visits));
            if (result.Problem is not null)
            {
                _problem = result.Problem;
                // The shifts changed since they were shown: show them as they stand now.
                if (AvailabilityCancel.Changed(result))
                {
                    // Fields left as they were saved take the refusal as their answer; changed ones are checked again.
                    if (Typing() == typing)
                    {
                        // Raising the counter drops any check still running, so it cannot replace
                        // the refusal that now serves as the answer.
                        _checkSeq++;
                        _checkFailure = null;
                        _check = AvailabilityCancel.AsCheck(result);
                        _checkedFor = typing;
                    }
                    else
                    {
                        // Fields changed during the save get a fresh check at once instead.
                        _ = CheckAsync(immediate: true);
                    }
                }
                else if (result.Checks.Count > 0 && Typing() == typing)
                {
                    // A refusal that carries checks becomes the answer for the saved fields, so
                    // those checks show beside the form.
                    _check = result;
                    _checkedFor = typing;
                }
                return;
            }
            // The saved values become the baseline, so the registry stops naming the form.
            _openedAs = Typing();
            await OnSaved.InvokeAsync(result);
        }
        catch (Exception x)
        {
            _problem = x.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Only tells the parent; nothing is saved or reset here.
    /// </summary>
    private Task BackAsync() => OnBack.InvokeAsync();

    /// <summary>
    /// Runs after each render; each flag is cleared before its focus call, so a request is tried
    /// once, and a throw from the first focus also skips the second.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (_focusBox)
            {
                _focusBox = false;
                await _box.FocusAsync();
            }
            if (_focusChecks)
            {
                _focusChecks = false;
                await _checks.FocusAsync();
            }
        }
        catch
        {
            // The element is not on the page yet.
        }
    }

    /// <summary>
    /// Running checks see _disposed and stop, and the registry tracking is released.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _tracked?.Dispose();
    }

    /// <summary>
    /// Sequence numbers are fixed per call site and differ across all the fragments, as the render
    /// tree diff needs stable numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (InZone) BuildZone(builder);
        else BuildPage(builder);

        // With a FootSection, the buttons render into that section's outlet; otherwise they render
        // inline in a dfoot div.
        if (FootSection is not null)
        {
            builder.OpenComponent<SectionContent>(95);
            builder.AddComponentParameter(96, "SectionId", FootSection);
            builder.AddComponentParameter(97, "ChildContent", (RenderFragment)(inner => inner.AddContent(98, Foot)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "dfoot");
            builder.AddContent(101, Foot);
            builder.CloseElement();
        }

        // Zone heading only: a label, the client's name and the away range, written as open when
        // no end is known.
        if (InZone && HeadSection is not null)
        {
            builder.OpenComponent<SectionContent>(102);
            builder.AddComponentParameter(103, "SectionId", HeadSection);
            builder.AddComponentParameter(104, "ChildContent", (RenderFragment)(inner =>
            {
                inner.AddMarkupContent(105, "<span class=\"dhead-k\">New · Client away</span>");
                inner.OpenElement(106, "span");
                inner.AddAttribute(107, "class", "dhead-n");
                inner.AddContent(108, Availability?.Name ?? "");
                inner.CloseElement();
                inner.OpenElement(110, "span");
                inner.AddAttribute(111, "class", "dhead-s");
                inner.AddContent(112, AvailabilityWords.AwayLine(_from, _openEnd ? BlockRules.OpenEnd : BlockRules.AwayEnd(_to)));
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Compact layout: the visits list comes before the checks, and only error-level checks are
    /// listed.
    /// </summary>
    private void BuildZone(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "azn-fl");
        builder.AddContent(2, Dates);
        if (Home is { } home)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "azn-fr");
            builder.AddAttribute(5, "data-wide", "1");
            builder.AddMarkupContent(6, "<span class=\"abl-k\">Away from</span>");
            builder.OpenElement(7, "span");
            builder.AddContent(8, home.HouseName);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "azn-fr");
        builder.AddAttribute(11, "data-wide", "1");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "abl-k");
        builder.AddAttribute(14, "id", _id + "-why");
        builder.AddContent(15, WhyLabel);
        builder.CloseElement();
        builder.AddContent(17, Why);
        builder.CloseElement();
        builder.CloseElement();

        // Renders nothing unless the home asks the kind and the answer has funding.
        builder.AddContent(18, Funding);

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "aria-live", "polite");
        builder.AddAttribute(21, "aria-busy", Busy);
        builder.OpenComponent<AvailabilityVisits>(22);
        builder.AddComponentParameter(23, "Head", "Their shifts then");
        builder.AddComponentParameter(24, "Visits", CheckVisits);
        builder.AddComponentParameter(25, "Empty", ZoneEmpty);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "abl-chk");
        builder.AddAttribute(28, "tabindex", "-1");
        builder.AddAttribute(29, "aria-live", "polite");
        builder.AddAttribute(30, "aria-busy", Busy);
        builder.AddElementReferenceCapture(31, element => _checks = element);
        // Warnings and passed checks are not shown in the zone.
        foreach (var check in CurrentChecks.Where(c => c.Level == ApptCheckLevel.Error))
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "abl-ck");
            builder.AddAttribute(34, "data-t", "error");
            builder.OpenElement(35, "span");
            builder.AddContent(36, "✕ " + check.Label);
            builder.CloseElement();
            builder.OpenElement(37, "span");
            builder.AddContent(38, check.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddContent(39, Refusals);
        builder.CloseElement();
    }

    /// <summary>
    /// Full layout: title, record id, every check with its mark, and the visits list last.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "abl-frm");
        builder.AddAttribute(42, "tabindex", "-1");
        builder.AddAttribute(43, "role", "group");
        builder.AddAttribute(44, "aria-labelledby", _id + "-title");
        // Captured for the focus that OnAfterRenderAsync gives the box outside a zone.
        builder.AddElementReferenceCapture(45, element => _box = element);

        builder.OpenElement(46, "h3");
        builder.AddAttribute(47, "class", "abl-frt");
        builder.AddAttribute(48, "id", _id + "-title");
        builder.AddContent(49, Title);
        builder.CloseElement();

        builder.OpenComponent<DsRecordId>(51);
        builder.AddComponentParameter(52, "Kind", "Client away");
        // For absence keys, shows EditKey without its first character; new absences pass null.
        builder.AddComponentParameter(53, "Id", AvailabilityKeys.IsAbsence(EditKey) ? EditKey!.Substring(1) : null);
        builder.CloseComponent();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "abl-fr2");
        builder.AddContent(57, Dates);
        builder.CloseElement();

        if (Home is { } home)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "abl-fr");
            builder.AddMarkupContent(60, "<span class=\"abl-k\">Away from</span>");
            builder.OpenElement(61, "span");
            builder.AddContent(62, home.HouseName);
            builder.AddMarkupContent(63, " · it shows on the house's roster and its Absences, and goes on the DSS sheet");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "abl-fr");
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, "class", "abl-k");
        builder.AddAttribute(68, "id", _id + "-why");
        builder.AddContent(69, WhyLabel);
        builder.CloseElement();
        builder.AddContent(71, Why);
        builder.CloseElement();

        builder.AddContent(73, Funding);

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "abl-chk");
        builder.AddAttribute(77, "tabindex", "-1");
        builder.AddAttribute(78, "aria-live", "polite");
        builder.AddAttribute(79, "aria-busy", Busy);
        builder.AddElementReferenceCapture(80, element => _checks = element);
        foreach (var check in CurrentChecks)
        {
            var (mark, tone) = AvailabilityWords.CheckMark(check.Level);
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "abl-ck");
            builder.AddAttribute(83, "data-t", tone);
            builder.OpenElement(84, "span");
            builder.AddContent(85, mark + " " + check.Label);
            builder.CloseElement();
            builder.OpenElement(86, "span");
            builder.AddContent(87, check.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddContent(88, Refusals);
        builder.CloseElement();

        builder.OpenComponent<AvailabilityVisits>(90);
        builder.AddComponentParameter(91, "Head", "Their shifts then");
        builder.AddComponentParameter(92, "Visits", CheckVisits);
        // Here only a pending answer gets empty-list text.
        builder.AddComponentParameter(93, "Empty", Offer == AwayCommit.Nothing ? CheckingWords : null);
        builder.AddComponentParameter(94, "Compact", true);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Shared by both layouts; while the end is open, a locked label takes the place of the To
    /// field.
    /// </summary>
    private RenderFragment Dates => builder =>
    {
        builder.OpenElement(114, "label");
        builder.AddAttribute(115, "class", "dfield abl-fr");
        builder.AddMarkupContent(116, "<span class=\"abl-k\">From</span>");
        builder.OpenComponent<DsDateField<string>>(117);
        builder.AddComponentParameter(118, "Value", Iso(_from));
        builder.AddComponentParameter(119, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetFrom));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "dfield abl-fr");
        builder.OpenElement(123, "span");
        builder.AddAttribute(124, "class", "abl-k");
        builder.AddAttribute(125, "id", _id + "-to");
        builder.AddContent(126, "To");
        builder.CloseElement();
        if (_openEnd)
        {
            builder.OpenElement(127, "span");
            builder.AddAttribute(128, "class", "dlocked");
            builder.AddContent(129, "Not known yet");
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<DsDateField<string>>(130);
            builder.AddComponentParameter(131, "Value", Iso(_to));
            // Min keeps the picker from offering a To before From, since SetTo itself does not
            // enforce it.
            builder.AddComponentParameter(132, "Min", Iso(_from));
            builder.AddComponentParameter(133, "aria-labelledby", _id + "-to");
            builder.AddComponentParameter(134, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetTo));
            builder.CloseComponent();
        }
        // The open-end chip acts as a checkbox through role and aria-checked, and each click flips
        // it and starts a check.
        builder.OpenElement(135, "button");
        builder.AddAttribute(136, "type", "button");
        builder.AddAttribute(137, "class", "dchip abl-open");
        builder.AddAttribute(138, "role", "checkbox");
        builder.AddAttribute(139, "aria-checked", _openEnd ? "true" : "false");
        builder.AddAttribute(140, "data-on", _openEnd ? "1" : "0");
        builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpenEnd));
        builder.AddContent(142, "Not known yet");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Three cases: the kind segment when the home asks the kind, a locked label for an edited
    /// absence whose reason is no longer offered, and otherwise the reason segment.
    /// </summary>
    private RenderFragment Why => builder =>
    {
        if (PicksKind)
        {
            builder.OpenComponent<DsSegment>(144);
            builder.AddComponentParameter(145, "Wrap", true);
            builder.AddComponentParameter(146, "Options", (IReadOnlyList<DsSegment.Option>)KindOptions);
            builder.AddComponentParameter(147, "Value", _kind?.ToString());
            // Option values are enum names from KindOptions, so Enum.Parse turns them back into
            // the kind.
            builder.AddComponentParameter(148, "ValueChanged", EventCallback.Factory.Create<string>(this, v => PickKind(Enum.Parse<ResidentialAbsenceKind>(v))));
            builder.AddComponentParameter(149, "LabelledBy", _id + "-why");
            builder.CloseComponent();
            // Below the segment, a line from AbsenceFundingRules.Covers for the chosen kind.
            if (_kind is { } kind)
            {
                builder.OpenElement(150, "span");
                builder.AddAttribute(151, "class", "abl-k");
                builder.AddContent(152, AbsenceFundingRules.Covers(kind));
                builder.CloseElement();
            }
            return;
        }

        // A reason no longer offered stays as it was.
        if (Home is not null && Editing && _reasonId != 0 && Reasons.All(r => r.Id != _reasonId))
        {
            // The reason cannot be changed here; only the locked label is shown.
            builder.OpenElement(153, "span");
            builder.AddAttribute(154, "class", "dlocked");
            builder.AddContent(155, AbsentReason);
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<DsSegment>(156);
        builder.AddComponentParameter(157, "Wrap", true);
        // A new option list is built on each render, with reason ids as string values.
        builder.AddComponentParameter(158, "Options", (IReadOnlyList<DsSegment.Option>)Reasons.Select(r => new DsSegment.Option(r.Id.ToString(), r.Name)).ToList());
        builder.AddComponentParameter(159, "Value", _reasonId.ToString());
        builder.AddComponentParameter(160, "ValueChanged", EventCallback.Factory.Create<string>(this, PickReasonById));
        builder.AddComponentParameter(161, "LabelledBy", _id + "-why");
        builder.CloseComponent();
    };

    private RenderFragment Funding => builder =>
    {
        // Reads only a matching answer, so funding for earlier fields disappears as soon as a
        // field changes.
        if (!PicksKind || Answer?.Funding is not { } funding) return;

        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "abl-fr");
        builder.AddAttribute(164, "aria-live", "polite");
        builder.OpenElement(165, "span");
        builder.AddAttribute(166, "class", "abl-k");
        builder.AddAttribute(167, "id", _id + "-fund");
        builder.AddContent(168, "Funding while away");
        builder.CloseElement();
        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "abl-chk");
        builder.AddAttribute(172, "role", "list");
        builder.AddAttribute(173, "aria-labelledby", _id + "-fund");
        foreach (var stage in funding.Stages)
        {
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "class", "abl-ck");
            builder.AddAttribute(176, "role", "listitem");
            // A stage at 100 percent is tagged ok; any other percent is a warning.
            builder.AddAttribute(177, "data-t", stage.Percent == 100 ? "ok" : "warn");
            builder.OpenElement(178, "span");
            builder.AddContent(179, stage.Words);
            builder.CloseElement();
            builder.OpenElement(180, "span");
            // A stage with no To uses the same open-end form as the zone heading.
            builder.AddContent(181, AvailabilityWords.AwayLine(stage.From, stage.To is { } to ? BlockRules.AwayEnd(to) : BlockRules.OpenEnd));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // For the Holiday kind, adds the days already taken this financial year against the yearly
        // allowance, both taken from the answer.
        if (_kind == ResidentialAbsenceKind.Holiday)
        {
            builder.OpenElement(182, "span");
            builder.AddAttribute(183, "class", "abl-k");
            builder.AddContent(184, $"Holiday leave taken this financial year before this: {funding.HolidayDaysTaken} of {funding.HolidayDaysAYear} days");
            builder.CloseElement();
        }
        builder.AddMarkupContent(185, "<span class=\"abl-k\">Every stage holds only while their room is kept for them and nobody else uses it.</span>");
        builder.CloseElement();
    };

    /// <summary>
    /// Shows the answer's problem as an error and a failed check call as a warning; both can show
    /// at the same time.
    /// </summary>
    private RenderFragment Refusals => builder =>
    {
        if (Answer?.Problem is { } problem)
        {
            builder.OpenElement(186, "span");
            builder.AddAttribute(187, "class", "abl-ck");
            builder.AddAttribute(188, "data-t", "error");
            builder.AddMarkupContent(189, "<span>✕ Fix</span>");
            builder.OpenElement(190, "span");
            builder.AddContent(191, problem);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_checkFailure is { } failure)
        {
            builder.OpenElement(192, "span");
            builder.AddAttribute(193, "class", "abl-ck");
            builder.AddAttribute(194, "data-t", "warn");
            builder.AddMarkupContent(195, "<span>! Check</span>");
            builder.OpenElement(196, "span");
            builder.AddContent(197, failure);
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    /// <summary>
    /// In order: the problem alert, a notify note when cancelling visits is offered, then Cancel,
    /// the optional keep-the-shifts save and the primary button.
    /// </summary>
    private RenderFragment Foot => builder =>
    {
        if (_problem is { } problem)
        {
            builder.OpenElement(198, "div");
            builder.AddAttribute(199, "class", "derr");
            builder.AddAttribute(200, "role", "alert");
            builder.AddContent(201, problem);
            builder.CloseElement();
        }
        if (Offer == AwayCommit.Cancel)
        {
            builder.OpenComponent<NotifyNote>(202);
            builder.AddComponentParameter(203, "Centre", Centre);
            builder.CloseComponent();
        }

        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "dfoot-row");
        builder.AddMarkupContent(206, "<span class=\"dstat\"></span>");

        builder.OpenElement(207, "button");
        builder.AddAttribute(208, "type", "button");
        builder.AddAttribute(209, "class", "dcancel");
        builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        builder.AddContent(211, "Cancel");
        builder.CloseElement();

        // This second save keeps the shifts, while the primary button cancels them.
        if (Offer == AwayCommit.Cancel)
        {
            builder.OpenElement(212, "button");
            builder.AddAttribute(213, "type", "button");
            builder.AddAttribute(214, "class", "dcancel");
            builder.AddAttribute(215, "data-key", "save");
            builder.AddAttribute(216, "aria-disabled", Off(_saving));
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(218, InZone ? "Save, keep the shifts" : "Save, keep them");
            builder.CloseElement();
        }

        builder.OpenElement(219, "button");
        builder.AddAttribute(220, "type", "button");
        // The primary button takes the secondary style while blocked, and data-key save is set
        // only for Blocked and Save.
        builder.AddAttribute(221, "class", Offer == AwayCommit.Blocked ? "dcancel" : "dsave");
        builder.AddAttribute(222, "data-key", Offer is AwayCommit.Blocked or AwayCommit.Save ? "save" : null);
        // Only marked aria-disabled, so clicks still reach PrimaryAsync, which does nothing for
        // Nothing, while CommitAsync returns early during a save.
        builder.AddAttribute(223, "aria-disabled", Off(_saving || Offer == AwayCommit.Nothing));
        builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrimaryAsync));
        builder.AddContent(225, PrimaryLabel);
        builder.CloseElement();

        builder.CloseElement();
    };
}
