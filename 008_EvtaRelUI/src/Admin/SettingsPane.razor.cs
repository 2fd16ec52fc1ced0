/*
 * Builds the organisation-wide settings screen, a rail of sections from leave cover to
 * residential, and keeps every unsaved edit until one Save sends it. Some sections keep the
 * fetched DTO and hold each edit in a nullable override field that stays null while the value
 * equals the saved one. Others wrap the DTO in a draft object that counts its own changes. Unsaved
 * adds up every section's count; it drives the rail badges, the editor tracker that warns on
 * closing, the save line and whether a refresh may run. Loading runs on a Version change or a
 * freshness refresh, and skips any draft holding edits. SaveAsync then posts each changed section
 * in a fixed order and clears that section's overrides once its call succeeds.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core;
using Raldalio.Core.Comms;
using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Mail;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Company-wide rules a manager cannot set: who a manager's To do list lands on while
/// they are away, and how people open parts of a record they cannot normally see.
/// </summary>
public partial class SettingsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Registry told in OnInitialized whether this tab has unsaved work.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// A new value here makes OnParametersSetAsync run a full LoadAsync; it is compared with
    /// _loadedVersion.
    /// </summary>
    [Parameter] public int Version { get; set; }
    /// <summary>
    /// When cascaded, it gets RefreshForPillAsync registered once, so an outside refresh can reload
    /// this pane.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Handle from the freshness registration: created once, told Loaded after leave cover loads,
    /// disposed with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Each fetched section is held alongside a failure string; a null section with a non-null
    /// failure is what the pane shows as that section's error.
    /// </summary>
    private LeaveCoverSettingsDto? _settings;
    private AccessRequestSettingsDto? _requests;
    private string? _requestsFailure;
    private PlanReviewSettingsDto? _review;
    private string? _reviewFailure;
    private PropertySettingsDraft? _property;
    private string? _propertyFailure;
    private ResidentialSettingsDraft? _residential;
    private string? _residentialFailure;
    private StaffReviewSettingsDraft? _staffReviews;
    private PlanAlertSettingsDraft? _alerts;
    private string? _alertsFailure;
    private string? _staffReviewsFailure;
    private OffboardingSettingsDraft? _offboarding;
    private string? _offboardingFailure;
    private PhoneSetupSettingsDraft? _phoneSetup;
    private string? _phoneSetupFailure;
    private MailSettingsDraft? _mail;
    private string? _mailFailure;
    private OutlookCalendarSettingsDraft? _outlook;
    private string? _outlookFailure;
    private NewStaffSettingsDraft? _newStaff;
    private string? _newStaffFailure;
    private SupervisionSettingsDraft? _supervisions;
    private string? _supervisionsFailure;
    private AttendanceSettingsDraft? _attendance;
    private string? _attendanceFailure;
    /// <summary>
    /// Set from the current user's permissions in LoadAsync and treated as off if that call fails;
    /// the attendance loader also turns it off on a NotFound reply, which hides all five roster
    /// sections.
    /// </summary>
    private bool _appointmentsOn;
    private TravelSettingsDraft? _travel;
    private string? _travelFailure;
    private CancellationSettingsDraft? _cancellations;
    private string? _cancellationsFailure;
    private ClaimSettingsDraft? _claims;
    private string? _claimsFailure;
    private LeaveSettingsDraft? _leaveSettings;
    private string? _leaveSettingsFailure;
    private ComingUpSettingsDto? _comingUp;
    private string? _comingUpFailure;
    /// <summary>
    /// Coming-up overrides; each is null while it matches the saved _comingUp value.
    /// </summary>
    private bool? _cuShow;
    private int? _cuAhead;
    private int? _cuChip;
    private List<int>? _cuYears;
    private TenantSettingsDto? _tenant;
    private string? _tenantFailure;
    /// <summary>
    /// Screen-lock and phone-lock minute overrides, and the text-hours key override, all against
    /// the saved _tenant values.
    /// </summary>
    private int? _lockDraft;
    private int? _phoneLockDraft;
    private string? _textHoursDraft;
    private CommsSetupDraft? _comms;
    private string? _commsFailure;
    private InvitationWordingDraft? _wording;
    private string? _wordingFailure;
    private RequiredRecordSettingsDto? _required;
    private string? _requiredFailure;
    /// <summary>
    /// Required-record overrides for the expiry count, the window days and the police-check years.
    /// </summary>
    private bool? _rrCount;
    private int? _rrWindow;
    private int? _rrPolice;
    /// <summary>
    /// Plan-review overrides for mode, chosen role ids, cycle months and checkpoint carry months.
    /// </summary>
    private int? _prMode;
    private HashSet<int>? _prRoles;
    private int? _prCycle;
    private int? _prCarry;
    /// <summary>
    /// Access-request overrides; RequestChanges counts how many of these six are set.
    /// </summary>
    private bool? _rqOutrank;
    private bool? _rqEvery;
    private int? _rqLength;
    private ReasonAccessLength? _rqReason;
    private int? _rqEod;
    private bool? _rqEnforced;
    /// <summary>
    /// _failure belongs to leave cover; _saveFailure holds the last save or validation message, and
    /// every setter clears it once the user edits again.
    /// </summary>
    private string? _failure;
    private string? _saveFailure;
    /// <summary>
    /// Stops a second SaveAsync from starting while one is still awaiting the server.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Handle from Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// Leave-cover overrides by kind key: true sends the item to the person covering. It holds only
    /// kinds that differ from the saved answer, so its Count is the cover section's change count.
    /// </summary>
    private readonly Dictionary<string, bool> _draft = new();
    /// <summary>
    /// Key of the section on show; the loaders and OnParametersSetAsync put it back to "cover" when
    /// its section leaves the rail.
    /// </summary>
    private string _section = "cover";
    /// <summary>
    /// Required-flag overrides by requirement key, holding only answers that differ from the saved
    /// IsRequired.
    /// </summary>
    private readonly Dictionary<string, bool> _rrDraft = new();
    /// <summary>
    /// Which kind of requirement the list shows; RequiredLine and RequirementGroups both filter by
    /// it.
    /// </summary>
    private RequirementAppliesTo _rrWho = RequirementAppliesTo.Staff;
    /// <summary>
    /// Search text for the requirement list; it is trimmed before matching.
    /// </summary>
    private string _rrQuery = string.Empty;
    /// <summary>
    /// Full replacement position sets by requirement key, kept only while they differ from the
    /// saved PositionIds.
    /// </summary>
    private readonly Dictionary<string, HashSet<int>> _rrPositions = new();
    /// <summary>
    /// Starts at -1 so the first parameter set, with the default Version of 0, runs a full load.
    /// </summary>
    private int _loadedVersion = -1;

    /// <summary>
    /// The section rail's sections, in reading order, each with the Settings tab key
    /// <c>Raldalio.Client.Modules.ModuleSurfaces</c> looks up with. A module turned off
    /// for the organisation drops its section from the rail — <c>SectionsFor</c> is the
    /// one place that list is decided.
    /// </summary>
    private static readonly (string Key, string Label)[] AllSections = {
        ("cover", "Leave cover"), ("access", "Record access"), ("lock", "Screen lock"),
        ("phones", "Phones"), ("newstaff", "New staff"),
        ("texts", "Email and texts"), ("bank", "Bank"), ("buzz", "Skywire"),
        ("outlook", "Outlook calendars"),
        ("required", "Required records"), ("review", "MyPlan review"), ("staffreviews", "Staff reviews"),
        ("offboarding", "Offboarding"),
        ("supervisions", "Supervisions"),
        ("attendance", "Check-in and check-out"), ("travel", "Travel time"), ("cancellations", "Cancellations"), ("annualleave", "Annual leave"), ("claims", "Claims"),
        ("birthdays", "Birthdays and anniversaries"),
        ("property", "Property"), ("residential", "Residential")
    };

    /// <summary>The rail's groups, in the order their sections appear.</summary>
    private static readonly string[] GroupOrder = ["People", "Security", "Sending", "Roster", "Sites"];

    /// <summary>A row's name with its chips, and the caption under it when there is one.</summary>
    private static RenderFragment RowName(string key, string name, string? caption, string? change, string? tag = null) => builder =>
    {
        // The sequence numbers are fixed constants, and each chip keeps its own numbers whether or
        // not it renders, so the renderer can match elements across renders.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "stg-nmw");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "stg-name");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "stg-nm");
        builder.AddContent(6, name);
        builder.CloseElement();
        // Order is tag chip in the muted tone, then the change chip in the info tone, both inside
        // the name span.
        if (!string.IsNullOrEmpty(tag))
        {
            builder.OpenComponent<DsChip>(7);
            builder.AddComponentParameter(8, "Label", tag);
            builder.AddComponentParameter(9, "Tone", "muted");
            builder.CloseComponent();
        }
        if (!string.IsNullOrEmpty(change))
        {
            builder.OpenComponent<DsChip>(10);
            builder.AddComponentParameter(11, "Label", change);
            builder.AddComponentParameter(12, "Tone", "info");
            builder.CloseComponent();
        }
        builder.CloseElement();
        // Same empty test as CaptionId, so an id is handed out only when this caption span exists
        // to carry it.
        if (!string.IsNullOrEmpty(caption))
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "stg-cap");
            // The "stg-cap-" prefix plus key must stay in step with CaptionId.
            builder.AddAttribute(15, "id", "stg-cap-" + key);
            builder.AddContent(16, caption);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>The id of a row's caption, for the control it describes; none without a caption.</summary>
    private static string? CaptionId(string key, string? caption) => string.IsNullOrEmpty(caption) ? null : "stg-cap-" + key;

    /// <summary>Ids as the keys a multi-pick speaks.</summary>
    private static IReadOnlySet<string> Keys(IEnumerable<int> ids) => ids.Select(i => i.ToString()).ToHashSet(StringComparer.Ordinal);

    /// <summary>The one id a multi-pick turned on or off, if any.</summary>
    private static int? Turned(IEnumerable<int> was, IReadOnlySet<string> now)
    {
        // Compares ids as ordinal strings. Example: was {2, 5} and now {"2", "5", "7"}: nothing
        // was removed, "7" was added, so 7 comes back. No difference gives null; with several,
        // removed ids come first.
        var before = Keys(was);
        var turned = before.Except(now).Concat(now.Except(before)).FirstOrDefault();
        return turned is null ? null : int.Parse(turned);
    }

    /// <summary>The line under a To do list item, saying what it holds.</summary>
    private static string? KindCaption(string key) => key switch
    {
        "staffReviews" => "Reviews of staff in the manager's teams that the manager carries out.",
        "variance" => "Hours worked that differ from the roster, waiting for the manager to check.",
        "leave" => "Leave that staff have requested, waiting for the manager's approval.",
        "forms" => "Other forms staff send to the manager for approval.",
        "journals" => "Support journals waiting for the manager to review.",
        "authorisations" => "Clients' service authorisations that are about to run out.",
        "myplan" => "MyPlan assessments waiting for the manager to review. The person covering reviews only the authors they are more senior than.",
        "membership" => "Requests to add people to the manager's teams, or take them off.",
        "noteAccess" => "Requests to read the notes on a staff member's record.",
        "shiftCover" => "Choosing who works a shift that has lost its staff member.",
        _ => null
    };

    /// <summary>
    /// Rewords two known tag strings for readers; any other tag passes through unchanged, null
    /// included.
    /// </summary>
    private static string? TagWord(string? tag) => tag switch
    {
        "Not built yet" => "Not available yet",
        "Not a To do list item yet" => "Not in the To do list yet",
        _ => tag
    };

    /// <summary>
    /// Same rewording for the lines that always stay with the manager; unknown text passes through.
    /// </summary>
    private static string StaysWord(string stays) => stays switch
    {
        "Their own credentials and documents expiring" => "The manager's own expiring credentials and documents",
        "Requests they sent themselves" => "Requests the manager sent",
        _ => stays
    };

    /// <summary>
    /// With no Holds given, every permission counts as missing, so all gated sections drop; modules
    /// are left out, so every module counts as on.
    /// </summary>
    private IEnumerable<(string Key, string Label)> Sections => SectionsFor(Holds ?? (_ => false), AttendanceShown);

    /// <summary>
    /// Given the holds, whether appointments are on and the modules, returns the sections the
    /// rail shows, in order — this is the single place that decides.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> SectionsFor(Func<string, bool> holds,
        bool appointmentsOn = false, ModuleSet? modules = null) =>
        AllSections.Where(s =>
        (s.Key is not "property" || holds("PROPERTY_CHANGE")) &&
        (s.Key is not "residential" || holds("RESIDENTIAL_SETTINGS_CHANGE")) &&
        (s.Key is not ("bank" or "buzz" or "outlook") || holds("TENANT_ADMIN_MANAGE_SETTINGS")) &&
        (s.Key is not ("attendance" or "travel" or "cancellations" or "annualleave" or "claims") || (appointmentsOn && holds("TENANT_ADMIN_MANAGE_SETTINGS"))) &&
        ModuleSurfaces.TabOn("settings", s.Key, modules ?? ModuleSet.Everything)).ToList();

    /// <summary>
    /// Only moves the view; no draft is touched.
    /// </summary>
    private void SelectSection(string key) => _section = key;

    /// <summary>
    /// OrderBy is stable, so sections keep their AllSections order within a group. Example: "lock"
    /// falls in Security at index 1 and lands after every People section at index 0. A section with
    /// changes gets a badge such as "2 unsaved".
    /// </summary>
    private IReadOnlyList<DsSectionRail.Section> RailSections => Sections
        .OrderBy(t => Array.IndexOf(GroupOrder, GroupOf(t.Key)))
        .Select(t => new DsSectionRail.Section(t.Key, t.Label, null, SectionChanges(t.Key) is var n && n > 0 ? $"{n} unsaved" : null, GroupOf(t.Key)))
        .ToList();

    /// <summary>The rail group a section sits in.</summary>
    internal static string GroupOf(string key) => key switch
    {
        "lock" or "phones" or "newstaff" => "Security",
        "bank" or "buzz" or "texts" or "outlook" => "Sending",
        "travel" or "claims" or "attendance" or "cancellations" or "annualleave" => "Roster",
        "property" or "residential" => "Sites",
        _ => "People"
    };

    /// <summary>The permissions the signed-in wearing holds, by key.</summary>
    [Parameter] public Func<string, bool>? Holds { get; set; }

    /// <summary>
    /// Property settings are fetched and offered only to a holder of this key.
    /// </summary>
    private bool HoldsProperty => Holds?.Invoke("PROPERTY_CHANGE") ?? false;
    private int PropertyChanges => _property?.Changes ?? 0;
    /// <summary>
    /// Residential is gated the same way by its own key.
    /// </summary>
    private bool HoldsResidential => Holds?.Invoke("RESIDENTIAL_SETTINGS_CHANGE") ?? false;
    private int ResidentialChanges => _residential?.Changes ?? 0;

    /// <summary>
    /// Change count for one rail section. "texts" adds text hours to the two comms drafts, and
    /// "review" adds the alert draft to the review overrides. "bank" and any unknown key count 0.
    /// </summary>
    private int SectionChanges(string section) => section switch
    {
        "property" => PropertyChanges,
        "residential" => ResidentialChanges,
        "cover" => _draft.Count,
        "access" => RequestChanges,
        "lock" => LockChanges,
        "phones" => PhoneSetupChanges,
        "newstaff" => NewStaffChanges,
        "buzz" => MailChanges,
        "outlook" => OutlookChanges,
        "texts" => TextHoursChanges + CommsChanges,
        "required" => RequiredChanges,
        "review" => ReviewChanges + AlertChanges,
        "staffreviews" => StaffReviewChanges,
        "offboarding" => OffboardingChanges,
        "supervisions" => SupervisionChanges,
        "attendance" => AttendanceChanges,
        "travel" => TravelChanges,
        "cancellations" => CancellationChanges,
        "claims" => ClaimChanges,
        "annualleave" => LeaveSettingsChanges,
        "birthdays" => ComingUpChanges,
        _ => 0
    };

    /// <summary>
    /// The alert draft's changes count under the review section and in Unsaved.
    /// </summary>
    private int AlertChanges => _alerts?.Changes ?? 0;
    /// <summary>
    /// Counts the overrides that are set. Every setter stores null for a value equal to the saved
    /// one, so this is the number of settings that really moved. Example: _rqOutrank true and
    /// _rqLength 30, the rest null, gives 2.
    /// </summary>
    private static int Moved(params object?[] drafts) => drafts.Count(d => d is not null);
    private int RequestChanges => Moved(_rqOutrank, _rqEvery, _rqLength, _rqReason, _rqEod, _rqEnforced);
    private int LockChanges => Moved(_lockDraft, _phoneLockDraft);
    /// <summary>
    /// A key already in _rrDraft is not counted again for its positions, so one requirement with
    /// both changed counts once. Example: draft {A}, positions {A, B} and a window change give 1 +
    /// 1 + 1 = 3.
    /// </summary>
    private int RequiredChanges => _rrDraft.Count + _rrPositions.Keys.Count(k => !_rrDraft.ContainsKey(k)) + Moved(_rrCount, _rrWindow, _rrPolice);
    private int ReviewChanges => Moved(_prMode, _prRoles, _prCycle, _prCarry);
    private int ComingUpChanges => Moved(_cuShow, _cuAhead, _cuChip, _cuYears);
    private int StaffReviewChanges => _staffReviews?.Changes ?? 0;
    private int OffboardingChanges => _offboarding?.Changes ?? 0;
    private int PhoneSetupChanges => _phoneSetup?.Changes ?? 0;

    /// <summary>Loads the phone-setting draft unless there are edits in hand.</summary>
    private async Task LoadPhoneSetupAsync()
    {
        // Edits in hand win over fresh data. On failure the draft is dropped and a refusal shows
        // its own message, other errors a user message.
        if (_phoneSetup is { Changes: > 0 }) return;
        _phoneSetupFailure = null;
        try { _phoneSetup = new PhoneSetupSettingsDraft(await Api.GetPhoneSetupSettingsAsync()); }
        catch (Exception e) { _phoneSetup = null; _phoneSetupFailure = e.IsRefusal() ? e.Message : e.ToUserMessage(); }
    }

    private int MailChanges => _mail?.Changes ?? 0;
    private bool HoldsMailSettings => Holds?.Invoke("TENANT_ADMIN_MANAGE_SETTINGS") ?? false;

    /// <summary>Loads the mail settings draft unless there are edits in hand.</summary>
    private async Task LoadMailAsync()
    {
        // Without the settings permission nothing is fetched and the previous state stays as it
        // is.
        if (!HoldsMailSettings || _mail is { Changes: > 0 }) return;
        _mailFailure = null;
        try { _mail = new MailSettingsDraft(await Api.GetMailSettingsAsync()); }
        catch (Exception e) { _mail = null; _mailFailure = e.IsRefusal() ? e.Message : e.ToUserMessage(); }
    }

    private int OutlookChanges => _outlook?.Changes ?? 0;

    /// <summary>Loads the Outlook calendar draft unless there are edits in hand.</summary>
    private async Task LoadOutlookAsync()
    {
        // Gated by the same permission as mail, and likewise kept while it holds edits.
        if (!HoldsMailSettings || _outlook is { Changes: > 0 }) return;
        _outlookFailure = null;
        try { _outlook = new OutlookCalendarSettingsDraft(await Api.GetOutlookCalendarSettingsAsync()); }
        catch (Exception e) { _outlook = null; _outlookFailure = e.IsRefusal() ? e.Message : e.ToUserMessage(); }
    }

    private int NewStaffChanges => _newStaff?.Changes ?? 0;

    /// <summary>Loads the invitation-wording draft unless there are edits in hand.</summary>
    private async Task LoadNewStaffAsync()
    {
        // Same keep-edits rule as the other draft loaders.
        if (_newStaff is { Changes: > 0 }) return;
        _newStaffFailure = null;
        try { _newStaff = new NewStaffSettingsDraft(await Api.GetNewStaffSettingsAsync()); }
        catch (Exception e) { _newStaff = null; _newStaffFailure = e.IsRefusal() ? e.Message : e.ToUserMessage(); }
    }

    private int SupervisionChanges => _supervisions?.Changes ?? 0;
    private int AttendanceChanges => _attendance?.Changes ?? 0;

    /// <summary>Whether the check-in section is offered: the 'Appointment Centre' bundle, then TENANT_ADMIN_MANAGE_SETTINGS.</summary>
    private bool AttendanceShown => _appointmentsOn && (Holds?.Invoke("TENANT_ADMIN_MANAGE_SETTINGS") ?? false);

    /// <summary>Loads the check-in and check-out settings unless there are edits in hand.</summary>
    private async Task LoadAttendanceAsync()
    {
        // When the section is not offered, both the draft and its failure are cleared, so nothing
        // stale stays behind. The NotFound branch below also leaves the failure null; since
        // AttendanceShown is then false, OnParametersSetAsync does not try this load again.
        if (!AttendanceShown) { _attendance = null; _attendanceFailure = null; return; }
        if (_attendance is { Changes: > 0 }) return;
        _attendanceFailure = null;
        try { _attendance = new AttendanceSettingsDraft(await Api.GetAttendanceSettingsAsync()); }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // The bundle lifted under us: drop the offer back and the section rail with it.
            _attendance = null; _appointmentsOn = false;
            // Without this the rail would point at a section it no longer lists.
            if (_section == "attendance") _section = "cover";
        }
        catch (Exception e) { _attendance = null; _attendanceFailure = e.ToUserMessage(); }
    }

    private int TravelChanges => _travel?.Changes ?? 0;

    /// <summary>Loads the travel-time settings unless there are edits in hand.</summary>
    private async Task LoadTravelAsync()
    {
        // A NotFound here drops only the travel draft and its section; _appointmentsOn is left as
        // it is.
        if (!AttendanceShown) { _travel = null; _travelFailure = null; return; }
        if (_travel is { Changes: > 0 }) return;
        _travelFailure = null;
        try { _travel = new TravelSettingsDraft(await Api.GetTravelSettingsAsync()); }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        { _travel = null; if (_section == "travel") _section = "cover"; }
        catch (Exception e) { _travel = null; _travelFailure = e.ToUserMessage(); }
    }

    private int CancellationChanges => _cancellations?.Changes ?? 0;

    /// <summary>Loads the cancellation settings unless there are edits in hand.</summary>
    private async Task LoadCancellationsAsync()
    {
        // Same pattern as travel: hidden clears, edits are kept, NotFound drops the section.
        if (!AttendanceShown) { _cancellations = null; _cancellationsFailure = null; return; }
        if (_cancellations is { Changes: > 0 }) return;
        _cancellationsFailure = null;
        try { _cancellations = new CancellationSettingsDraft(await Api.GetCancellationSettingsAsync()); }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        { _cancellations = null; if (_section == "cancellations") _section = "cover"; }
        catch (Exception e) { _cancellations = null; _cancellationsFailure = e.ToUserMessage(); }
    }

    private int ClaimChanges => _claims?.Changes ?? 0;

    /// <summary>Loads the claim settings unless there are edits in hand.</summary>
    private async Task LoadClaimsAsync()
    {
        // Same pattern for claims.
        if (!AttendanceShown) { _claims = null; _claimsFailure = null; return; }
        if (_claims is { Changes: > 0 }) return;
        _claimsFailure = null;
        try { _claims = new ClaimSettingsDraft(await Api.GetClaimSettingsAsync()); }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        { _claims = null; if (_section == "claims") _section = "cover"; }
        catch (Exception e) { _claims = null; _claimsFailure = e.ToUserMessage(); }
    }

    private int LeaveSettingsChanges => _leaveSettings?.Changes ?? 0;

    /// <summary>Loads the annual-leave settings unless there are edits in hand.</summary>
    private async Task LoadLeaveSettingsAsync()
    {
        // Same pattern for annual leave, whose rail key is "annualleave".
        if (!AttendanceShown) { _leaveSettings = null; _leaveSettingsFailure = null; return; }
        if (_leaveSettings is { Changes: > 0 }) return;
        _leaveSettingsFailure = null;
        try { _leaveSettings = new LeaveSettingsDraft(await Api.GetLeaveSettingsAsync()); }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        { _leaveSettings = null; if (_section == "annualleave") _section = "cover"; }
        catch (Exception e) { _leaveSettings = null; _leaveSettingsFailure = e.ToUserMessage(); }
    }

    /// <summary>
    /// Each reads the override when set, otherwise the saved coming-up value.
    /// </summary>
    private bool CuShow => _cuShow ?? _comingUp.Show;
    private int CuAhead => _cuAhead ?? _comingUp.LookAheadDays;
    private int CuChip => _cuChip ?? _comingUp.ChipLeadDays;
    private IReadOnlyList<int> CuYears => _cuYears ?? _comingUp.Years;

    /// <summary>
    /// Toggling back to the saved value stores null, which takes the change off the count.
    /// </summary>
    private void SetCuShow(bool v) { _saveFailure = null; _cuShow = v == _comingUp.Show ? null : v; }

    private void PickCuAhead(ChangeEventArgs e)
    {
        // Input that is not a number is ignored and leaves the draft as it was.
        if (!int.TryParse(e.Value?.ToString(), out var days)) return;
        _saveFailure = null;
        // Then, if the chip lead is now past the window, it is pulled in to the largest offered
        // lead that fits. Example: with offered leads 3, 7 and 14, a chip of 14 and a new window
        // of 7, the chip becomes 7. If no lead fits, it becomes 0.
        _cuAhead = days == _comingUp.LookAheadDays ? null : days;
        // A chip lead this far out has gone by the time the window reaches that person.
        if (CuChip > days)
            SetCuChip(_comingUp.AllChipLeadDays.Where(d => d <= days).DefaultIfEmpty(0).Max());
    }

    private void PickCuChip(ChangeEventArgs e) { if (int.TryParse(e.Value?.ToString(), out var days)) SetCuChip(days); }

    /// <summary>
    /// Shared by the picker and the clamp in PickCuAhead; equal to saved clears the override.
    /// </summary>
    private void SetCuChip(int days) { _saveFailure = null; _cuChip = days == _comingUp.ChipLeadDays ? null : days; }

    /// <summary>Adds or removes one age, always keeping at least one — a birthday nowhere to be seen is not a setting.</summary>
    private void ToggleCuYear(int year)
    {
        // Rebuilding from AllYears keeps the list in that order. It is then compared with the
        // saved Years item by item, and an equal list clears the override. Example: AllYears [1,
        // 5, 10] with [1, 5] on, toggling 10 gives [1, 5, 10].
        _saveFailure = null;
        var on = CuYears.Contains(year);
        // Removing the only age left is refused, and nothing changes.
        if (on && CuYears.Count == 1) return;
        var years = _comingUp.AllYears.Where(y => y == year ? !on : CuYears.Contains(y)).ToList();
        _cuYears = years.SequenceEqual(_comingUp.Years) ? null : years;
    }

    private void ClearComingUpDraft()
    {
        // Clears the four coming-up overrides together; used by Discard and after a successful
        // save.
        _cuShow = null; _cuAhead = null; _cuChip = null; _cuYears = null;
    }

    /// <summary>
    /// Override minutes when set, otherwise the tenant's saved value.
    /// </summary>
    private int LockMinutes => _lockDraft ?? _tenant.ScreenLockMinutes;
    private int PhoneLockMinutes => _phoneLockDraft ?? _tenant.PhoneLockMinutes;
    /// <summary>
    /// The sending setup and the invitation wording both count under the "texts" section.
    /// </summary>
    private int CommsChanges => (_comms?.Changes ?? 0) + (_wording?.Changes ?? 0);

    /// <summary>The times texts leave, as the key the picker and the save both speak.</summary>
    private string TextHoursKey => _textHoursDraft ?? TextHoursRules.Key(_tenant.TextHoursFrom, _tenant.TextHoursUntil);

    /// <summary>
    /// A text-hours change counts as one, whatever the two times are.
    /// </summary>
    private int TextHoursChanges => _textHoursDraft is null ? 0 : 1;

    /// <summary>
    /// TextHoursRules.Key(null, null) is the key for having no sending window, which gets the
    /// send-at-once caption.
    /// </summary>
    private string TextHoursCaption =>
        TextHoursKey == TextHoursRules.Key(null, null)
            ? "A text goes the moment it is sent, whatever the hour."
            : "New Zealand time, every day of the week. A text due before the start goes at the start; one due after the end goes at the next day's start.";

    private void PickTextHours(ChangeEventArgs e)
    {
        // A null value is ignored. Picking the key of the saved times clears the override.
        if (e.Value?.ToString() is not { } key) return;
        _saveFailure = null;
        _textHoursDraft = key == TextHoursRules.Key(_tenant.TextHoursFrom, _tenant.TextHoursUntil) ? null : key;
    }

    private void PickLock(ChangeEventArgs e)
    {
        // Non-numeric input is ignored; the saved minutes clear the override.
        if (!int.TryParse(e.Value?.ToString(), out var mins)) return;
        _saveFailure = null;
        _lockDraft = mins == _tenant.ScreenLockMinutes ? null : mins;
    }

    private void PickPhoneLock(ChangeEventArgs e)
    {
        // Same rule for the phone lock, against the saved phone minutes.
        if (!int.TryParse(e.Value?.ToString(), out var mins)) return;
        _saveFailure = null;
        _phoneLockDraft = mins == _tenant.PhoneLockMinutes ? null : mins;
    }

    /// <summary>
    /// Effective required-record settings: the override when set, otherwise the saved value.
    /// </summary>
    private bool CountExpiry => _rrCount ?? _required.CountExpiry;
    private int WindowDays => _rrWindow ?? _required.WindowDays;
    private int PoliceYears => _rrPolice ?? _required.PoliceCheckYears;

    /// <summary>
    /// The draft answer when there is one, otherwise the saved IsRequired.
    /// </summary>
    private bool IsRequired(RequiredRecordDto r) => _rrDraft.GetValueOrDefault(r.Key, r.IsRequired);
    /// <summary>
    /// Hands back the draft set itself when there is one, so TogglePosition copies it before
    /// changing it.
    /// </summary>
    private IReadOnlySet<int> PositionsOf(RequiredRecordDto r) => _rrPositions.TryGetValue(r.Key, out var ids) ? ids : r.PositionIds.ToHashSet();

    private void TogglePosition(RequiredRecordDto r, int roleId)
    {
        _saveFailure = null;
        // Remove fails when the id is absent, and the id is then added, so one call flips that
        // position.
        var ids = PositionsOf(r).ToHashSet();
        if (!ids.Remove(roleId)) ids.Add(roleId);
        // Equal to what is saved is no change: drop it rather than send it again.
        if (ids.SetEquals(r.PositionIds)) _rrPositions.Remove(r.Key);
        else _rrPositions[r.Key] = ids;
    }

    /// <summary>Every requirement whose answer moved, as a sparse set change.</summary>
    private List<RequiredRecordChange> RequiredRecordChanges() =>
        _rrDraft.Keys.Union(_rrPositions.Keys)
            .Select(key => _required.Requirements.First(r => r.Key == key))
            .Select(r => new RequiredRecordChange
            {
                Key = r.Key,
                IsRequired = IsRequired(r),
                // Only a new set is sent — null asks the server to keep the positions already chosen.
                PositionIds = _rrPositions.TryGetValue(r.Key, out var ids) ? ids.Order().ToList() : null
            })
            .ToList();

    /// <summary>How many are required for <paramref name="kind"/>, counting unsaved answers.</summary>
    private int RequiredCount(RequirementAppliesTo kind) => _required?.Requirements.Count(r => r.AppliesTo == kind && IsRequired(r)) ?? 0;

    /// <summary>
    /// The two kinds the requirement list switches between, with their labels.
    /// </summary>
    private static readonly (RequirementAppliesTo Kind, string Label)[] RequirementKinds =
    [
        (RequirementAppliesTo.Staff, "Staff"),
        (RequirementAppliesTo.Client, "Clients")
    ];

    /// <summary>
    /// Counts include unsaved answers. Example: 8 staff requirements, 3 of them on, gives "3 of 8
    /// required".
    /// </summary>
    private string RequiredLine
    {
        get
        {
            var total = _required.Requirements.Count(r => r.AppliesTo == _rrWho);
            return $"{RequiredCount(_rrWho)} of {total} required";
        }
    }

    private IEnumerable<IGrouping<string, RequiredRecordDto>> RequirementGroups(RequiredRecordSettingsDto rr)
    {
        // An empty trimmed query keeps every requirement of the chosen kind; otherwise names are
        // matched case-insensitively. Groups follow the order in which each Section first appears.
        var q = _rrQuery.Trim();
        return rr.Requirements.Where(r => r.AppliesTo == _rrWho)
            .Where(r => q.Length == 0 || r.Name.Contains(q, StringComparison.OrdinalIgnoreCase))
            .GroupBy(r => r.Section);
    }

    /// <summary>
    /// Setters for the three required-record settings; each stores null when the value equals the
    /// saved one, and the two pickers ignore non-numeric input.
    /// </summary>
    private void SetCountExpiry(bool v) { _saveFailure = null; _rrCount = v == _required.CountExpiry ? null : v; }
    private void PickWindow(ChangeEventArgs e) { if (!int.TryParse(e.Value?.ToString(), out var d)) return; _saveFailure = null; _rrWindow = d == _required.WindowDays ? null : d; }
    private void PickPoliceYears(ChangeEventArgs e) { if (!int.TryParse(e.Value?.ToString(), out var y)) return; _saveFailure = null; _rrPolice = y == _required.PoliceCheckYears ? null : y; }
    /// <summary>
    /// Answering the saved value removes the key from _rrDraft instead of storing it.
    /// </summary>
    private void SetRequired(RequiredRecordDto r, bool v) { _saveFailure = null; if (v == r.IsRequired) _rrDraft.Remove(r.Key); else _rrDraft[r.Key] = v; }
    /// <summary>
    /// Clears every required-record override; used after save and by Discard.
    /// </summary>
    private void ClearRequiredDraft() { _rrCount = null; _rrWindow = null; _rrPolice = null; _rrDraft.Clear(); _rrPositions.Clear(); }

    /// <summary>
    /// Effective plan-review settings: the override when set, otherwise the saved value.
    /// </summary>
    private int ReviewMode => _prMode ?? _review.Mode;
    /// <summary>
    /// The cast gives both sides of ?? the same type, so a set role override wins over the saved
    /// ids.
    /// </summary>
    private IReadOnlySet<int> ReviewRoles => (IReadOnlySet<int>?)_prRoles ?? _review.RoleIds.ToHashSet();
    private int PlanCycle => _prCycle ?? _review.CycleMonths;
    private int PlanCarry => _prCarry ?? _review.CheckpointCarryMonths;
    /// <summary>
    /// Non-numeric input is ignored; the saved number clears the override.
    /// </summary>
    private void PickPlanCycle(ChangeEventArgs e) { if (!int.TryParse(e.Value?.ToString(), out var n)) return; _saveFailure = null; _prCycle = n == _review.CycleMonths ? null : n; }
    private void PickPlanCarry(ChangeEventArgs e) { if (!int.TryParse(e.Value?.ToString(), out var n)) return; _saveFailure = null; _prCarry = n == _review.CheckpointCarryMonths ? null : n; }

    /// <summary>The choice's note, worded for reading rather than for the database.</summary>
    private string ReviewModeCaption => ReviewMode switch
    {
        0 => "Nobody's assessments are checked. Every author makes their own plans live.",
        1 => "Every author sends their assessment to a reviewer, who approves it before the plan goes live.",
        _ => "Only authors in the positions you pick send their assessments for review."
    };

    /// <summary>
    /// Mode numbers with their labels. ReviewModeCaption gives its third caption to any mode other
    /// than 0 or 1.
    /// </summary>
    private static readonly (int Mode, string Label)[] ReviewModes =
    [
        (0, "Nobody is reviewed"),
        (1, "Every author is reviewed"),
        (2, "Only chosen positions are reviewed")
    ];

    /// <summary>
    /// Built on the first read and then shared by every instance.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option>? _reviewModeOptions = null;
    private static IReadOnlyList<DsSegment.Option> ReviewModeOptions =>
        _reviewModeOptions ??= ReviewModes.Select(m => new DsSegment.Option(m.Mode.ToString(), m.Label)).ToList();

    /// <summary>
    /// Choosing the saved mode clears the override.
    /// </summary>
    private void SetReviewMode(int mode) { _saveFailure = null; _prMode = mode == _review.Mode ? null : mode; }

    /// <summary>
    /// Works on a copy of the effective roles, flips one id, and keeps the result only while it
    /// differs from the saved RoleIds.
    /// </summary>
    private void ToggleReviewRole(int roleId)
    {
        _saveFailure = null;
        var ids = ReviewRoles.ToHashSet();
        if (!ids.Remove(roleId)) ids.Add(roleId);
        _prRoles = ids.SetEquals(_review.RoleIds) ? null : ids;
    }

    /// <summary>The positions in the list that nobody could approve a plan at — the highest rank, with no one else there.</summary>
    private IEnumerable<string> NoReviewer(PlanReviewSettingsDto pr) =>
        from p in pr.Positions
        where ReviewMode == 1 || ReviewRoles.Contains(p.RoleId)
        where !PlanReviewRules.HasReviewer(p.Rank, pr.TopReviewerRank, pr.TopRankReviewers - 1)
        select p.Name;

    /// <summary>Names the positions that approve plans, from what the table fetched with the page — no extra load.</summary>
    private static string ReviewersLine(PlanReviewSettingsDto pr) =>
        pr.ReviewerPositions.Count == 0
            ? "Reviewed by administrators only, for authors they are more senior than: no other position holds the MyPlan Review bundle. Give it to a position on Positions to add reviewers. A plan written at the highest rank goes to another person at that rank."
            : "Reviewed by " + string.Join(", ", pr.ReviewerPositions) + " and administrators, for authors they are more senior than. Reviewers are the positions holding the MyPlan Review bundle, set on Positions. A plan written at the highest rank goes to another person at that rank.";

    /// <summary>
    /// Releases the freshness registration and the editor tracking; either may be null.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>Closes when this settings tab is closed.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The callback reports "Organisation settings" while Unsaved is above zero and null otherwise.
    /// Tracking ends with the tab's Closed token, or the default token when no lifetime is
    /// cascaded.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(() => Unsaved > 0 ? "Organisation settings" : null, Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// Reads _settings with the null-forgiving operator, so it assumes leave cover has loaded;
    /// BuildExport checks for null before it gets here.
    /// </summary>
    private string MovesLine => $"{_settings!.Kinds.Count(Moves)} of {_settings.Kinds.Count} go to the person covering";

    /// <summary>
    /// Every section's count must be in this sum. One left out would not block refresh, would not
    /// warn on closing and would not enable Save.
    /// </summary>
    private int Unsaved =>
        _draft.Count + RequestChanges + LockChanges + TextHoursChanges + CommsChanges + ReviewChanges +
        RequiredChanges + ComingUpChanges + PropertyChanges + ResidentialChanges + StaffReviewChanges +
        OffboardingChanges + SupervisionChanges + AlertChanges + AttendanceChanges + TravelChanges +
        CancellationChanges + ClaimChanges + LeaveSettingsChanges + PhoneSetupChanges + NewStaffChanges + MailChanges + OutlookChanges;

    /// <summary>
    /// Picks singular or plural wording; with nothing unsaved it points to History instead.
    /// </summary>
    private string DraftLine
    {
        get
        {
            var n = Unsaved;
            return n switch
            {
                0 => "Saved changes are recorded in History",
                1 => "1 change not saved · saving also applies to covers, requests and assessments already in progress",
                _ => $"{n} changes not saved · saving also applies to covers, requests and assessments already in progress"
            };
        }
    }

    /// <summary>
    /// Effective access-request values; SaveAsync sends all six of them.
    /// </summary>
    private bool Outrank => _rqOutrank ?? _requests.DeciderMustOutrank;
    private bool Every => _rqEvery ?? _requests.EveryDecider;
    private int Length => _rqLength ?? _requests.Length;
    private ReasonAccessLength Reason => _rqReason ?? _requests.ReasonLength;
    private int EndOfDay => _rqEod ?? _requests.EndOfDayHour;
    private bool Enforced => _rqEnforced ?? _requests.ReasonsEnforced;

    /// <summary>"Unsaved" beats "Changed from default": it also tells the reader the button is live.</summary>
    private static string? ChangeWord(bool unsaved, bool offSeed) => unsaved ? "Unsaved" : offSeed ? "Changed from default" : null;

    /// <summary>
    /// Each setter clears the save message and stores null when the value equals the saved one.
    /// </summary>
    private void SetOutrank(bool v) { _saveFailure = null; _rqOutrank = v == _requests.DeciderMustOutrank ? null : v; }
    private void SetEvery(bool v) { _saveFailure = null; _rqEvery = v == _requests.EveryDecider ? null : v; }
    private void SetEnforced(bool v) { _saveFailure = null; _rqEnforced = v == _requests.ReasonsEnforced ? null : v; }
    private void SetReason(ReasonAccessLength v) { _saveFailure = null; _rqReason = v == _requests.ReasonLength ? null : v; }

    /// <summary>
    /// Non-numeric input is ignored; the saved hour clears the override.
    /// </summary>
    private void PickEndOfDay(ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), out var h)) return;
        _saveFailure = null;
        _rqEod = h == _requests.EndOfDayHour ? null : h;
    }

    /// <summary>
    /// Picking the saved length clears the override.
    /// </summary>
    private void SetLength(int days)
    {
        _saveFailure = null;
        _rqLength = days == _requests.Length ? null : days;
    }

    /// <summary>
    /// Clears all six access-request overrides at once.
    /// </summary>
    private void ClearRequestDraft()
    {
        _rqOutrank = _rqEvery = null; _rqLength = null; _rqReason = null; _rqEod = null; _rqEnforced = null;
    }

    /// <summary>
    /// Segment keys for the two places a To do list item can land.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> CoverOptions = [
        new("cover", "Person covering"),
        new("manager", "Manager")];

    /// <summary>
    /// Segment keys for the two approval routes.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> RouteOptions = [
        new("one", "One approver, chosen by the person asking"),
        new("any", "Any approver — first answer counts")];

    // ---- Small helpers for segmented controls ----------------------------

    private static IReadOnlyList<DsSegment.Option> Opts<T>(IEnumerable<T> values, Func<T, string> label) =>
        values.Select(v => new DsSegment.Option(v!.ToString()!, label(v))).ToList();

    /// <summary>
    /// One option per reason length, keyed by the value's ToString and labelled by the rules'
    /// Label.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> ReasonOptions = Opts(Raldalio.Core.AccessRequestRules.AllReasonLengths, l => Raldalio.Core.AccessRequestRules.Label(l));

    /// <summary>
    /// The draft answer when the kind has one, otherwise the saved Moves.
    /// </summary>
    private bool Moves(LeaveCoverKindDto k) => _draft.GetValueOrDefault(k.Key, k.Moves);

    /// <summary>
    /// Setting the saved answer removes the key, so _draft.Count stays the number of real changes.
    /// </summary>
    private void Set(LeaveCoverKindDto k, bool moves)
    {
        _saveFailure = null;
        if (moves == k.Moves) _draft.Remove(k.Key);
        else _draft[k.Key] = moves;
    }

    /// <summary>
    /// Clears every override and calls Discard on each draft that is loaded; drafts never loaded
    /// are skipped. Nothing is fetched again.
    /// </summary>
    private void Discard()
    {
        _draft.Clear();
        ClearRequestDraft();
        ClearRequiredDraft();
        ClearComingUpDraft();
        _lockDraft = null;
        _phoneLockDraft = null;
        _textHoursDraft = null;
        _comms?.Discard();
        _wording?.Discard();
        _prMode = null;
        _prRoles = null;
        _prCycle = null;
        _prCarry = null;
        _property?.Discard();
        _residential?.Discard();
        _staffReviews?.Discard();
        _offboarding?.Discard();
        _supervisions?.Discard();
        _alerts?.Discard();
        _attendance?.Discard();
        _travel?.Discard();
        _cancellations?.Discard();
        _claims?.Discard();
        _leaveSettings?.Discard();
        _phoneSetup?.Discard();
        _newStaff?.Discard();
        _mail?.Discard();
        _outlook?.Discard();
        _saveFailure = null;
    }

    /// <summary>
    /// Refuses while anything is unsaved, so a refresh never overwrites edits; InvokeAsync is used
    /// because the callback may arrive outside the render context.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        if (Unsaved > 0) return;
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Branch order matters: a late property load, section resets, a late roster load, then a full
    /// load only for a new Version. Each late branch returns early.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // ??= registers only once, however often parameters are set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // A later arrival of the property key loads its settings; a fetch failure
        // stays put rather than being retried every parameter set.
        if (_loadedVersion == Version && HoldsProperty && _property is null && _propertyFailure is null)
        {
            // Runs when the property key arrives after the load for this Version; a failure is
            // recorded so this branch does not run again.
            try
            { var p = await Api.GetPropertySettingsAsync(); _property = new PropertySettingsDraft(p); }
            catch (Exception e) { _propertyFailure = e.ToUserMessage(); }
            return;
        }
        // Puts the view back on cover when the user loses the property key while on that section.
        if (!HoldsProperty && _section == "property") _section = "cover";
        if (!AttendanceShown && _section is "attendance" or "travel" or "cancellations" or "annualleave" or "claims") _section = "cover";
        // Covers the roster sections being offered after this Version loaded; all five are fetched
        // together.
        if (_loadedVersion == Version && AttendanceShown && _attendance is null && _attendanceFailure is null)
        {
            await LoadAttendanceAsync();
            await LoadTravelAsync(); await LoadCancellationsAsync(); await LoadClaimsAsync(); await LoadLeaveSettingsAsync();
            return;
        }
        // The same Version has already loaded everything, so nothing else runs.
        if (_loadedVersion == Version) return;
        // Recorded before the await, so a parameter set arriving during the load sees the same
        // Version and does not start a second one.
        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>
    /// Each fetch runs in turn and fails on its own, so one error leaves the other sections
    /// loading. The six DTO-backed sections are replaced outright, while draft-backed sections are
    /// kept when they hold edits.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        // Loaded is reported only when leave cover succeeds.
        try { var d = await Api.GetLeaveCoverSettingsAsync(); _settings = d; _freshnessSource?.Loaded(); }
        catch (Exception e) { _settings = null; _failure = e.ToUserMessage(); }
        _requestsFailure = null;
        try { var r = await Api.GetAccessRequestSettingsAsync(); _requests = r; }
        catch (Exception e) { _requests = null; _requestsFailure = e.ToUserMessage(); }
        _tenantFailure = null;
        try { var t = await Api.GetTenantSettingsAsync(); _tenant = t; }
        catch (Exception e) { _tenant = null; _tenantFailure = e.ToUserMessage(); }
        _requiredFailure = null;
        try { var rr = await Api.GetRequiredRecordSettingsAsync(); _required = rr; }
        catch (Exception e) { _required = null; _requiredFailure = e.ToUserMessage(); }
        _reviewFailure = null;
        try { var pr = await Api.GetPlanReviewSettingsAsync(); _review = pr; }
        catch (Exception e) { _review = null; _reviewFailure = e.ToUserMessage(); }
        _comingUpFailure = null;
        try { var cu = await Api.GetComingUpSettingsAsync(); _comingUp = cu; }
        catch (Exception e) { _comingUp = null; _comingUpFailure = e.ToUserMessage(); }
        await LoadAlertsAsync();
        await LoadPhoneSetupAsync();
        await LoadNewStaffAsync();
        await LoadMailAsync();
        await LoadOutlookAsync();
        // Read before the five roster loaders, which use it through AttendanceShown; a failure
        // counts as off.
        try { _appointmentsOn = (await Api.GetCurrentUserPermissionsAsync()).AppointmentsOn; }
        catch (Exception) { _appointmentsOn = false; }
        await LoadAttendanceAsync();
        await LoadTravelAsync();
        await LoadCancellationsAsync();
        await LoadClaimsAsync();
        await LoadLeaveSettingsAsync();
        // This block and the ones below keep a draft that holds edits, and otherwise fetch and
        // wrap a new one.
        if (_staffReviews is not { Changes: > 0 })
        {
            _staffReviewsFailure = null;
            try { var sr = await Api.GetStaffReviewSettingsAsync(); _staffReviews = new StaffReviewSettingsDraft(sr); }
            catch (Exception e) { _staffReviews = null; _staffReviewsFailure = e.ToUserMessage(); }
        }
        if (_offboarding is not { Changes: > 0 })
        {
            _offboardingFailure = null;
            try { var settings = await Api.GetOffboardingSettingsAsync(); _offboarding = new OffboardingSettingsDraft(settings); }
            catch (Exception e) { _offboarding = null; _offboardingFailure = e.ToUserMessage(); }
        }
        if (_supervisions is not { Changes: > 0 })
        {
            _supervisionsFailure = null;
            try { var supervision = await Api.GetSupervisionSettingsAsync(); _supervisions = new SupervisionSettingsDraft(supervision); }
            catch (Exception e) { _supervisions = null; _supervisionsFailure = e.ToUserMessage(); }
        }
        if (_comms is not { Changes: > 0 })
        {
            _commsFailure = null;
            // A null reply means this user cannot change how the organisation sends, and that is
            // shown as the failure.
            try { var dto = await Api.GetCommsSetupAsync(); _comms = dto is null ? null : new CommsSetupDraft(dto); if (_comms is null) _commsFailure = "You cannot change how your organisation sends."; }
            catch (Exception e) { _comms = null; _commsFailure = e.ToUserMessage(); }
        }
        if (_wording is not { Changes: > 0 })
        {
            _wordingFailure = null;
            // A null reply leaves no wording draft and no failure message.
            try { var dto = await Api.GetInvitationWordingAsync(); _wording = dto is null ? null : new InvitationWordingDraft(dto); }
            catch (Exception e) { _wording = null; _wordingFailure = e.ToUserMessage(); }
        }
        if (_property is not { Changes: > 0 })
        {
            _propertyFailure = null;
            // Fetched only when the property key is held; otherwise only the failure is cleared.
            if (HoldsProperty) try
            { var p = await Api.GetPropertySettingsAsync(); _property = new PropertySettingsDraft(p); }
            catch (Exception e) { _property = null; _propertyFailure = e.ToUserMessage(); }
        }
        if (_residential is not { Changes: > 0 })
        {
            _residentialFailure = null;
            // Fetched only with the residential key; a null reply means residential is off and
            // becomes the failure message.
            if (HoldsResidential) try
            {
                var r = await Api.GetOrganisationBriefingLookbackAsync();
                _residential = r is null ? null : new ResidentialSettingsDraft(r);
                if (_residential is null) _residentialFailure = "Residential is not on for this organisation.";
            }
            catch (Exception e) { _residential = null; _residentialFailure = e.ToUserMessage(); }
        }
    }

    /// <summary>
    /// Keeps the alert draft while it holds edits; otherwise fetches it again and wraps it.
    /// </summary>
    private async Task LoadAlertsAsync()
    {
        if (_alerts is { Changes: > 0 }) return;
        _alertsFailure = null;
        try { var a = await Api.GetPlanAlertSettingsAsync(); _alerts = new PlanAlertSettingsDraft(a); }
        catch (Exception e) { _alerts = null; _alertsFailure = e.ToUserMessage(); }
    }

    /// <summary>
    /// Does nothing when there is nothing to save or a save is running. Checks run before any
    /// request. Sections then save in a fixed order, each clearing its overrides as it succeeds, so
    /// a failure part way leaves the earlier ones saved and the rest still pending.
    /// </summary>
    private async Task SaveAsync()
    {
        if (Unsaved == 0 || _saving) return;
        // Wording problems are joined into one message, and nothing is sent.
        if (_wording is { Changes: > 0, Problems: { Count: > 0 } p }) { _saveFailure = string.Join(" ", p); return; }
        // A new-staff or mail draft with edits and a problem stops the save the same way.
        if (_newStaff is { Changes: > 0 } and { Problem: { } sp }) { _saveFailure = sp; return; }
        if (_mail is { Changes: > 0 } and { Problem: { } mp }) { _saveFailure = mp; return; }
        _saving = true; _saveFailure = null;
        try
        {
            if (_draft.Count > 0)
            {
                // Only changed kinds are sent; the reply becomes the saved state the overrides are
                // compared against.
                var d = await Api.UpdateLeaveCoverSettingsAsync(new UpdateLeaveCoverSettingsRequest(_draft.Select(kv => new LeaveCoverKindChange(kv.Key, kv.Value)).ToList()));
                _settings = d;
                _draft.Clear();
            }
            if (RequestChanges > 0)
            {
                // All six effective values are sent, each combining override and saved value.
                var r = await Api.UpdateAccessRequestSettingsAsync(new UpdateAccessRequestSettingsRequest { DeciderMustOutrank = Outrank, EveryDecider = Every, Length = Length, ReasonLength = Reason, EndOfDayHour = EndOfDay, ReasonsEnforced = Enforced });
                _requests = r;
                ClearRequestDraft();
            }
            if (LockChanges > 0)
            {
                // A null reply keeps the previous tenant settings.
                var t = await Api.UpdateTenantSettingsAsync(ScreenLockRows.Request(_lockDraft, _phoneLockDraft));
                _tenant = t ?? _tenant;
                _lockDraft = null;
                _phoneLockDraft = null;
            }
            if (_comms is { Changes: > 0 }) await _comms.SaveAsync(Api);
            if (_wording is { Changes: > 0 }) await _wording.SaveAsync(Api);
            if (TextHoursChanges > 0)
            {
                // Text hours go in a separate tenant update carrying only the key.
                var t = await Api.UpdateTenantSettingsAsync(new UpdateTenantSettingsRequest { TextHours = TextHoursKey });
                _tenant = t ?? _tenant;
                _textHoursDraft = null;
            }
            if (RequiredChanges > 0)
            {
                // The three setting overrides go as they stand, with the per-requirement changes
                // built from both drafts.
                var rr = await Api.UpdateRequiredRecordSettingsAsync(new UpdateRequiredRecordSettingsRequest
                {
                    CountExpiry = _rrCount,
                    WindowDays = _rrWindow,
                    PoliceCheckYears = _rrPolice,
                    Changes = RequiredRecordChanges()
                });
                _required = rr;
                ClearRequiredDraft();
            }
            if (ReviewChanges > 0)
            {
                // Mode and roles go as effective values; cycle and carry go as their overrides.
                var pr = await Api.UpdatePlanReviewSettingsAsync(new UpdatePlanReviewSettingsRequest
                {
                    Mode = ReviewMode,
                    RoleIds = ReviewRoles.ToList(),
                    CycleMonths = _prCycle,
                    CheckpointCarryMonths = _prCarry
                });
                _review = pr;
                _prMode = null; _prRoles = null; _prCycle = null; _prCarry = null;
                // The table on Leave cover shows which positions approve plans.
                var covers = await Api.GetLeaveCoverSettingsAsync();
                _settings = covers;
            }
            if (ComingUpChanges > 0)
            {
                // All four effective coming-up values are sent; Years is copied into a list.
                var cu = await Api.UpdateComingUpSettingsAsync(new UpdateComingUpSettingsRequest { Show = CuShow, LookAheadDays = CuAhead, ChipLeadDays = CuChip, Years = CuYears.ToList() });
                _comingUp = cu;
                ClearComingUpDraft();
            }
            // Each draft saves itself; a count above zero ensures the draft is not null.
            if (StaffReviewChanges > 0) await _staffReviews!.SaveAsync(Api);
            if (OffboardingChanges > 0) await _offboarding!.SaveAsync(Api);
            if (SupervisionChanges > 0) await _supervisions!.SaveAsync(Api);
            if (AlertChanges > 0) await _alerts!.SaveAsync(Api);
            // With no property draft the lifted comparison is false, so nothing is called.
            if (_property?.Changes > 0) await _property.SaveAsync(Api);
            if (_residential?.Changes > 0) await _residential.SaveAsync(Api);
            if (AttendanceChanges > 0) await _attendance!.SaveAsync(Api);
            if (TravelChanges > 0) await _travel!.SaveAsync(Api);
            if (CancellationChanges > 0) await _cancellations!.SaveAsync(Api);
            if (ClaimChanges > 0) await _claims!.SaveAsync(Api);
            if (LeaveSettingsChanges > 0) await _leaveSettings!.SaveAsync(Api);
            if (PhoneSetupChanges > 0) await _phoneSetup!.SaveAsync(Api);
            if (NewStaffChanges > 0) await _newStaff!.SaveAsync(Api);
            if (MailChanges > 0) await _mail!.SaveAsync(Api);
            if (OutlookChanges > 0) await _outlook!.SaveAsync(Api);
        }
        catch (Exception e) { _saveFailure = e.IsRefusal() ? e.Message : e.ToUserMessage(); }
        finally { _saving = false; }
    }

    /// <summary>
    /// Returns null before leave cover loads. It exports saved answers, not drafts: one row per
    /// kind, then one row per item that always stays with the manager.
    /// </summary>
    public CsvExport? BuildExport()
    {
        if (_settings is null) return null;
        var rows = _settings.Kinds.Select(k => (IReadOnlyList<string>)new[] { k.Name, k.Moves ? "Person covering" : "Manager", k.Default ? "Person covering" : "Manager", TagWord(k.Tag) ?? "" });
        return new CsvExport("Leave cover settings", MovesLine + " · for your organisation",
            new[] { "To do list item", "While a cover runs", "Default", "Note" },
            rows.Concat(_settings.AlwaysStays.Select(s => (IReadOnlyList<string>)new[] { StaysWord(s), "Always the manager", "Always the manager", "" })).ToList());
    }
}
