/*
 * Lists the organisation's shift types, their tags and the list's rules, or, once a type is opened
 * or added, swaps the whole view for one edit card built on an AppointmentTypeDraft. LoadAsync
 * fetches the settings into _settings; it runs when the Version parameter changes, when the
 * freshness tracker asks, or from Try again. Open and AddNew build a draft from _settings, and
 * every control writes into that draft through Set, which also clears any earlier save error.
 * SaveAsync sends the draft and then takes the draft's Settings as the new list. Tag adds, renames
 * and retirements each go through SaveTagAsync, which swaps in the settings the server returns.
 * While the draft has changes, its claim in the editor registry names it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The service's own shift types: the list of them with their tags, and a card that edits
/// one type or adds a new one. A change to what a shift is owed takes the day it starts, and
/// changes already set for later days are listed under it.
/// </summary>
public class AppointmentTypesPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Calls the Holds delegate each time it is read, so a new Holds from the parent takes effect
    /// on the next render. With the default Holds, which answers false to everything, every control
    /// is disabled and no write button is drawn.
    /// </summary>
    bool CanWrite => Holds("TENANT_ADMIN_MANAGE_SYSTEM_CONFIG");

    /// <summary>
    /// Keeps the open draft's claim through Track in OnInitialized. Its Dispose releases that
    /// claim.
    /// </summary>
    [Inject] EditorRegistry Editors { get; set; } = default!;
    /// <summary>
    /// Used for the type list fetch, the draft's save, every tag request and the retire workflow.
    /// </summary>
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The reference list this panel stands for, used to retire and bring back its values.</summary>
    [Parameter] public Raldalio.Application.DTOs.Admin.ReferenceListDetailDto Detail { get; set; } = default!;

    /// <summary>
    /// Matched to shift types by Id in TypeRow. A type with no matching value gets no usage line
    /// and no retire or bring-back action.
    /// </summary>
    [Parameter] public IReadOnlyList<ReferenceValue> Values { get; set; } = [];

    /// <summary>
    /// Takes a permission name and answers whether the current member holds it. CanWrite is the
    /// only caller.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    /// <summary>Climbed when the list should be fetched again.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Starts an admin workflow, such as retiring a type.</summary>
    [Parameter] public EventCallback<AdminWorkflow> OnFlow { get; set; }

    /// <summary>Opens the guide to what these settings mean.</summary>
    [Parameter] public EventCallback OnGuide { get; set; }

    /// <summary>Back to the list of reference lists.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// When nothing cascades a tracker, no refresh is registered, and the list only reloads on a
    /// Version change or Try again.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Its Closed token is passed to the editor registry, and CancellationToken.None is passed when
    /// no lifetime cascades.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Drawn by RuleList in this order, one line each, under "How this list behaves".
    /// </summary>
    static readonly IReadOnlyList<string> Rules =
    [
        "What a type works like cannot be changed once the type is made.",
        "A change to what a shift is owed takes the day it starts; changes set for later days are listed under the type.",
        "A retired tag stays on its types and is offered to no more.",
        "A tag with a built-in behaviour cannot be retired from here.",
    ];
    /// <summary>
    /// Each option pairs an enum value with the label the draft gives it, in the order the segments
    /// appear. Seg turns a chosen segment back into the enum by matching the value's ToString, so
    /// two options here must not share a ToString.
    /// </summary>
    static readonly IReadOnlyList<(WorkClientRule Value, string Label)> ClientRules =
        [.. new[] { WorkClientRule.Required, WorkClientRule.Optional, WorkClientRule.None }.Select(r => (r, AppointmentTypeDraft.ClientsWord(r)))];
    static readonly IReadOnlyList<(WorkOnLeave Value, string Label)> LeaveRules =
        [.. new[] { WorkOnLeave.Removed, WorkOnLeave.OpensForCover }.Select(l => (l, AppointmentTypeDraft.LeaveWord(l)))];
    static readonly IReadOnlyList<(WorkPayCodeFrom Value, string Label)> PayFroms =
        [.. new[] { WorkPayCodeFrom.Kind, WorkPayCodeFrom.Funding }.Select(f => (f, AppointmentTypeDraft.PayFromWord(f)))];
    static readonly IReadOnlyList<(WorkCheckIn Value, string Label)> CheckIns =
        [.. new[] { WorkCheckIn.None, WorkCheckIn.Phone }.Select(c => (c, AppointmentTypeDraft.CheckInWord(c)))];
    static readonly IReadOnlyList<(WorkKmPolicy Value, string Label)> KmRules =
        [.. new[] { WorkKmPolicy.None, WorkKmPolicy.Routed, WorkKmPolicy.ClaimedOnly }.Select(k => (k, AppointmentTypeDraft.KmWord(k)))];

    /// <summary>
    /// Stays null until the first successful load. While it is null and no failure is set, the list
    /// shows a loading state, and Open and AddNew do nothing. After a save, it is replaced by the
    /// draft's Settings or by a tag result.
    /// </summary>
    ApptTypeSettingsDto? _settings;
    /// <summary>
    /// Set by LoadAsync when the fetch throws, and cleared at the start of every load. ListBody
    /// checks it before _settings, so an error shows even when an older list is still held.
    /// </summary>
    string? _failure;

    /// <summary>The type being edited or added.</summary>
    AppointmentTypeDraft? _draft;
    /// <summary>
    /// Starts at -1, so the first parameter set loads for any Version other than -1.
    /// </summary>
    int _loadedVersion = -1;
    /// <summary>
    /// Gates the name's problem line in TypeFields. Typing or pressing Save sets it. Open, AddNew,
    /// Discard and a successful save clear it, so a fresh card shows no message until the name is
    /// worked on.
    /// </summary>
    bool _nameTouched;
    /// <summary>
    /// Created by the first OnParametersSetAsync that finds a tracker, and released in Dispose.
    /// Loaded is reported to it after each successful fetch.
    /// </summary>
    FreshnessSource? _freshnessSource;
    /// <summary>The unsaved draft's claim on the editor registry, so the window can hold its
    /// close until the draft is saved or thrown away: a change being typed into is not lost
    /// when someone closes the window, which it would be without this.</summary>
    IDisposable? _tracked;
    /// <summary>
    /// True only while SaveAsync awaits the server. It blocks a second save and disables both
    /// footer buttons.
    /// </summary>
    bool _saving;
    /// <summary>
    /// Shown in the footer ahead of any draft problem. Any edit through Set or TypeName, and Open,
    /// AddNew, Leave or Discard, clears it.
    /// </summary>
    string? _saveFailure;

    /// <summary>Leaving with changes not yet saved asks first, and Leave is what answers yes.
    /// Cancel on a new type and Discard on a type being edited never ask: neither has been
    /// lost without being seen.</summary>
    bool _askingBack;

    /// <summary>
    /// The lambda passed to Track reads _draft each time it runs, not the draft open at start-up.
    /// It gives a name only while the open draft has at least one change, and null otherwise: "a
    /// new type" for an added draft, and the saved name for an edited one.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(() => _draft is { Changes: > 0 } d
            ? EditorRegistry.Name("Shift type", d.IsNew ? "a new type" : d.Saved.Name)
            : null, Lifetime?.Closed ?? CancellationToken.None);
    }

    /// <summary>
    /// Runs on every parameter set, but fetches only when Version differs from the last one loaded.
    /// For example, if the parent moves Version from 3 to 4, one fetch follows. A later render with
    /// Version still 4 fetches nothing.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // ??= registers with the tracker only once, even though this method runs on every
        // parameter set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (_loadedVersion == Version) return;
        // Recorded before the await, so a second parameter set with the same Version that arrives
        // during the fetch does not start another one.
        _loadedVersion = Version;
        await LoadAsync();
    }

    public void Dispose()
    {
        // Releases the freshness registration and the editor claim. Without this, the tracker
        // could call RefreshForPillAsync, and the registry could still call the draft lambda,
        // after the panel has gone.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    async Task RefreshForPillAsync()
    {
        // Reuses the normal load, so failure handling and the open-draft rebuild behave exactly as
        // after a Version change.
        await LoadAsync();
        // Nothing else re-renders after a tracker-driven call. InvokeAsync puts StateHasChanged on
        // the component's dispatcher whatever context the tracker calls from.
        await InvokeAsync(StateHasChanged);
    }

    async Task LoadAsync()
    {
        // Clears the last error first, so a retry that succeeds leaves no stale message. If the
        // fetch throws, the previous _settings is kept.
        _failure = null;
        try
        {
            // The exception path catches everything from this call and from the rebuild below,
            // then turns it into a user message for the list's error state.
            var fetched = await Api.GetAppointmentTypesAsync();
            _settings = fetched;
            // Reported only after a fetch that succeeded; a failed fetch never reaches this line.
            // Below, a new draft or a draft with changes is left as it is, so nothing typed is
            // lost.
            _freshnessSource?.Loaded();
            // An open type with no unsaved changes is rebuilt from what arrived, and closed
            // if it is no longer there.
            if (_draft is { IsNew: false, Changes: 0 } open)
                _draft = fetched.Types.FirstOrDefault(t => t.Id == open.Saved.Id) is { } current
                    ? new AppointmentTypeDraft(_settings, current) : null;
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>Opens a type for editing, replacing whatever was open.</summary>
    void Open(ApptTypeSetupDto type)
    {
        // Without loaded settings there are no pay codes or tags to build a draft from, so the
        // click does nothing.
        if (_settings is null) return;
        // Replaces any open draft outright. TypeRow only calls this while the list shows, and the
        // list only shows when no draft is open.
        _draft = new AppointmentTypeDraft(_settings, type);
        _nameTouched = false;
        // Clears the previous card's save error so it does not appear on this type.
        _saveFailure = null;
    }

    /// <summary>Builds an empty type to fill in: nothing added until it is saved.</summary>
    void AddNew()
    {
        // Same guard as Open. The Add type button is also only drawn once settings exist.
        if (_settings is null) return;
        // Starts with no behaviour chosen, so CardBody shows only the category row until a
        // category is picked.
        _draft = AppointmentTypeDraft.New(_settings);
        _nameTouched = false;
        _saveFailure = null;
    }

    /// <summary>Retire, or bring back, through the same workflow a single list's retire uses.</summary>
    Task RetireAsync(ReferenceValue value, RetireMode mode)
        => Detail is { } d ? OnFlow.InvokeAsync(new ReferenceRetireWorkflow(Api, d.List, value, mode)) : Task.CompletedTask;

    /// <summary>
    /// Looks the id up among the loaded pay codes. An unknown id falls back to a plain label, so id
    /// 12 with no match reads "code 12", written with invariant digits.
    /// </summary>
    static string CodeName(ApptTypeSettingsDto s, int id)
        => s.PayCodes.FirstOrDefault(c => c.Id == id)?.Name ?? "code " + id.ToString(CultureInfo.InvariantCulture);

    // ---- editing --------------------------------------------------------------------

    void Set(Action change)
    {
        // Applies the change first, then clears _saveFailure, so a message from the last save
        // attempt does not stay beside values that have since changed. Every switch, segment,
        // palette, tag and picker edit goes through here.
        change();
        _saveFailure = null;
    }

    /// <summary>
    /// Bound to oninput, so this runs on every keystroke, and a null value reaches SetName as null.
    /// </summary>
    void TypeName(ChangeEventArgs e)
    {
        _draft?.SetName(e.Value?.ToString());
        // From now on, a name problem on a new or renamed type shows beside the field.
        _nameTouched = true;
        _saveFailure = null;
    }

    /// <summary>
    /// An empty or unparsable value becomes 0, the value of the "None chosen" option, so clearing
    /// the select reads as no code rather than failing.
    /// </summary>
    void PickCode(ChangeEventArgs e) => Set(()
        => _draft?.SetPayCode(int.TryParse(e.Value?.ToString(), NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var code) ? code : 0));

    /// <summary>A day the field is blanked or left unfinished is no date at all.</summary>
    void PickFrom(ChangeEventArgs e) => Set(() => _draft?.SetFrom(
        DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var day) ? day : null));

    /// <summary>Back asks before a draft's changes are lost, and the painted Cancel and Discard
    /// buttons reset directly: both say what they do, and neither has been lost without being
    /// seen.</summary>
    void AskBack()
    {
        // With unsaved changes, this only opens the confirm dialog, and the draft stays until
        // Discard and leave. With no changes, it leaves at once.
        if (_draft is { Changes: > 0 }) _askingBack = true;
        else Leave();
    }

    /// <summary>
    /// Wraps Leave as a Task so the confirm dialog's OnConfirm callback can take it.
    /// </summary>
    Task LeaveAsync() { Leave(); return Task.CompletedTask; }

    void Leave()
    {
        // Also closes the confirm dialog, because its Open parameter is bound to _askingBack.
        _askingBack = false;
        // A null draft switches BuildRenderTree back to the list on the next render.
        _draft = null;
        _saveFailure = null;
    }

    /// <summary>Cancel on a new type keeps nothing, so the list is where it was; on a type
    /// being edited it puts the card back the way it was saved and keeps the list.</summary>
    void DiscardOrCancel()
    {
        // The Cancel or Discard button only exists while a draft is open, so this guard covers a
        // click that lands after the draft is gone.
        if (_draft is null) return;
        // A new draft has nothing saved to go back to, so Cancel drops it and the list returns.
        if (_draft.IsNew) { Leave(); return; }
        // Puts an existing type's fields back to their saved values and keeps the card open.
        _draft.Discard();
        _nameTouched = false;
        _saveFailure = null;
    }

    async Task SaveAsync()
    {
        // The local copy means that, after the await, the method still works on the draft that was
        // sent, even if _draft has been replaced in the meantime.
        var draft = _draft;
        // The _saving check stops a second click from sending the same draft twice while the first
        // request is still out.
        if (draft is null || _saving) return;
        // Saving is what turns a touched name's message on, so an empty name the member
        // meant to fill in first uses the same words as one typed out and blanked.
        _nameTouched = true;
        // Set before the await so the footer shows "Saving…" and both buttons are disabled while
        // the request runs.
        _saving = true;
        _saveFailure = null;
        try
        {
            // Errors from the draft and from the API both land in the catch below. The card stays
            // open either way.
            await draft.SaveAsync(Api);
            // What the draft saved is the list now.
            _settings = draft.Settings;
            _nameTouched = false;
        }
        catch (Exception e)
        {
            // An InvalidOperationException's own message is shown as it stands. Any other
            // exception goes through ToUserMessage.
            _saveFailure = e is InvalidOperationException ? e.Message : e.ToUserMessage();
        }
        finally { _saving = false; }
    }

    // ---- template -------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The card and the list never render together. An open draft takes the whole panel.
        if (_draft is { } draft)
        {
            // Each helper sits in its own region, so every helper can number its sequence from 0
            // without clashing with the others.
            b.OpenRegion(0); CardHead(b, draft); b.CloseRegion();
            b.OpenRegion(1); CardBody(b, draft); b.CloseRegion();
            b.OpenRegion(2); CardFoot(b, draft); b.CloseRegion();
            return;
        }
        b.OpenRegion(3); ListHead(b); b.CloseRegion();
        b.OpenRegion(4); ListBody(b); b.CloseRegion();
    }

    /// <summary>
    /// The header shows the colour swatch, the name or "New shift type", the behaviour chip and a
    /// Retired chip for saved types only, and the record id.
    /// </summary>
    void CardHead(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rec-head");
        b.OpenElement(2, "button"); b.AddAttribute(3, "type", "button"); b.AddAttribute(4, "class", "tm-sq");
        b.AddAttribute(5, "title", "Back to the shift types"); b.AddAttribute(6, "aria-label", "Back to the shift types");
        // The back arrow goes through AskBack, so unsaved changes are confirmed first.
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AskBack));
        b.AddContent(8, "‹");
        b.CloseElement();
        b.OpenElement(9, "span"); b.AddAttribute(10, "class", "adm-rf-sw"); b.AddAttribute(11, "data-kc", draft.Colour);
        b.AddAttribute(12, "aria-hidden", "true");
        b.CloseElement();
        b.OpenElement(13, "span"); b.AddAttribute(14, "class", "tm-v");
        b.AddContent(15, draft.IsNew ? "New shift type" : draft.Saved.Name);
        b.CloseElement();
        if (!draft.IsNew)
        {
            Chip(b, 16, WorkKindSettings.BehaviourName(draft.Category));
            if (!draft.Saved.IsActive) Chip(b, 17, "Retired", "muted");
        }
        b.OpenComponent<DsRecordId>(18);
        b.AddComponentParameter(19, nameof(DsRecordId.Kind), "Shift type");
        // The object cast gives both arms of the conditional the same type, so a new type passes a
        // null Id.
        b.AddComponentParameter(20, nameof(DsRecordId.Id), draft.IsNew ? null : (object)draft.Saved.Id);
        b.CloseComponent();
        b.AddMarkupContent(21, "<span class=\"tm-gap\"></span>");
        b.CloseElement();
    }

    /// <summary>
    /// Lays out the edit column and, once a behaviour is known, the preview column beside it.
    /// </summary>
    void CardBody(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rec-body");
        b.OpenElement(2, "div"); b.AddAttribute(3, "class", "aty-page");
        b.OpenElement(4, "div"); b.AddAttribute(5, "class", "aty-in");
        b.OpenElement(6, "div"); b.AddAttribute(7, "class", "aty-ed stg-body");
        b.AddMarkupContent(8, "<div class=\"stg-g\">The type</div>");
        if (draft.IsNew)
            b.AddContent(9, Row(draft, AppointmentTypeDraft.Field.Category, Seg<WorkCategory>(
                Id(AppointmentTypeDraft.Field.Category),
                WorkKindSettings.Addable.Select(c => (c, WorkKindSettings.BehaviourName(c))).ToList(),
                draft.HasBehaviour ? draft.Category : null, draft.SetCategory, wrap: true)));
        else
            b.AddContent(10, Row(draft, AppointmentTypeDraft.Field.Category, null));
        // Until a new type has a behaviour, only the category row is drawn. Every other field, and
        // the preview, depends on that choice.
        if (draft.HasBehaviour)
        {
            b.OpenRegion(11); TypeFields(b, draft); b.CloseRegion();
            b.OpenRegion(12); OwedFields(b, draft); b.CloseRegion();
            b.OpenRegion(13); DatedFields(b, draft); b.CloseRegion();
        }
        b.CloseElement();
        // The preview receives the draft's Facts and is redrawn on each render, so it follows
        // every edit.
        if (draft.HasBehaviour)
        {
            b.OpenElement(14, "div"); b.AddAttribute(15, "class", "aty-side");
            b.OpenComponent<AppointmentTypePreview>(16);
            b.AddComponentParameter(17, nameof(AppointmentTypePreview.Facts), draft.Facts);
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>The name, colour and how a shift of the type is booked and worked.</summary>
    void TypeFields(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        // Shows a name problem only for a new type or a changed name, and only after the name is
        // touched. For example, a saved type opened with its name unchanged shows no name message
        // even if NameProblem is set.
        var nameProblem = (draft.IsNew || draft.Changed(AppointmentTypeDraft.Field.Name)) && _nameTouched
            ? draft.NameProblem : null;
        b.AddContent(0, Row(draft, AppointmentTypeDraft.Field.Name, n =>
        {
            n.OpenElement(0, "input"); n.AddAttribute(1, "class", "stg-search aty-name"); n.AddAttribute(2, "type", "text");
            // maxlength only limits what the browser lets someone type. The draft's own
            // NameProblem is what blocks a save.
            n.AddAttribute(3, "maxlength", AppointmentTypeDraft.NameMax); n.AddAttribute(4, "value", draft.Name); n.AddAttribute(5, "spellcheck", "true");
            n.AddAttribute(6, "disabled", !CanWrite);
            n.AddAttribute(7, "aria-labelledby", Id(AppointmentTypeDraft.Field.Name) + "-nm");
            n.AddAttribute(8, "aria-describedby", Id(AppointmentTypeDraft.Field.Name) + "-cap");
            // A null value leaves the attribute off the element, so aria-invalid appears only
            // while there is a problem.
            n.AddAttribute(9, "aria-invalid", nameProblem is null ? null : "true");
            n.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeName));
            n.CloseElement();
        }, nameProblem));

        // Built here rather than through Row so the caption can be ColourCaption, which adds any
        // other types sharing the colour. Unlike Row, data-fixed is always "1" on this row.
        b.OpenElement(1, "div"); b.AddAttribute(2, "class", "stg-row"); b.AddAttribute(3, "data-fixed", "1");
        b.AddAttribute(4, "data-changed", Changed(draft, AppointmentTypeDraft.Field.Colour));
        b.AddContent(5, Name(draft, AppointmentTypeDraft.Field.Colour, ColourCaption(draft)));
        b.OpenElement(6, "div"); b.AddAttribute(7, "class", "adm-rf-pal"); b.AddAttribute(8, "role", "radiogroup");
        b.AddAttribute(9, "aria-labelledby", Id(AppointmentTypeDraft.Field.Colour) + "-nm");
        // One radio button per palette key. C#'s foreach gives each iteration its own key, so each
        // click sets its own colour.
        foreach (var key in KindPalette.Keys)
        {
            var on = draft.Colour == key;
            b.OpenElement(10, "button"); b.AddAttribute(11, "type", "button"); b.AddAttribute(12, "class", "adm-rf-palo");
            b.AddAttribute(13, "role", "radio"); b.AddAttribute(14, "aria-checked", on ? "true" : "false");
            b.AddAttribute(15, "data-on", on ? "1" : "0"); b.AddAttribute(16, "disabled", !CanWrite);
            // The click works on the captured draft and routes through Set, so a colour pick also
            // clears the save error.
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => Set(() => draft.SetColour(key))));
            b.OpenElement(18, "span"); b.AddAttribute(19, "class", "adm-rf-sw"); b.AddAttribute(20, "data-kc", key);
            b.AddAttribute(21, "aria-hidden", "true");
            b.CloseElement();
            b.OpenElement(22, "span");
            b.AddContent(23, KindPalette.Word(key));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // When BookingFixed holds, the client rule, repeat, free-change and on-the-day rows become
        // fixed rows showing the draft's caption instead of a control.
        b.AddContent(24, Row(draft, AppointmentTypeDraft.Field.Clients, draft.BookingFixed ? null
            : Seg<WorkClientRule>(Id(AppointmentTypeDraft.Field.Clients), ClientRules, draft.Clients, draft.SetClients)));
        // With no offered tags, the row is fixed instead of showing an empty chip group.
        b.AddContent(25, Row(draft, AppointmentTypeDraft.Field.Tags, draft.OfferedTags.Count == 0 ? null : TagChips(draft)));
        // The site-hours switch is only offered when the draft asks for site hours. Otherwise the
        // row shows its caption alone.
        b.AddContent(26, Row(draft, AppointmentTypeDraft.Field.CountsTowardSite, draft.AsksSiteHours
            ? YesNo(Id(AppointmentTypeDraft.Field.CountsTowardSite), draft.CountsTowardSite, draft.SetCountsTowardSite) : null));
        b.AddContent(27, Row(draft, AppointmentTypeDraft.Field.CanRepeat, draft.BookingFixed ? null
            : YesNo(Id(AppointmentTypeDraft.Field.CanRepeat), draft.CanRepeat, draft.SetCanRepeat)));
        b.AddContent(28, Row(draft, AppointmentTypeDraft.Field.ChangedFreely, draft.BookingFixed ? null
            : YesNo(Id(AppointmentTypeDraft.Field.ChangedFreely), draft.ChangedFreely, draft.SetChangedFreely)));
        b.AddContent(29, Row(draft, AppointmentTypeDraft.Field.TravelInside,
            YesNo(Id(AppointmentTypeDraft.Field.TravelInside), draft.TravelInside, draft.SetTravelInside)));
        b.AddContent(30, Row(draft, AppointmentTypeDraft.Field.NoCheckOutNote,
            YesNo(Id(AppointmentTypeDraft.Field.NoCheckOutNote), draft.NoCheckOutNote, draft.SetNoCheckOutNote)));
        // A type done at a house gets a fixed row here, with no done-at-home choice.
        b.AddContent(31, Row(draft, AppointmentTypeDraft.Field.DoneAtHome, draft.AtHouse ? null
            : YesNo(Id(AppointmentTypeDraft.Field.DoneAtHome), draft.DoneAtHome, draft.SetDoneAtHome)));
        b.AddContent(32, Row(draft, AppointmentTypeDraft.Field.ShownToClient,
            YesNo(Id(AppointmentTypeDraft.Field.ShownToClient), draft.ShownToClient, draft.SetShownToClient)));
        b.AddContent(33, Row(draft, AppointmentTypeDraft.Field.OnTheDayCorrections, draft.BookingFixed ? null
            : YesNo(Id(AppointmentTypeDraft.Field.OnTheDayCorrections), draft.OnTheDayCorrections, draft.SetOnTheDayCorrections)));
        b.AddContent(34, Row(draft, AppointmentTypeDraft.Field.OnLeave,
            Seg<WorkOnLeave>(Id(AppointmentTypeDraft.Field.OnLeave), LeaveRules, draft.OnLeave, draft.SetOnLeave)));
    }

    /// <summary>What a shift of the type is paid, claimed and checked in.</summary>
    void OwedFields(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        // Pay, claim, check-in and travel. Rows appear, or become fixed, as other answers in the
        // draft change.
        b.AddMarkupContent(0, "<div class=\"stg-g\">What a shift is owed</div>");
        b.AddContent(1, Row(draft, AppointmentTypeDraft.Field.Paid,
            YesNo(Id(AppointmentTypeDraft.Field.Paid), draft.Paid, draft.SetPaid)));
        // The pay-source choice is only drawn for a paid type. Turning Paid off removes the row.
        if (draft.Paid)
            b.AddContent(2, Row(draft, AppointmentTypeDraft.Field.PayFrom,
                Seg<WorkPayCodeFrom>(Id(AppointmentTypeDraft.Field.PayFrom), PayFroms, draft.PayFrom, draft.SetPayFrom)));
        // Shown only when the draft asks for a code. Unlike the name, its problem line shows at
        // once, with no touch gate.
        if (draft.AsksCode)
        {
            var codeProblem = draft.CodeProblem;
            b.AddContent(3, Row(draft, AppointmentTypeDraft.Field.PayCode, s =>
            {
                s.OpenElement(0, "select"); s.AddAttribute(1, "class", "stg-sel"); s.AddAttribute(2, "disabled", !CanWrite);
                s.AddAttribute(3, "aria-labelledby", Id(AppointmentTypeDraft.Field.PayCode) + "-nm");
                s.AddAttribute(4, "aria-describedby", Id(AppointmentTypeDraft.Field.PayCode) + "-cap");
                s.AddAttribute(5, "aria-invalid", codeProblem is null ? null : "true");
                // The select's value is the code's invariant digits, and 0 selects "None chosen".
                // This matches what PickCode parses back.
                s.AddAttribute(6, "value", draft.PayCode.ToString(CultureInfo.InvariantCulture));
                s.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickCode));
                s.OpenElement(8, "option"); s.AddAttribute(9, "value", "0");
                s.AddContent(10, "None chosen");
                s.CloseElement();
                foreach (var code in draft.PayCodes)
                {
                    s.OpenElement(11, "option"); s.AddAttribute(12, "value", code.Id.ToString(CultureInfo.InvariantCulture));
                    s.AddContent(13, code.Name);
                    s.CloseElement();
                }
                s.CloseElement();
            }, codeProblem));
        }
        // Billable is a switch only when the draft can be claimed. Otherwise it is a fixed row.
        b.AddContent(4, Row(draft, AppointmentTypeDraft.Field.Billable, draft.CanClaim
            ? YesNo(Id(AppointmentTypeDraft.Field.Billable), draft.Billable, draft.SetBillable) : null));
        b.AddContent(5, Row(draft, AppointmentTypeDraft.Field.CheckIn,
            Seg<WorkCheckIn>(Id(AppointmentTypeDraft.Field.CheckIn), CheckIns, draft.CheckIn, draft.SetCheckIn)));
        // For a type that does not ask for a place, these three rows are left out entirely rather
        // than shown fixed.
        if (draft.AsksPlace)
        {
            b.AddContent(6, Row(draft, AppointmentTypeDraft.Field.MeasuresPlace,
                YesNo(Id(AppointmentTypeDraft.Field.MeasuresPlace), draft.MeasuresPlace, draft.SetMeasuresPlace)));
            b.AddContent(7, Row(draft, AppointmentTypeDraft.Field.NoTimePenalty,
                YesNo(Id(AppointmentTypeDraft.Field.NoTimePenalty), draft.NoTimePenalty, draft.SetNoTimePenalty)));
            b.AddContent(8, Row(draft, AppointmentTypeDraft.Field.MedicationTick,
                YesNo(Id(AppointmentTypeDraft.Field.MedicationTick), draft.MedicationTick, draft.SetMedicationTick)));
        }
        b.AddContent(9, Row(draft, AppointmentTypeDraft.Field.Km,
            Seg<WorkKmPolicy>(Id(AppointmentTypeDraft.Field.Km), KmRules, draft.Km, draft.SetKm)));
        b.AddContent(10, Row(draft, AppointmentTypeDraft.Field.Travel,
            YesNo(Id(AppointmentTypeDraft.Field.Travel), draft.Travel, draft.SetTravel)));
    }

    /// <summary>The day a change starts, and the changes already set for later days.</summary>
    void DatedFields(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        // A new type has no saved rules for a change to start from, so it gets an explanation
        // instead of a date field.
        if (draft.IsNew)
        {
            b.AddMarkupContent(0, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">A new type does what is set here from its first shift. Once it is saved, a change to what a shift is owed takes the day it starts.</span></div>");
            return;
        }
        // The row is marked changed only when a start day has been chosen, not when other fields
        // have changed.
        b.OpenElement(1, "div"); b.AddAttribute(2, "class", "stg-row"); b.AddAttribute(3, "data-changed", draft.FromChosen ? "1" : "0");
        b.OpenElement(4, "span"); b.AddAttribute(5, "class", "stg-nmw");
        // The ids here are written by hand, so they must match the aria-labelledby and
        // aria-describedby values passed to the date field below.
        b.AddMarkupContent(6, "<span class=\"stg-name\"><span class=\"stg-nm\" id=\"aty-from-nm\">Changes start on</span></span>");
        b.OpenElement(7, "span"); b.AddAttribute(8, "class", "stg-cap"); b.AddAttribute(9, "id", "aty-from-cap");
        b.AddContent(10, draft.FromCaption);
        b.CloseElement();
        b.CloseElement();
        b.OpenComponent<DsDateField<string>>(11);
        b.AddComponentParameter(12, nameof(DsDateField<string>.Class), "stg-att-date");
        // Min and Value both use Iso's yyyy-MM-dd, the same form PickFrom parses back, so a picked
        // day round-trips. Min stops the picker going before the draft's Earliest.
        b.AddComponentParameter(13, nameof(DsDateField<string>.Min), Iso(draft.Earliest));
        b.AddComponentParameter(14, nameof(DsDateField<string>.Value), Iso(draft.From));
        b.AddComponentParameter(15, nameof(DsDateField<string>.Disabled), !CanWrite);
        b.AddComponentParameter(16, "aria-labelledby", "aty-from-nm");
        b.AddComponentParameter(17, "aria-describedby", "aty-from-cap");
        b.AddComponentParameter(18, nameof(DsDateField<string>.OnChange),
            EventCallback.Factory.Create<ChangeEventArgs>(this, PickFrom));
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(19, "div"); b.AddAttribute(20, "class", "stg-g");
        b.AddContent(21, "Changes already set for later days");
        b.OpenElement(22, "span"); b.AddAttribute(23, "class", "stg-gn");
        // The count and the lines below come from the saved type's Upcoming list, not from the
        // draft, so an unsaved change is never listed here.
        b.AddContent(24, draft.Saved.Upcoming.Count);
        b.CloseElement();
        b.CloseElement();
        if (draft.Saved.Upcoming.Count == 0)
            b.AddMarkupContent(25, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">None. What a shift is owed stays as above until someone changes it.</span></div>");
        foreach (var change in draft.Saved.Upcoming)
        {
            b.OpenElement(26, "div"); b.AddAttribute(27, "class", "stg-row"); b.AddAttribute(28, "data-fixed", "1");
            b.OpenElement(29, "span"); b.AddAttribute(30, "class", "stg-fixed");
            b.AddContent(31, draft.UpcomingLine(change));
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// The save bar is drawn only for members who can write. The confirm dialog is drawn always,
    /// because the back arrow's AskBack can open it for anyone.
    /// </summary>
    void CardFoot(RenderTreeBuilder b, AppointmentTypeDraft draft)
    {
        if (CanWrite)
        {
            b.OpenElement(0, "div"); b.AddAttribute(1, "class", "stg-foot");
            b.OpenElement(2, "span"); b.AddAttribute(3, "class", "stg-draft");
            b.AddContent(4, DraftLine(draft));
            b.CloseElement();
            // A failed save's message takes the place of the draft's own problem. A problem is
            // only shown once there is a change, so an untouched card is not flagged.
            if (_saveFailure is { } failure)
            {
                b.OpenElement(5, "span"); b.AddAttribute(6, "class", "dbad"); b.AddAttribute(7, "role", "alert");
                b.AddContent(8, failure);
                b.CloseElement();
            }
            else if (draft.Changes > 0 && draft.FirstProblem is { } problem)
            {
                b.OpenElement(9, "span"); b.AddAttribute(10, "class", "dbad");
                b.AddContent(11, problem);
                b.CloseElement();
            }
            b.OpenElement(12, "button"); b.AddAttribute(13, "type", "button"); b.AddAttribute(14, "class", "ds-btn-control");
            // Read as _saving || (!IsNew && Changes == 0). Cancel on a new type stays enabled even
            // with no changes, while Discard on a saved type needs something to discard.
            b.AddAttribute(15, "disabled", _saving || !draft.IsNew && draft.Changes == 0);
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardOrCancel));
            b.AddContent(17, draft.IsNew ? "Cancel" : "Discard");
            b.CloseElement();
            b.OpenElement(18, "button"); b.AddAttribute(19, "type", "button"); b.AddAttribute(20, "class", "ds-btn-primary");
            b.AddAttribute(21, "data-size", "band"); b.AddAttribute(22, "data-key", "save");
            // Save needs at least one change and no problem. For example, a new type whose name is
            // still blank keeps Save disabled while FirstProblem reports it.
            b.AddAttribute(23, "disabled", _saving || draft.Changes == 0 || draft.FirstProblem != null);
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // The label shows the save state first, then the kind of draft.
            b.AddContent(25, _saving ? "Saving…" : draft.IsNew ? "Add type" : "Save");
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenComponent<DsConfirm>(26);
        // Bound to _askingBack, which AskBack sets and Leave or Keep editing clears.
        b.AddComponentParameter(27, nameof(DsConfirm.Open), _askingBack);
        b.AddComponentParameter(28, nameof(DsConfirm.Title), "Leave without saving?");
        b.AddComponentParameter(29, nameof(DsConfirm.Body), LeaveBody(draft));
        b.AddComponentParameter(30, nameof(DsConfirm.ConfirmLabel), "Discard and leave");
        b.AddComponentParameter(31, nameof(DsConfirm.CancelLabel), "Keep editing");
        b.AddComponentParameter(32, nameof(DsConfirm.Danger), true);
        b.AddComponentParameter(33, nameof(DsConfirm.OnConfirm), EventCallback.Factory.Create(this, LeaveAsync));
        // Keep editing closes the dialog and leaves the draft and its changes as they were.
        b.AddComponentParameter(34, nameof(DsConfirm.OnCancel), EventCallback.Factory.Create(this, () => { _askingBack = false; }));
        b.CloseComponent();
    }

    /// <summary>
    /// The list header holds the back button, the organisation chip, a count of types once they are
    /// loaded, the guide button and Add type.
    /// </summary>
    void ListHead(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rec-head");
        b.OpenElement(2, "button"); b.AddAttribute(3, "type", "button"); b.AddAttribute(4, "class", "adm-back-sq");
        b.AddAttribute(5, "title", "Back to the list of reference lists (Alt+←)");
        b.AddAttribute(6, "aria-label", "Back to the list of reference lists");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        b.AddContent(8, "‹");
        b.CloseElement();
        b.AddMarkupContent(9, "<span class=\"tm-v\">Shift types</span>");
        Chip(b, 10, "Your organisation's", "info");
        if (_settings is { } loaded)
            Chip(b, 11, loaded.Types.Count == 1 ? "1 type" : $"{loaded.Types.Count:N0} types");
        b.AddMarkupContent(12, "<span class=\"tm-gap\"></span>");
        // The guide button is drawn only when the parent has bound OnGuide.
        if (OnGuide.HasDelegate)
        {
            b.OpenElement(13, "button"); b.AddAttribute(14, "type", "button"); b.AddAttribute(15, "class", "tm-btn");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGuide));
            b.AddContent(17, "What the settings mean");
            b.CloseElement();
        }
        // Add type needs both write permission and loaded settings, since AddNew does nothing
        // without them.
        if (CanWrite && _settings is not null)
        {
            b.OpenElement(18, "button"); b.AddAttribute(19, "type", "button"); b.AddAttribute(20, "class", "tm-btn");
            b.AddAttribute(21, "data-t", "accent");
            b.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
            b.AddContent(23, "+ Add type");
            b.CloseElement();
        }
        b.CloseElement();
    }

    void ListBody(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rec-body");
        // An error takes priority over an older list still held in _settings. Only a load that
        // clears _failure brings the list back.
        if (_failure is { } failure)
        {
            b.OpenElement(2, "div"); b.AddAttribute(3, "class", "adm-sec");
            b.OpenComponent<DsStateInlineError>(4);
            b.AddComponentParameter(5, nameof(DsStateInlineError.Title), "The shift types did not load");
            b.AddComponentParameter(6, nameof(DsStateInlineError.Message), failure);
            b.AddComponentParameter(7, nameof(DsStateInlineError.ChildContent), (RenderFragment)(c =>
            {
                c.OpenElement(0, "button"); c.AddAttribute(1, "class", "pctl"); c.AddAttribute(2, "type", "button");
                // Try again reruns LoadAsync as an EventCallback, so the panel re-renders once the
                // fetch finishes, whether it succeeds or fails again.
                c.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                c.AddContent(4, "Try again");
                c.CloseElement();
            }));
            b.CloseComponent();
            b.CloseElement();
        }
        else if (_settings is not { } settings)
        {
            b.OpenElement(8, "div"); b.AddAttribute(9, "class", "adm-sec");
            b.OpenComponent<DsStateLoading>(10);
            b.AddComponentParameter(11, nameof(DsStateLoading.Lines), 6);
            b.AddComponentParameter(12, nameof(DsStateLoading.Label), "Loading the shift types");
            b.CloseComponent();
            b.CloseElement();
        }
        else
        {
            // Types, then tags, then the fixed rules, each in its own region.
            b.OpenRegion(13); TypeList(b, settings); b.CloseRegion();
            b.OpenRegion(14); TagList(b, settings); b.CloseRegion();
            b.OpenRegion(15); RuleList(b); b.CloseRegion();
        }
        b.CloseElement();
    }

    void TypeList(RenderTreeBuilder b, ApptTypeSettingsDto settings)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-sec");
        b.OpenElement(2, "span"); b.AddAttribute(3, "class", "tm-k");
        // The hint changes with permission, because only writers get the pencil and the ability to
        // change a type.
        b.AddContent(4, CanWrite
            ? "What each type is called and looks like on the roster, and what a shift of it is paid, claimed and checked in. Click a type, or its pencil, to change any of it and see the type on the roster."
            : "What each type is called and looks like on the roster, and what a shift of it is paid, claimed and checked in. Click a type to read it and see it on the roster.");
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(5, "div"); b.AddAttribute(6, "class", "adm-sec");
        // The empty message is drawn above the values container, which is still drawn even when it
        // holds no rows.
        if (settings.Types.Count == 0)
        {
            b.OpenElement(7, "div"); b.AddAttribute(8, "class", "tm-empty");
            b.AddContent(9, CanWrite ? "No shift types yet. Add type makes the first." : "No shift types yet.");
            b.CloseElement();
        }
        b.OpenElement(10, "div"); b.AddAttribute(11, "class", "adm-rf-vals");
        foreach (var type in settings.Types)
        {
            // Each row sits in its own region, so TypeRow's fixed sequence numbers do not clash
            // from one type to the next.
            b.OpenRegion(12); TypeRow(b, settings, type); b.CloseRegion();
        }
        b.CloseElement();
        b.CloseElement();
    }

    void TypeRow(RenderTreeBuilder b, ApptTypeSettingsDto settings, ApptTypeSetupDto t)
    {
        // The matching reference value gives this row its usage line and its retire or bring-back
        // actions. When no value matches, v is null and those parts are skipped.
        var v = Values.FirstOrDefault(x => x.Id == t.Id);
        var retired = !t.IsActive;
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rf-vrow"); b.AddAttribute(2, "data-retired", retired ? "1" : "0");
        b.OpenElement(3, "button"); b.AddAttribute(4, "type", "button"); b.AddAttribute(5, "class", "aty-open");
        b.AddAttribute(6, "aria-label", "Open " + t.Name);
        // The whole name area is one button that opens the type, the same as the pencil.
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create(this, () => Open(t)));
        b.OpenElement(8, "span"); b.AddAttribute(9, "class", "adm-rf-vstack");
        b.OpenElement(10, "span"); b.AddAttribute(11, "class", "adm-rf-vline");
        b.OpenElement(12, "span"); b.AddAttribute(13, "class", "adm-rf-sw"); b.AddAttribute(14, "data-kc", t.Colour);
        b.AddAttribute(15, "aria-hidden", "true");
        b.CloseElement();
        b.OpenElement(16, "span"); b.AddAttribute(17, "class", "adm-rf-vn");
        b.AddContent(18, t.Name);
        b.CloseElement();
        Chip(b, 19, WorkKindSettings.BehaviourName(t.Category));
        // Shows the tags whose ids are on the type, in the order of the settings' tag list, not
        // the type's own order.
        foreach (var tag in settings.Tags.Where(x => t.TagIds.Contains(x.Id)))
            Chip(b, 20, tag.Name, "info");
        if (retired) Chip(b, 21, "Retired", "muted");
        // The chip takes the From day of the first entry in Upcoming.
        if (t.Upcoming.Count > 0) Chip(b, 22, "Changes from " + AppointmentTypeDraft.Day(t.Upcoming[0].From), "info");
        b.CloseElement();
        b.OpenElement(23, "span"); b.AddAttribute(24, "class", "tm-k");
        // The summary line names pay codes through CodeName, so an unknown code id still reads as
        // "code N".
        b.AddContent(25, AppointmentTypeDraft.Line(t, id => CodeName(settings, id)));
        b.CloseElement();
        // Only active types get this warning, and it shows whenever PaidWithoutCode returns
        // something for the type's pay settings.
        if (t.IsActive && WorkKindSettings.PaidWithoutCode(t.Paid, t.PayFrom, t.PayCode) != null)
            b.AddMarkupContent(26, "<span class=\"tm-k aty-warn\">Paid with no pay code: it cannot be saved, and the pay run is refused, until one is chosen.</span>");
        b.CloseElement();
        b.CloseElement();
        if (v is not null && v.ShowUsage)
        {
            b.OpenElement(27, "span"); b.AddAttribute(28, "class", "tm-k adm-rf-use");
            b.AddContent(29, v.Usage);
            b.CloseElement();
        }
        if (CanWrite)
        {
            b.OpenElement(30, "span"); b.AddAttribute(31, "class", "adm-rf-acts");
            Act(b, 32, "Change " + t.Name + ": its name, colour and what a shift is owed", "Change " + t.Name,
                EventCallback.Factory.Create(this, () => Open(t)), null);
            if (v is not null && Detail is not null)
            {
                // Retire needs a value that is not retired, a list that allows retiring, and no
                // pin. A pinned, active value shows a Built in chip instead, with the pin's text
                // as its title.
                if (!v.IsRetired && Detail.List.CanRetire && v.Pinned == null)
                    Act(b, 33, "Retire " + t.Name, "Retire " + t.Name,
                        EventCallback.Factory.Create(this, () => RetireAsync(v, RetireMode.Retire)), "⊘");
                else if (v.Pinned is { } pinned && !v.IsRetired)
                    Chip(b, 34, "Built in", title: pinned);
                // Bring back is offered for any retired value, whether or not the list itself
                // allows retiring.
                if (v.IsRetired)
                    Act(b, 35, "Bring " + t.Name + " back into the pickers", "Bring " + t.Name + " back into the pickers",
                        EventCallback.Factory.Create(this, () => RetireAsync(v, RetireMode.Restore)), "↺");
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// The tag section shows its count, the explanation, the tag rows, a new-tag row for writers,
    /// and any tag error.
    /// </summary>
    void TagList(RenderTreeBuilder b, ApptTypeSettingsDto settings)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-sec");
        b.OpenElement(2, "div"); b.AddAttribute(3, "class", "stg-g");
        b.AddContent(4, "Tags");
        b.OpenElement(5, "span"); b.AddAttribute(6, "class", "stg-gn");
        b.AddContent(7, settings.Tags.Count);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(8, "<span class=\"tm-k\">Shown beside a type's name in every picker. Two types may share a name when their tags differ, such as Sleepover with Residential and Sleepover without it. A type takes its tags on its own page.</span>");
        b.OpenElement(9, "div"); b.AddAttribute(10, "class", "adm-rf-vals");
        foreach (var tag in settings.Tags)
        {
            b.OpenRegion(11); TagRow(b, tag); b.CloseRegion();
        }
        b.CloseElement();
        if (CanWrite)
        {
            b.OpenElement(12, "div"); b.AddAttribute(13, "class", "adm-rf-vrow");
            b.OpenElement(14, "input"); b.AddAttribute(15, "class", "stg-search aty-name"); b.AddAttribute(16, "type", "text");
            b.AddAttribute(17, "maxlength", TagNameMax); b.AddAttribute(18, "value", _newTag); b.AddAttribute(19, "spellcheck", "true");
            b.AddAttribute(20, "placeholder", "A new tag, such as Community"); b.AddAttribute(21, "aria-label", "A new tag");
            // Keeps _newTag in step with each keystroke, so both Enter and the button read the
            // current text.
            b.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _newTag = e.Value?.ToString() ?? string.Empty; }));
            b.AddAttribute(23, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, NewTagKeyAsync));
            b.CloseElement();
            b.OpenElement(24, "span"); b.AddAttribute(25, "class", "adm-rf-acts");
            b.OpenElement(26, "button"); b.AddAttribute(27, "type", "button"); b.AddAttribute(28, "class", "tm-btn");
            // Disabled while any tag request is running, or when the text is only spaces, since
            // the request sends the trimmed name.
            b.AddAttribute(29, "data-t", "accent"); b.AddAttribute(30, "disabled", _tagSaving || _newTag.Trim().Length == 0);
            b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTagAsync));
            b.AddContent(32, "+ Add tag");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        // Any tag request, whether add, rename or retire, reports its failure here under the whole
        // list, even to members who cannot write.
        if (_tagFailure is { } failure)
        {
            b.OpenElement(33, "span"); b.AddAttribute(34, "class", "dbad"); b.AddAttribute(35, "role", "alert");
            b.AddContent(36, failure);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Only one tag can be renamed at a time: the row whose Id equals _tagEditing shows an input,
    /// and every other row shows as normal.
    /// </summary>
    void TagRow(RenderTreeBuilder b, ApptTypeTagDto tag)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-rf-vrow"); b.AddAttribute(2, "data-retired", tag.IsActive ? "0" : "1");
        if (_tagEditing == tag.Id)
        {
            b.OpenElement(3, "input"); b.AddAttribute(4, "class", "stg-search aty-name"); b.AddAttribute(5, "type", "text");
            b.AddAttribute(6, "maxlength", TagNameMax); b.AddAttribute(7, "value", _tagText); b.AddAttribute(8, "spellcheck", "true");
            b.AddAttribute(9, "aria-label", "New name for the tag " + tag.Name);
            b.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _tagText = e.Value?.ToString() ?? string.Empty; }));
            b.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TagKeyAsync));
            b.CloseElement();
            b.OpenElement(12, "span"); b.AddAttribute(13, "class", "adm-rf-acts");
            b.OpenElement(14, "button"); b.AddAttribute(15, "type", "button"); b.AddAttribute(16, "class", "tm-btn");
            b.AddAttribute(17, "disabled", _tagSaving);
            // Cancel only clears _tagEditing. The typed text stays in _tagText until EditTag
            // replaces it.
            b.AddAttribute(18, "onclick", EventCallback.Factory.Create(this, () => { _tagEditing = null; }));
            b.AddContent(19, "Cancel");
            b.CloseElement();
            b.OpenElement(20, "button"); b.AddAttribute(21, "type", "button"); b.AddAttribute(22, "class", "tm-btn");
            b.AddAttribute(23, "data-t", "accent"); b.AddAttribute(24, "disabled", _tagSaving || _tagText.Trim().Length == 0);
            b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RenameTagAsync));
            b.AddContent(26, "Save");
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            b.OpenElement(27, "span"); b.AddAttribute(28, "class", "adm-rf-vstack");
            b.OpenElement(29, "span"); b.AddAttribute(30, "class", "adm-rf-vline");
            b.OpenElement(31, "span"); b.AddAttribute(32, "class", "adm-rf-vn");
            b.AddContent(33, tag.Name);
            b.CloseElement();
            // The three built-in flags each add a chip with a title explaining that behaviour. A
            // tag may carry more than one of them.
            if (tag.Residential)
                Chip(b, 34, "Built in · at a house",
                    title: "A type with it is booked for a house: on the house's roster, with the house mark");
            if (tag.OneClientSignIn)
                Chip(b, 35, "Built in · one client sign-in",
                    title: "Signing in during your own shift of a type with it, with one client, shows that client only");
            if (tag.Office)
                Chip(b, 36, "Built in · starts at the office",
                    title: "A shift of a type with it starts at the staff member's own office, not the client's home");
            if (!tag.IsActive) Chip(b, 37, "Retired", "muted");
            b.CloseElement();
            b.OpenElement(38, "span"); b.AddAttribute(39, "class", "tm-k");
            // The count of types carrying the tag, reading "On 1 type" or "On N types" with N0
            // grouping.
            b.AddContent(40, tag.Types == 1 ? "On 1 type" : $"On {tag.Types:N0} types");
            b.CloseElement();
            b.CloseElement();
            if (CanWrite)
            {
                b.OpenElement(41, "span"); b.AddAttribute(42, "class", "adm-rf-acts");
                Act(b, 43, "Rename " + tag.Name, "Rename " + tag.Name, EventCallback.Factory.Create(this, () => EditTag(tag)), null);
                // Retire is offered only for an active tag with none of the three built-in flags.
                // Bring back is offered for any retired tag, including a built-in one.
                if (!tag.Residential && !tag.OneClientSignIn && !tag.Office && tag.IsActive)
                    Act(b, 44, "Retire " + tag.Name + ": it stays on its types and is offered to no more", "Retire " + tag.Name,
                        EventCallback.Factory.Create(this, () => SetTagActiveAsync(tag, false)), "⊘", _tagSaving);
                else if (!tag.IsActive)
                    Act(b, 45, "Bring " + tag.Name + " back", "Bring " + tag.Name + " back",
                        EventCallback.Factory.Create(this, () => SetTagActiveAsync(tag, true)), "↺", _tagSaving);
                b.CloseElement();
            }
        }
        b.CloseElement();
    }

    void RuleList(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "adm-sec");
        b.OpenElement(2, "div"); b.AddAttribute(3, "class", "wf-will");
        b.AddMarkupContent(4, "<span class=\"wf-wt\">How this list behaves</span>");
        foreach (var rule in Rules)
        {
            b.OpenElement(5, "span"); b.AddAttribute(6, "class", "wf-wl");
            b.AddMarkupContent(7, "<span>›</span>");
            b.OpenElement(8, "span");
            b.AddContent(9, rule);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The region lets callers pass any sequence number. Tone and Title are only passed when given,
    /// so DsChip's own defaults apply otherwise.
    /// </summary>
    static void Chip(RenderTreeBuilder b, int seq, string label, string? tone = null, string? title = null)
    {
        b.OpenRegion(seq);
        b.OpenComponent<DsChip>(0);
        b.AddComponentParameter(1, nameof(DsChip.Label), label);
        if (tone is not null) b.AddComponentParameter(2, nameof(DsChip.Tone), tone);
        if (title is not null) b.AddComponentParameter(3, nameof(DsChip.Title), title);
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>A square action button: a pencil when no glyph is given.</summary>
    static void Act(RenderTreeBuilder b, int seq, string title, string label, EventCallback click, string? glyph,
        bool disabled = false)
    {
        // The region lets each caller pick one sequence number for the whole button.
        b.OpenRegion(seq);
        b.OpenElement(0, "button"); b.AddAttribute(1, "type", "button"); b.AddAttribute(2, "class", "tm-sq");
        b.AddAttribute(3, "title", title); b.AddAttribute(4, "aria-label", label);
        b.AddAttribute(5, "disabled", disabled);
        b.AddAttribute(6, "onclick", click);
        // With no glyph, a 13px pencil icon is drawn. Otherwise the glyph text is drawn, such as
        // "⊘" or "↺".
        if (glyph is null)
        {
            b.OpenComponent<DsStrokeIcon>(7);
            b.AddComponentParameter(8, nameof(DsStrokeIcon.Kind), "pencil");
            b.AddComponentParameter(9, nameof(DsStrokeIcon.Size), "13px");
            b.CloseComponent();
        }
        else b.AddContent(10, glyph);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Builds the element id prefix for a field, for example Field.PayCode gives "aty-paycode".
    /// Name adds "-nm" and "-cap" to it, and the controls point their aria attributes at those.
    /// </summary>
    static string Id(AppointmentTypeDraft.Field f) => "aty-" + f.ToString().ToLowerInvariant();

    /// <summary>
    /// The only date form the date field is given, and the same form PickFrom parses back.
    /// </summary>
    static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Used as maxlength on both the new-tag input and the rename input.
    /// </summary>
    const int TagNameMax = 40;
    /// <summary>
    /// The id of the tag being renamed, or null when no row is in rename mode.
    /// </summary>
    int? _tagEditing;
    /// <summary>
    /// The rename text, seeded by EditTag with the tag's current name.
    /// </summary>
    string _tagText = "";
    /// <summary>
    /// Cleared only after a successful add. A refused add keeps the text so it can be corrected.
    /// </summary>
    string _newTag = "";
    /// <summary>
    /// A single flag shared by add, rename and retire, so only one tag request runs at a time.
    /// </summary>
    bool _tagSaving;
    /// <summary>
    /// Set from a refused result's Problem or from a thrown exception, and cleared when a new
    /// request starts or a rename begins.
    /// </summary>
    string? _tagFailure;

    /// <summary>The word of work a field's name stands as in the service's own terms, where it
    /// has one.</summary>
    static Raldalio.Client.Words.Term? TermOf(AppointmentTypeDraft.Field f) => f switch
    {
        AppointmentTypeDraft.Field.Paid => Raldalio.Client.Words.Terms.Paid,
        AppointmentTypeDraft.Field.Billable => Raldalio.Client.Words.Terms.Claimed,
        _ => null,
    };

    /// <summary>
    /// Lists the other types already using the draft's colour, leaving out the draft's own Id. For
    /// example, with two other types A and B on the same colour, the caption gains " Teal is also
    /// on A, B.", where Teal stands for the colour's own word. With no settings, or no other type
    /// on the colour, nothing is added.
    /// </summary>
    string ColourCaption(AppointmentTypeDraft d)
    {
        var elsewhere = _settings?.Types.Where(t => t.Id != d.Saved.Id && t.Colour == d.Colour)
            .Select(t => t.Name).ToList() ?? [];
        return d.Caption(AppointmentTypeDraft.Field.Colour)
            + (elsewhere.Count == 0 ? "" : $" {KindPalette.Word(d.Colour)} is also on {string.Join(", ", elsewhere)}.");
    }

    /// <summary>
    /// A new type is never marked changed, because every field on it is new.
    /// </summary>
    static string Changed(AppointmentTypeDraft d, AppointmentTypeDraft.Field f)
        => d.IsNew || !d.Changed(f) ? "0" : "1";

    /// <summary>
    /// For a saved type with 2 changes and a changed start day, this reads "2 unsaved changes. What
    /// a shift is owed changes from " followed by the day. A new type's line depends only on
    /// whether a behaviour has been chosen yet.
    /// </summary>
    static string DraftLine(AppointmentTypeDraft d)
    {
        if (!d.IsNew) return d.Changes == 0 ? "No unsaved changes."
            : (d.Changes == 1 ? "1 unsaved change" : $"{d.Changes} unsaved changes")
            + (d.DatedChanged ? ". What a shift is owed changes from " + AppointmentTypeDraft.Day(d.From) + "." : ".");
        return !d.HasBehaviour ? "Choose what the new type works like." : "A new type. Add type makes it.";
    }

    /// <summary>
    /// For a new type the count is left out, since none of it exists yet. For a saved type it names
    /// the changes and the type.
    /// </summary>
    static string LeaveBody(AppointmentTypeDraft d) => d.IsNew
        ? "The new type has not been added. Leaving drops what was set for it."
        : (d.Changes == 1 ? "1 change" : $"{d.Changes} changes") + " to " + d.Saved.Name + " are not saved. Leaving drops them.";

    /// <summary>Label, caption, and a problem line where one applies, so a row that cannot
    /// be saved says so beside the field rather than in a saved hint.</summary>
    static RenderFragment Name(AppointmentTypeDraft d, AppointmentTypeDraft.Field f, string caption,
        string? problem = null) => b =>
    {
        // Paid and Billable use the shared term component. Every other field uses the draft's
        // FieldName.
        var term = TermOf(f);
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "stg-nmw");
        b.OpenElement(2, "span"); b.AddAttribute(3, "class", "stg-name");
        b.OpenElement(4, "span"); b.AddAttribute(5, "class", "stg-nm"); b.AddAttribute(6, "id", Id(f) + "-nm");
        if (term is not null)
        {
            b.OpenComponent<DsTerm>(7);
            b.AddComponentParameter(8, nameof(DsTerm.Of), term);
            b.CloseComponent();
        }
        else b.AddContent(9, AppointmentTypeDraft.FieldName(f));
        b.CloseElement();
        // The Unsaved chip marks only changed fields of a saved type, matching the data-changed
        // flag that Row sets.
        if (!d.IsNew && d.Changed(f))
        {
            b.OpenComponent<DsChip>(10);
            b.AddComponentParameter(11, nameof(DsChip.Label), "Unsaved");
            b.AddComponentParameter(12, nameof(DsChip.Tone), "info");
            b.CloseComponent();
        }
        b.CloseElement();
        b.OpenElement(13, "span"); b.AddAttribute(14, "class", "stg-cap"); b.AddAttribute(15, "id", Id(f) + "-cap");
        b.AddContent(16, caption);
        b.CloseElement();
        // The problem span is an alert, so its text is announced when it appears.
        if (problem is not null)
        {
            b.OpenElement(17, "span"); b.AddAttribute(18, "class", "dbad"); b.AddAttribute(19, "role", "alert");
            b.AddContent(20, problem);
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>Name on the left, control on the right: the roster's settings panel's row,
    /// so nothing depends on a label being above a control rather than beside it.
    /// A <c>null</c> control is a fixed row: one answer, shown in full, rather than leaving
    /// the row's right side empty.</summary>
    static RenderFragment Row(AppointmentTypeDraft d, AppointmentTypeDraft.Field f, RenderFragment? control,
        string? problem = null) => b =>
    {
        // data-fixed is set only for a null control. A null attribute value leaves the attribute
        // off, so a row with a control carries no data-fixed.
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "stg-row"); b.AddAttribute(2, "data-changed", Changed(d, f));
        b.AddAttribute(3, "data-fixed", control is null ? "1" : null);
        // The caption always comes from the draft for this field, and the problem, when given, is
        // passed on to Name.
        b.AddContent(4, Name(d, f, d.Caption(f), problem));
        b.AddContent(5, control);
        b.CloseElement();
    };

    /// <summary>Several named tags, any or none. A retired tag a type already carries still
    /// shows, marked as retired: a type keeps what it was set to, and unticking it is what
    /// takes it off.</summary>
    RenderFragment TagChips(AppointmentTypeDraft d) => b =>
    {
        // A group with a name and a description, and pressed-state chips, because those are
        // what changes to a selection say: the selection is read back to somebody who is not
        // sighted, in the words the screen is showing.
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "ds-chips"); b.AddAttribute(2, "role", "group");
        // Points at the same "-nm" and "-cap" ids that Name writes for the Tags row.
        b.AddAttribute(3, "aria-labelledby", Id(AppointmentTypeDraft.Field.Tags) + "-nm");
        b.AddAttribute(4, "aria-describedby", Id(AppointmentTypeDraft.Field.Tags) + "-cap");
        foreach (var t in d.OfferedTags)
        {
            // The local copy gives each chip's click its own tag, not a shared loop variable.
            var tag = t;
            var on = d.HasTag(tag.Id);
            b.OpenElement(5, "button"); b.AddAttribute(6, "type", "button"); b.AddAttribute(7, "class", "ds-chip");
            b.AddAttribute(8, "aria-pressed", on ? "true" : "false"); b.AddAttribute(9, "disabled", !CanWrite);
            // Toggles the tag on the captured draft and goes through Set, so the save error
            // clears.
            b.AddAttribute(10, "onclick", EventCallback.Factory.Create(this, () => Set(() => d.ToggleTag(tag.Id))));
            b.AddContent(11, tag.IsActive ? tag.Name : tag.Name + " (retired)");
            b.CloseElement();
        }
        b.CloseElement();
    };

    RenderFragment YesNo(string id, bool value, Action<bool> set) => b =>
    {
        // Every switch reports its new value through Set, so flipping any switch also clears a
        // stale save error.
        b.OpenComponent<DsSwitch>(0);
        b.AddComponentParameter(1, nameof(DsSwitch.Class), "stg-ctl");
        b.AddComponentParameter(2, nameof(DsSwitch.On), value);
        b.AddComponentParameter(3, nameof(DsSwitch.OnChanged),
            EventCallback.Factory.Create<bool>(this, v => Set(() => set(v))));
        b.AddComponentParameter(4, nameof(DsSwitch.OnLabel), "Yes");
        b.AddComponentParameter(5, nameof(DsSwitch.OffLabel), "No");
        b.AddComponentParameter(6, nameof(DsSwitch.Disabled), !CanWrite);
        b.AddComponentParameter(7, nameof(DsSwitch.LabelledBy), id + "-nm");
        b.AddComponentParameter(8, nameof(DsSwitch.DescribedBy), id + "-cap");
        b.CloseComponent();
    };

    /// <summary>A small list with a choice in it, shown as segments: a few options is not
    /// what a drop-down is for, and the roster's own settings panel set the pattern.</summary>
    /// <param name="wrap"><c>true</c> for a list whose words would not fit on one line where
    /// it sits (<c>DsSegment</c>'s own <c>Wrap</c>).</param>
    RenderFragment Seg<T>(string id, IReadOnlyList<(T Value, string Label)> options, T? value,
        Action<T> set, bool wrap = false) where T : struct => b =>
    {
        // Options and Value are passed as strings from the enum's ToString. A null value leaves no
        // segment chosen, as on a new type with no behaviour yet.
        b.OpenComponent<DsSegment>(0);
        b.AddComponentParameter(1, nameof(DsSegment.Class), "stg-ctl");
        b.AddComponentParameter(2, nameof(DsSegment.Wrap), wrap);
        b.AddComponentParameter(3, nameof(DsSegment.Options),
            options.Select(o => new DsSegment.Option(o.Value.ToString(), o.Label)).ToList());
        b.AddComponentParameter(4, nameof(DsSegment.Value), value?.ToString());
        b.AddComponentParameter(5, nameof(DsSegment.ValueChanged), EventCallback.Factory.Create<string?>(
            this, v => Set(() => set(options.First(o => o.Value.ToString() == v).Value))));
        b.AddComponentParameter(6, nameof(DsSegment.Disabled), !CanWrite);
        b.AddComponentParameter(7, nameof(DsSegment.LabelledBy), id + "-nm");
        b.AddComponentParameter(8, nameof(DsSegment.DescribedBy), id + "-cap");
        b.CloseComponent();
    };

    /// <summary>
    /// Starting a rename on another tag replaces the one in progress, which is dropped without
    /// saving.
    /// </summary>
    void EditTag(ApptTypeTagDto tag)
    {
        // Clears the tag error too, so the rename starts without an earlier tag message.
        _tagEditing = tag.Id;
        _tagText = tag.Name;
        _tagFailure = null;
    }

    /// <summary>
    /// Sends the trimmed name, and clears the input only after the server accepts it, since done
    /// runs only on success.
    /// </summary>
    Task AddTagAsync() => SaveTagAsync(() => Api.AddAppointmentTypeTagAsync(new ApptTypeTagSaveRequest { Name = _newTag.Trim() }),
        () => _newTag = "");

    Task RenameTagAsync()
    {
        // Does nothing when no tag is being renamed, for example after Escape or Cancel has
        // already cleared it.
        if (_tagEditing is not { } id) return Task.CompletedTask;
        return SaveTagAsync(() => Api.UpdateAppointmentTypeTagAsync(id, new ApptTypeTagSaveRequest { Name = _tagText.Trim() }),
            () => _tagEditing = null);
    }

    /// <summary>
    /// Sends only IsActive, so a retire or bring-back leaves the tag's name alone.
    /// </summary>
    Task SetTagActiveAsync(ApptTypeTagDto tag, bool active)
        => SaveTagAsync(() => Api.UpdateAppointmentTypeTagAsync(tag.Id, new ApptTypeTagSaveRequest { IsActive = active }),
            () => { });

    async Task NewTagKeyAsync(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Enter on a blank or space-only new tag does nothing, matching the disabled Add tag
        // button.
        if (e.Key == "Enter" && _newTag.Trim().Length > 0) await AddTagAsync();
    }

    async Task TagKeyAsync(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Escape leaves rename mode without sending anything. Enter with blank text does neither.
        if (e.Key == "Enter" && _tagText.Trim().Length > 0) await RenameTagAsync();
        else if (e.Key == "Escape") _tagEditing = null;
    }

    async Task SaveTagAsync(Func<Task<ApptTypeResultDto>> send, Action done)
    {
        // If another tag request is still running, this one is dropped, not queued.
        if (_tagSaving) return;
        _tagSaving = true;
        _tagFailure = null;
        try
        {
            var r = await send();
            // A refused request keeps its input and stays in rename mode. The return still passes
            // through finally, so _tagSaving is cleared.
            if (r.Problem is { } problem) { _tagFailure = problem; return; }
            // What the server returned, or the list fetched again when it returned none.
            _settings = r.Settings ?? await Api.GetAppointmentTypesAsync();
            // Runs only after the new settings are in place, so the input is cleared or rename
            // mode ends together with the refreshed list.
            done();
        }
        catch (Exception e) { _tagFailure = e.ToUserMessage(); }
        finally { _tagSaving = false; }
    }
}
