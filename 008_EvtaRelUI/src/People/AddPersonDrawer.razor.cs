/*
 * Runs a drawer that creates one person record, either a client or a staff member, typed by hand
 * or filled from a dropped PDF: a NASC service authorisation for a client, or a payroll
 * information form for staff. A picked file moves _import from None through Reading to Read,
 * Duplicate or Unreadable. Read fills the fields through _prefill and, for a client, builds the
 * service lines the save will create. SaveAsync marks every field touched so all errors show,
 * creates the user, then writes the follow-ups in order: invitation link, payroll form values and
 * document, then service lines with their authorisation PDF. Validation is worked out again on
 * every render from the field strings and the _touched set. The NHI check, address lookup and
 * reference lists each keep their own state, which the render reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Core;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.People;

/// <summary>
/// Add a client or staff member from the People list.
///
/// Client versus staff member is not a second form. It is the same record with different
/// requirements: a client is a service recipient and often has no email, so an empty
/// email is fine; a staff member is an account holder, so a work email is required.
/// </summary>
public partial class AddPersonDrawer : ComponentBase, IDisposable
{
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<int> OnCreated { get; set; }
    /// <summary>
    /// The cascaded lifetime's Closed token goes to EditorRegistry.Track in OnInitialized. Without
    /// a cascaded value, tracking gets CancellationToken.None.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>
    /// Registers a delegate with the editor registry that names this drawer only while it is open
    /// and dirty, for example "Add a client" with the typed name trimmed, and returns null
    /// otherwise. The handle is kept in _tracked so Dispose can release it.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => Open && _dirty ? EditorRegistry.Name(IsClient ? "Add a client" : "Add a staff member", $"{_first} {_last}".Trim()) : null,
            Lifetime?.Closed ?? CancellationToken.None);
    public void Dispose() => _tracked?.Dispose();
    /// <summary>
    /// True only while a read file is applied and the field still holds exactly the non-empty value
    /// the file put there. If the file gave a last name and the user changes one letter, the
    /// ordinal compare fails and the "From the file" tag disappears.
    /// </summary>
    private bool FromFile(string key, string current) =>
        Reading && _prefill.TryGetValue(key, out var value) && value.Length > 0 && string.Equals(value, current, StringComparison.Ordinal);

    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ServiceAuthorisationImporter Importer { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private ReferralFileHandoff ReferralFiles { get; set; } = default!;

    /// <summary>
    /// Set only by WriteServicesAsync when a service write or its clean-up may have reached the
    /// server. It is passed to the status service so a partial failure can be reported as possibly
    /// landed.
    /// </summary>
    private bool _followUpMayHaveLanded;
    /// <summary>
    /// The record that already holds the typed NHI, from CheckNhiAsync. When this is non-null, or
    /// when _nhiCheckFailure is non-null, NhiHeld is true and saving is blocked.
    /// </summary>
    private NhiHolderDto? _nhiHolder;
    private string? _nhiCheckFailure;
    /// <summary>
    /// The upper-cased NHI last sent for checking. CheckNhiAsync compares it after the await, so a
    /// reply for a value the user has since changed is thrown away.
    /// </summary>
    private string? _nhiChecked;
    /// <summary>
    /// Set only when the dropped authorisation's NHI belongs to a past client who is also the
    /// matched client. The Duplicate bar then offers to carry the file to that person's new
    /// referral instead of refusing it.
    /// </summary>
    private NhiHolderDto? _returningHolder;

    /// <summary>
    /// Handle from EditorRegistry.Track, disposed with the component.
    /// </summary>
    private IDisposable? _tracked;
    private int? _roleId;
    private int? _teamId;
    private AddressDetailsDto? _place;
    /// <summary>
    /// Cancels the pending autocomplete lookup. Each keystroke in the address box replaces it, so
    /// only the last pause of 250 ms reaches the geocoder.
    /// </summary>
    private CancellationTokenSource? _suggestDebounce;
    private string? _lookupFailure;
    /// <summary>
    /// True after any edit or file pick. It enables the Create button, makes closing ask for
    /// confirmation, and names the drawer in the editor registry. Only Reset clears it.
    /// </summary>
    private bool _dirty;
    private bool _saving;
    private bool _savedTick;
    private bool _confirming;
    private string? _saveFailure;
    /// <summary>
    /// True only when the create call failed with an unknown outcome, so the footer says the record
    /// "may have been created" instead of "was not created".
    /// </summary>
    private bool _saveMayHaveLanded;
    private ElementReference _firstInput;
    /// <summary>
    /// The last Open value seen by OnAfterRenderAsync. It lets focus move to the first name only on
    /// the change from closed to open, not on every render.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// Set before the lookups are fetched, so roles, teams, regions, districts and permissions load
    /// once per component instance even if that first load fails.
    /// </summary>
    private bool _lookupsLoaded;

    /// <summary>
    /// Every field is held as the raw string from its input. An empty string means not given, and
    /// SaveAsync turns the strings into typed values only when it builds the request.
    /// </summary>
    private string _first = "";
    private string _last = "";
    private string _title = "";
    /// <summary>
    /// Holds a Gender enum name, because the select's option values are the enum values. SaveAsync
    /// parses it with Enum.Parse, so it must always be one of those names.
    /// </summary>
    private string _gender = "Unknown";
    private string _nhi = "";
    private string _email = "";
    private string _address = "";
    /// <summary>
    /// Dates are kept as "yyyy-MM-dd" strings, the shape both prefills write. ParseDate reads them
    /// back with the invariant culture.
    /// </summary>
    private string _dob = "";
    private string _mobile = "";
    private string _start = "";
    private List<AddressSuggestionDto> _suggestions = new();
    private List<RoleDto> _roles = new();
    private List<TeamListDto> _teams = new();
    private List<RegionDto> _regions = new();
    private List<DistrictDto> _districts = new();
    /// <summary>
    /// Keys of fields the user has left, or that SaveAsync marked. The *Bad properties show an
    /// error only for a key in this set, so an untouched empty field shows nothing until blur or a
    /// save attempt.
    /// </summary>
    private readonly HashSet<string> _touched = new();
    /// <summary>
    /// Keys of date fields whose picker reports text it could not read. Any entry disables Create,
    /// and SaveAsync returns without doing anything while the set is non-empty.
    /// </summary>
    private readonly HashSet<string> _unreadDates = new();

    private static readonly (PayrollFormPart Part, string Failure)[] PayrollFormParts =
    {
        (PayrollFormPart.Values, "the values from the form were not written"),
        (PayrollFormPart.Tax, "the IRD number and tax code were not written"),
        (PayrollFormPart.Bank, "the bank account was not written"),
    };

    /// <summary>
    /// The connection-screens service is optional. When it is not registered, the lookup yields
    /// null and this reads as false.
    /// </summary>
    private bool ScreensOn =>
        (Provider.GetService(typeof(ConnectionScreens)) as ConnectionScreens)?.On ?? false;

    private bool Seen(string key) => _touched.Contains(key);

    /// <summary>
    /// Each flag below is both "touched" and "invalid", so a field only turns red after it has been
    /// visited. Client-only and staff-only rules check IsClient, so switching kind changes which
    /// rules apply without clearing _touched.
    /// </summary>
    private bool _firstBad => Seen("first") && string.IsNullOrWhiteSpace(_first);
    private bool _lastBad => Seen("last") && string.IsNullOrWhiteSpace(_last);
    private bool _nhiBad => IsClient && Seen("nhi") && string.IsNullOrWhiteSpace(_nhi);
    private bool _nhiShape => IsClient && Seen("nhi") && !string.IsNullOrWhiteSpace(_nhi)
        && !Regex.IsMatch(_nhi.Trim().ToUpperInvariant(), "^[A-HJ-NP-Z]{3}[0-9]{2}(?:[0-9]{2}|[A-HJ-NP-Z]{2})$");
    private bool _emailBad => !IsClient && Seen("email") && string.IsNullOrWhiteSpace(_email);
    private bool _emailShape => Seen("email") && !string.IsNullOrWhiteSpace(_email) && _email.IndexOf('@') < 1;
    private bool _roleBad => Seen("role") && _roleId is null;
    private bool _teamBad => Seen("team") && _teamId is null;
    private bool _addressBad => Seen("address") && _place is null;
    private bool _dobBad => IsClient && Seen("dob") && string.IsNullOrWhiteSpace(_dob);
    private bool _startBad => !IsClient && Seen("start") && string.IsNullOrWhiteSpace(_start);
    /// <summary>
    /// The NASC and referral date are required only while a client authorisation is applied,
    /// because they apply to every service line that file creates.
    /// </summary>
    private bool _nascBad => Reading && IsClient && Seen("nasc") && _nascId is null;
    private bool _referralBad => Reading && IsClient && Seen("referral") && string.IsNullOrWhiteSpace(_referral);

    /// <summary>
    /// Counts as held when a record owns the NHI or the check itself failed. Create stays blocked
    /// either way until the NHI is edited and checks clean.
    /// </summary>
    private bool NhiHeld => IsClient && (_nhiHolder is not null || _nhiCheckFailure is not null);

    /// <summary>
    /// Each visible field adds at most 1. For example, an empty first name plus a malformed email
    /// gives 2, and the NHI adds 1 whether it is empty, malformed or already held. SaveAsync
    /// refuses to proceed while this is above zero.
    /// </summary>
    private int BadCount =>
        (_firstBad ? 1 : 0) + (_lastBad ? 1 : 0)
        + (_nhiBad || _nhiShape || NhiHeld ? 1 : 0)
        + (_emailBad || _emailShape ? 1 : 0)
        + (_roleBad ? 1 : 0) + (_teamBad ? 1 : 0) + (_addressBad ? 1 : 0)
        + (_dobBad ? 1 : 0) + (_startBad ? 1 : 0) + (_nascBad ? 1 : 0) + (_referralBad ? 1 : 0);

    /// <summary>
    /// The coordinator is read from the applied authorisation page. An empty or missing value
    /// counts as absent.
    /// </summary>
    private bool HasCoordinator => _page?.Source.ServiceCoordinator is { Length: > 0 };

    private string CoordinatorShown() =>
        _page?.Source.ServiceCoordinator is { Length: > 0 } coordinator ? coordinator : "—";

    private string CoordinatorTag() =>
        HasCoordinator ? "From the file" : "Not in the file. Empty, not zero.";

    /// <summary>
    /// Shows the page's issued date in the long format, or a dash when the page carries none.
    /// </summary>
    private string ReceivedShown() =>
        _page?.Source.IssuedDate is DateTime issued ? AuthorisationPageRules.Long(issued) : "—";

    /// <summary>
    /// Names the purchase order beside the date when the page gives one, so the reader can match
    /// the received date to the order.
    /// </summary>
    private string ReceivedTag() =>
        _page?.Source.PurchaseOrderNumber is { Length: > 0 } order
            ? "From the file — the date beside purchase order " + order
            : "From the file";

    /// <summary>
    /// Used only to mute the hours tag when the file gave no positive unit count.
    /// </summary>
    private static bool HasHours(PageService service) =>
        service.Line.Source.Units is decimal units && units > 0m;

    /// <summary>A line the file gives as an annual allocation, which takes priority over units.</summary>
    private static bool IsAllocation(PageService service) =>
        AuthorisationPageRules.AnnualAllocationOf(service.Line.Source) is decimal allocation && allocation > 0m;

    /// <summary>
    /// Matches HoursShown's precedence: a positive annual allocation is labelled as such even when
    /// units are also present.
    /// </summary>
    private static string MeasureLabel(PageService service) =>
        IsAllocation(service) ? "Annual allocation" : "Weekly hours";

    /// <summary>
    /// An allocation of 12000 shows as a whole-currency amount per year, formatted in the current
    /// culture. Units of 7.5 show as "7.5 hrs / wk" and 10 as "10 hrs / wk". Zero or missing values
    /// in both show a dash.
    /// </summary>
    private static string HoursShown(PageService service)
    {
        if (AuthorisationPageRules.AnnualAllocationOf(service.Line.Source) is decimal allocation && allocation > 0m)
            return $"{allocation:C0} / yr";
        if (service.Line.Source.Units is decimal units && units > 0m)
            return $"{units:0.##} hrs / wk";
        return "—";
    }

    /// <summary>
    /// The tag keys on units alone. A line with no positive units is called "not in the file" even
    /// if it carries an allocation. Otherwise the frequency defaults to "weekly" and is
    /// lower-cased, so "Fortnightly" reads "fortnightly".
    /// </summary>
    private static string HoursTag(PageService service)
    {
        if (service.Line.Source.Units is not decimal units || units <= 0m)
            return "Not in the file. Empty, not zero.";
        return IsAllocation(service)
            ? $"From the file — {units:N0} units allocated, {10m:C0} a unit"
            : $"From the file — {units:0.##} units, {(service.Line.Source.Frequency ?? "weekly").ToLowerInvariant()}";
    }

    /// <summary>
    /// The render uses these strings for data-bad attributes, which is where the error styling
    /// hooks in.
    /// </summary>
    private static string Bad(bool bad) => bad ? "1" : "0";

    /// <summary>
    /// The address detail boxes are read-only. They show this placeholder until a geocoded place
    /// supplies a non-blank value.
    /// </summary>
    private static string Derived(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "From the address" : value;

    /// <summary>
    /// Gives friendlier text for three values. Any other Gender value shows its enum name
    /// unchanged.
    /// </summary>
    private static string GenderLabel(Gender g) => g switch
    {
        Gender.NonBinary => "Non-binary",
        Gender.Other => "Another gender",
        Gender.Unknown => "Not stated",
        _ => g.ToString(),
    };

    /// <summary>
    /// Runs after every render but acts only when Open has changed. Closing just records the new
    /// state, and opening moves focus to the first name without scrolling.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Open == _wasOpen) return;
        _wasOpen = Open;
        if (!Open) return;
        try
        {
            // A focus failure is swallowed, so opening the drawer does not fail over it.
            await _firstInput.FocusAsync(preventScroll: true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs on every parameter change. The kind correction happens each time, but the loads happen
    /// once, on the first pass while the drawer is open.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // If the caller narrows Kinds, for example to staff only, a drawer still on "client"
        // switches to the first allowed kind. An empty list leaves the kind as it was.
        if (Kinds.Count > 0 && !Kinds.Contains(_kind))
            _kind = Kinds[0];

        if (!Open || _lookupsLoaded) return;
        _lookupsLoaded = true;

        try
        {
            // All four requests start before any is awaited, so they run concurrently. One failure
            // lands in the single catch and leaves the later lists at whatever they held.
            var roles = Api.GetAssignableRolesAsync();
            var teams = Api.GetTeamsAsync();
            var regions = Api.GetRegionsAsync();
            var districts = Api.GetDistrictsAsync();
            _roles = await roles;
            // Teams are sorted by name here; roles are sorted later by RolesForKind.
            _teams = (await teams).OrderBy(t => t.Name).ToList();
            _regions = await regions;
            _districts = await districts;
        }
        catch (Exception ex)
        {
            // Shown as an inline error under the placement fields. The drawer still works, but
            // with empty role or team lists the required selects cannot be filled.
            _lookupFailure = ex.ToUserMessage();
        }

        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            // && binds tighter than ||, so this means administrator, or both service permissions
            // together. Without it, a client's drop panel is hidden, since a client's page exists
            // to bring in service lines.
            _canAddServices = permissions.IsAdministrator
                || permissions.HasPermission("SERVICES_MANAGE") && permissions.HasPermission("SERVICES_AUTHORISATIONS_ADD");
            // Passed to PayrollFormRead.Compose, which decides from it what of the form's HR
            // content may be filed.
            _canFileHr = permissions.IsAdministrator || permissions.HasPermission("USERS_EDIT_HR_INFO");
        }
        catch
        {
            // When permissions cannot be read, both abilities are denied rather than assumed.
            _canAddServices = false;
            _canFileHr = false;
        }
    }

    /// <summary>
    /// Handles a picked PDF. It checks the size, reads the bytes, then sends staff files to the
    /// payroll reader and client files to the authorisation importer. It always ends with _import
    /// in Unreadable, Duplicate or Read, and any earlier phase's message fields are overwritten as
    /// needed.
    /// </summary>
    private async Task OnFilePickedAsync(InputFileChangeEventArgs e)
    {
        var file = e.File;
        if (file is null) return;

        _fileName = file.Name;
        _saveFailure = null;
        _saveMayHaveLanded = false;
        // Picking a file counts as an edit even if reading then fails, so closing afterwards asks
        // before discarding.
        _dirty = true;

        // The browser-reported size is checked first, so an oversized file is refused without
        // being streamed at all.
        if (file.Size > MaxFileBytes)
        {
            // Size formats both numbers. A file of 73,400,320 bytes reads "70 MB" against a limit
            // of "50 MB".
            _unreadableBody = $"{file.Name} is {Size(file.Size)}, and the largest file that can be kept is {Size(MaxFileBytes)}. "
                + (IsClient
                    ? "A service authorisation is a few pages — one this size is usually a scan of the whole file."
                    : "A payroll information form is a few pages — one this size is usually a scan of the whole new-hire pack rather than the form itself.");
            _import = ImportPhase.Unreadable;
            return;
        }

        byte[] bytes;
        try
        {
            using var buffer = new MemoryStream();
            // The same limit is passed to OpenReadStream, and a stream larger than it makes the
            // read throw into the catch below. The copy into memory gives both readers a byte
            // array they can wrap again as often as needed.
            await using (var stream = file.OpenReadStream(MaxFileBytes))
            {
                await stream.CopyToAsync(buffer);
            }
            bytes = buffer.ToArray();
        }
        catch (Exception)
        {
            // A read failure gives no specific reason, so each kind's rules get null and build
            // their generic unreadable text.
            _unreadableBody = IsClient ? CreateClientPageRules.UnreadableBody(null) : PayrollFormRules.UnreadableBody(null);
            _import = ImportPhase.Unreadable;
            return;
        }

        // Rendering here, before the parse is awaited, is what shows the "Reading the file…" bar
        // while the PDF is processed.
        _import = ImportPhase.Reading;
        StateHasChanged();

        if (!IsClient)
        {
            await ReadPayrollFormAsync(bytes);
            return;
        }

        // Client path. _fileBytes is kept only where the file may still be attached later: on
        // success, or for a returning client whose referral will take it. Every other exit sets it
        // back to null.
        try
        {
            _fileBytes = bytes;
            using var buffer = new MemoryStream(_fileBytes);
            var preview = await Importer.PreviewAsync(buffer, CancellationToken.None);
            // The importer answers for any PDF. Its Source says whether the page is a service
            // authorisation and, if not, why, and that reason goes into the unreadable message.
            if (!preview.Source.IsServiceAuthorisation)
            {
                _fileBytes = null;
                _unreadableBody = CreateClientPageRules.UnreadableBody(preview.Source.RejectionReason);
                _import = ImportPhase.Unreadable;
                return;
            }

            // A matched client means the page's client already has a record. The drawer does not
            // create a second one and shows a Duplicate bar instead.
            if (preview.ServiceClientId is int clientId)
            {
                // Only the id and name are needed later: the id for OpenDuplicateAsync's link, the
                // name for the button label.
                _duplicate = new AuthorisationClient(clientId, preview.MatchedClientName, null, preview.Source.Nhi, null, null);

                // A failed NHI lookup is treated as "no holder", so the ordinary duplicate message
                // is shown rather than an error.
                NhiHolderDto? holder = null;
                try
                {
                    var nhi = preview.Source.Nhi;
                    if (nhi is { Length: > 0 })
                        holder = await Api.FindNhiHolderAsync(nhi);
                }
                catch (Exception)
                {
                    holder = null;
                }

                // A past holder who is the same person as the matched client becomes the returning
                // case. The bytes stay in _fileBytes so CarryFileToReturnAsync can hand them on,
                // and the bar gets the warn tone instead of bad.
                if (holder is { IsPast: true } && holder.UserId == clientId)
                {
                    _returningHolder = holder;
                    _duplicateTitle = NhiHeldTitle(holder);
                    _duplicateBody = NhiHeldBody(holder, preview.Source.Nhi, true);
                    _import = ImportPhase.Duplicate;
                    return;
                }

                // Current or unrelated holders get the plain duplicate message. HolderClauseAsync
                // adds status, team and start when the user can be read; otherwise the clause is
                // null.
                _duplicateTitle = CreateClientPageRules.DuplicateTitle(preview.Source.Nhi);
                var name = preview.MatchedClientName ?? string.Empty;
                var clause = await HolderClauseAsync(clientId, "client");
                _duplicateBody = CreateClientPageRules.DuplicateBody(name, clause);
                _fileBytes = null;
                _import = ImportPhase.Duplicate;
                return;
            }

            // Service types and NASC lists are fetched only once a page is known to be new, since
            // only a Read client needs them. A failure here falls to the catch and makes the file
            // Unreadable.
            _serviceTypes = await Api.GetServiceLineTypesAsync(true);
            _nascs = await Api.GetServiceLineNascsAsync();
            _page = preview;
            // _services must be set before ApplyPrefill, because FileSummary counts _services to
            // describe what the file brought in.
            _services = CreateClientPageRules.Resolve(preview);
            ApplyPrefill(preview.Source);
            _import = ImportPhase.Read;
        }
        catch (Exception)
        {
            // Any other failure in the client path, in the importer or in the lookups, ends as a
            // generic unreadable file and drops the held bytes.
            _fileBytes = null;
            _unreadableBody = CreateClientPageRules.UnreadableBody(null);
            _import = ImportPhase.Unreadable;
        }
    }

    /// <summary>
    /// Parses the payroll form with the shared PDF text reader and the payroll parser. Any
    /// exception from either step makes the file Unreadable with the generic message; otherwise the
    /// parsed form is applied with its bytes so it can be filed later.
    /// </summary>
    private async Task ReadPayrollFormAsync(byte[] bytes)
    {
        PayrollFormPdf form;
        try
        {
            using var stream = new MemoryStream(bytes);
            form = PayrollFormParser.Parse(ServiceAuthorisationPdfReader.Read(stream));
        }
        catch (Exception)
        {
            _unreadableBody = PayrollFormRules.UnreadableBody(null);
            _import = ImportPhase.Unreadable;
            return;
        }

        await ApplyPayrollFormAsync(form, bytes);
    }

    /// <summary>
    /// Applies a parsed payroll form, from a dropped file or from a pending invitation (bytes
    /// null). It checks the form, looks up who holds its IRD number, composes the read, and ends in
    /// Unreadable, Duplicate or Read.
    /// </summary>
    private async Task ApplyPayrollFormAsync(PayrollFormPdf form, byte[]? bytes)
    {
        if (!form.IsPayrollForm)
        {
            _unreadableBody = PayrollFormRules.UnreadableBody(form.RejectionReason);
            _import = ImportPhase.Unreadable;
            return;
        }

        // The IRD lookup runs only for a number IrdNumberRules accepts. An invalid or missing
        // number goes to Compose with no holder.
        IrdHolderDto? holder = null;
        try
        {
            if (IrdNumberRules.IsValid(form.IrdNumber))
                holder = await Api.FindIrdHolderAsync(form.IrdNumber);
        }
        catch (Exception ex)
        {
            // Unlike the NHI check during a client read, a failed IRD check stops the whole
            // import. Nothing is prefilled, and the user can retry the file or type the form in by
            // hand.
            _unreadableBody = "The IRD number on the form could not be checked against the people already on the payroll: "
                + ex.ToUserMessage() + " Nothing was filled in. Try the file again, or fill the form in by hand.";
            _import = ImportPhase.Unreadable;
            return;
        }

        // Compose maps the form's ethnicity and language names to ids from these lists. If they
        // could not be loaded, the lists are empty and no names match.
        await EnsureReferenceListsAsync();
        var read = PayrollFormRead.Compose(
            form,
            holder,
            [.. _ethnicities.Select(x => (x.Id, x.Name))],
            [.. _languages.Select(x => (x.Id, x.Name))],
            _canFileHr);

        // Compose decides whether the IRD number's holder rules out creating this person. When it
        // does, the drawer shows a refusal in the Duplicate bar.
        if (!read.MayProceed)
        {
            var name = holder?.Name ?? string.Empty;
            // With no holder, the id is 0. HolderClauseAsync treats ids of zero or less as "no
            // clause".
            _duplicate = new AuthorisationClient(holder?.UserId ?? 0, name, null, null, null, null);
            _duplicateTitle = PayrollFormRules.RefusalTitle(form.IrdNumber);
            var clause = holder is null ? null : await HolderClauseAsync(holder.UserId, HolderKindWord(holder));
            _duplicateBody = PayrollFormRules.RefusalBody(name, clause);
            _import = ImportPhase.Duplicate;
            return;
        }

        _staff = read;
        // For a pending form, bytes is null, so no PDF is held and WritePayrollFormAsync later
        // skips filing the document.
        _fileBytes = bytes;
        // A warning is shown, not a refusal, when the IRD outcome says the number belongs to a
        // payee and the holder is known.
        _payeeWarning = read.Ird == PayrollFormRules.IrdOutcome.HeldByAPayee && holder is not null
            ? PayrollFormRules.PayeeWarning(holder.Name)
            : null;
        ApplyStaffPrefill(read);
        _import = ImportPhase.Read;
    }

    /// <summary>
    /// Fills the staff fields from the parsed form, then builds the summary and the not-in-file and
    /// not-brought-in lines shown under the file bar. _prefill is cleared first, so only this
    /// form's values tag fields "From the file".
    /// </summary>
    private void ApplyStaffPrefill(PayrollFormRead read)
    {
        _prefill.Clear();
        var form = read.Form;
        Fill("first", form.FirstName ?? string.Empty, ref _first);
        Fill("last", form.LastName ?? string.Empty, ref _last);
        Fill("dob", form.DateOfBirth?.ToString("yyyy-MM-dd") ?? string.Empty, ref _dob);
        Fill("mobile", form.Mobile ?? string.Empty, ref _mobile);
        _lastTag = "From the file";

        // The title is trimmed and matched to the Title enum ignoring case. A title that matches
        // no enum value is not filled and gets no _prefill entry.
        if (form.Title is { Length: > 0 } stated && Enum.TryParse<Title>(stated.Trim(), true, out var title))
            Fill("title", title.ToString(), ref _title);

        // Joins only the non-empty parts, in street, suburb, city, postcode order, with ", ". A
        // form with no suburb gives the other three parts joined.
        var address = string.Join(", ",
            new[] { form.StreetAddress, form.Suburb, form.City, form.Postcode }.Where(part => part is { Length: > 0 }));
        Fill("address", address, ref _address);
        // Needs at least three characters, the same threshold the typed autocomplete uses. The
        // lookup is started without awaiting, so the drawer shows Read at once, and
        // ResolveReadAddressAsync renders again when it finishes.
        if (_address.Trim().Length > 2)
            _ = ResolveReadAddressAsync(_address.Trim());

        // Counts keys whose file value was non-empty. Empty entries stay in _prefill but are not
        // counted as filled.
        _fileSummary = read.Summary(_prefill.Count(f => f.Value.Length > 0));
        _notInFile = PayrollFormRules.NotInFileLine(NotOnTheForm(form));
        _notBroughtIn = read.NotBroughtIn;

        // Records every key, even an empty value, but overwrites the field only when the file gave
        // something. Whatever the user typed into a field the file left blank is kept.
        void Fill(string key, string value, ref string field)
        {
            _prefill[key] = value;
            if (value.Length > 0) field = value;
        }
    }

    /// <summary>
    /// Starts from the fields the form never carries, then adds the optional ones this particular
    /// form left blank.
    /// </summary>
    private static List<string> NotOnTheForm(PayrollFormPdf form)
    {
        var missing = new List<string>(PayrollFormRules.NotOnTheForm);
        if (string.IsNullOrWhiteSpace(form.Mobile)) missing.Add("Mobile");
        if (form.DateOfBirth is null) missing.Add("Date of birth");
        if (string.IsNullOrWhiteSpace(form.StreetAddress)) missing.Add("Address");
        return missing;
    }

    /// <summary>
    /// Fetches ethnicities and languages concurrently, and only if either list is still empty. A
    /// failure is swallowed and leaves the lists as they were, so the next payroll read tries
    /// again.
    /// </summary>
    private async Task EnsureReferenceListsAsync()
    {
        if (_ethnicities.Count > 0 && _languages.Count > 0) return;
        try
        {
            var ethnicities = Api.GetEthnicitiesAsync();
            var languages = Api.GetLanguagesAsync();
            _ethnicities = await ethnicities;
            _languages = await languages;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Uses binary units with at most one decimal. 1536 bytes reads "1.5 KB", 52,428,800 reads "50
    /// MB", and anything under 1024 is given in bytes.
    /// </summary>
    private static string Size(long bytes) => bytes switch
    {
        >= 1024L * 1024 * 1024 => $"{bytes / 1024d / 1024d / 1024d:0.#} GB",
        >= 1024L * 1024 => $"{bytes / 1024d / 1024d:0.#} MB",
        >= 1024L => $"{bytes / 1024d:0.#} KB",
        _ => $"{bytes} bytes",
    };

    /// <summary>
    /// Fills the client fields from the authorisation page and builds the file summary and the
    /// notes on what was not carried. It must run after _services is set, because the summary
    /// counts them.
    /// </summary>
    private void ApplyPrefill(ServiceAuthorisationPdf page)
    {
        _prefill.Clear();
        var name = CreateClientPageRules.Split(page.ClientName);
        Fill("first", name.First, ref _first);
        Fill("last", name.Last, ref _last);
        // When the page's single name had to be split into first and last, the last-name tag says
        // so instead of the plain "From the file".
        _lastTag = name.WasSplit ? CreateClientPageRules.SplitTag(page.ClientName) : "From the file";
        Fill("nhi", page.Nhi ?? string.Empty, ref _nhi);
        Fill("dob", page.DateOfBirth?.ToString("yyyy-MM-dd") ?? string.Empty, ref _dob);
        Fill("mobile", page.Mobile ?? string.Empty, ref _mobile);
        Fill("address", page.Address ?? string.Empty, ref _address);
        // As with the payroll read, the address is geocoded without awaiting. A single match fills
        // the place; several matches show as suggestions.
        if (_address.Trim().Length > 2)
            _ = ResolveReadAddressAsync(_address.Trim());

        _fileSummary = CreateClientPageRules.FileSummary(page, _prefill.Count(f => f.Value.Length > 0), _services.Count);
        _notInFile = CreateClientPageRules.NotInFileLine(NotCarried(page));
        // Join drops the null sentences, so _notBroughtIn is null when none apply and the render
        // shows no second hint.
        _notBroughtIn = Join(
            AuthorisationPageRules.NotBroughtInLine(page),
            page.HomePhone is { Length: > 0 }
                ? "The file also carried a landline. This form asks for a mobile only, so it is not brought in — add it on the record."
                : null,
            page.NumbersOnThePage > 1
                ? $"The communication line carried {page.NumbersOnThePage} numbers. The first is above; the rest are not brought in."
                : null);

        void Fill(string key, string value, ref string field)
        {
            _prefill[key] = value;
            if (value.Length > 0) field = value;
        }
    }

    /// <summary>
    /// Starts from the fields a service authorisation never gives, then adds whichever of mobile,
    /// address, NHI and date of birth this page lacked.
    /// </summary>
    private List<string> NotCarried(ServiceAuthorisationPdf page)
    {
        var missing = new List<string>(CreateClientPageRules.NotOnThePage);
        if (string.IsNullOrWhiteSpace(page.Mobile)) missing.Add("Mobile");
        if (string.IsNullOrWhiteSpace(page.Address)) missing.Add("Address");
        if (string.IsNullOrWhiteSpace(page.Nhi)) missing.Add("NHI");
        if (page.DateOfBirth is null) missing.Add("Date of birth");
        return missing;
    }

    /// <summary>
    /// Geocodes a file-supplied address. Exactly one suggestion is taken as the address and the
    /// field is marked touched; zero or several replace the suggestion list for the user to choose
    /// from.
    /// </summary>
    private async Task ResolveReadAddressAsync(string text)
    {
        try
        {
            var suggestions = await Api.GeocodeAutocompleteAsync(text);
            if (suggestions.Count == 1)
            {
                await PickAddressAsync(suggestions[0]);
                Touch("address");
            }
            else
            {
                // No match gives an empty list, so the suggestion box stays hidden, and FromFile's
                // tag then asks the user to pick an address.
                _suggestions = suggestions;
            }
        }
        catch
        {
        }
        // This runs detached from the event that started it, so it must request its own render.
        // InvokeAsync runs that request on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Applies a payroll form that PayrollFormOffer found waiting for this person. No file bytes
    /// exist, so the bar shows a fixed name and nothing is filed as a document.
    /// </summary>
    private async Task UsePendingFormAsync((PayrollFormPdf Form, int InvitationId) pending)
    {
        _fileName = "Their payroll form";
        _import = ImportPhase.Reading;
        StateHasChanged();
        await ApplyPayrollFormAsync(pending.Form, null);
        // The invitation id is kept only when the form was accepted. SaveAsync then links the form
        // to the new record, and a refused or unreadable form leaves no link to make.
        if (_import == ImportPhase.Read)
            _fromInvitation = pending.InvitationId;
    }

    /// <summary>
    /// Returns the import to None and clears what a file could have filled: the name, NHI, date of
    /// birth, mobile, address and start date, the place, and the title, even if those were typed by
    /// hand. Email, gender, role, team and _dirty are kept.
    /// </summary>
    private void ClearFile()
    {
        _import = ImportPhase.None;
        _fromInvitation = null;
        _fileName = null;
        _fileBytes = null;
        _page = null;
        _services = new List<PageService>();
        _duplicate = null;
        _returningHolder = null;
        _staff = null;
        _payeeWarning = null;
        _prefill.Clear();
        _nascId = null;
        _referral = "";
        _first = _last = _nhi = _dob = _mobile = _address = _start = "";
        _title = "";
        _place = null;
        _suggestions = new List<AddressSuggestionDto>();
        // The touched set is emptied so a fresh start does not open with error marks on the fields
        // just cleared.
        _touched.Clear();
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// Builds the short clause the duplicate message uses to describe an existing person, or
    /// returns null. It returns null for an id of zero or less, when the user is not found, and on
    /// any failure, so the message is then built without it.
    /// </summary>
    private async Task<string?> HolderClauseAsync(int userId, string kind)
    {
        if (userId <= 0) return null;
        try
        {
            var user = await Api.GetUserByIdAsync(userId);
            if (user is null) return null;
            // Any status but NotActive counts as current. The start date falls back to the creation
            // date.
            var current = user.Status != UserStatus.NotActive;
            // Only the first listed team is named. A null team list gives a null team.
            var team = user.Teams?.FirstOrDefault()?.TeamName;
            return HolderDetail.Clause(kind, current, team, user.StartDate ?? user.CreatedAt);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Maps the holder kind to the word the clause uses. Any kind other than Contractor or Client
    /// reads as "staff member".
    /// </summary>
    private static string HolderKindWord(IrdHolderDto holder) => holder.Kind switch
    {
        "Contractor" => "contractor",
        "Client" => "client",
        _ => "staff member",
    };

    /// <summary>
    /// Opens the existing record a Duplicate bar points at.
    /// </summary>
    private async Task OpenDuplicateAsync()
    {
        if (_duplicate is null) return;
        // The id and tab are read before ClearFile, because ClearFile sets _duplicate to null. A
        // client opens on services and staff on payroll.
        var id = _duplicate.Id;
        var tab = IsClient ? "services" : "payroll";
        ClearFile();
        await OnClose.InvokeAsync();
        Nav.NavigateTo($"/people/{id}?tab={tab}");
    }

    /// <summary>
    /// The placeholder option has an empty value, which fails the parse and sets the NASC back to
    /// null, so _nascBad fires again.
    /// </summary>
    private void OnNascChanged(ChangeEventArgs e)
    {
        _nascId = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        Touch("nasc");
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// Sets the service type for one line read from the page. A non-numeric value or an id not in
    /// _serviceTypes leaves the line as it was.
    /// </summary>
    private void PickType(PageService service, ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), out var id)) return;
        var type = _serviceTypes.FirstOrDefault(t => t.Id == id);
        if (type is null) return;

        // A new client has no existing lines or documents, so the rules get empty collections and
        // a null last argument. The rules then decide the line's outcome and note from the type
        // alone.
        AuthorisationPageRules.PickType(
            service,
            type,
            Array.Empty<ServiceLineListDto>(),
            _ => Array.Empty<ServiceDocumentListDto>(),
            null);

        // For a line that will create a new service line and has a start date, the rules' note is
        // replaced with one naming the type and its Current start.
        if (service.Outcome == PageServiceOutcome.NewLine && service.Start is DateTime start)
            service.OutcomeNote = $"Creates a {type.Name} line, Current from {AuthorisationPageRules.Long(start)}, with this service authorisation on it.";

        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// A client may only take roles of exactly the Client authority level. Staff take any role
    /// whose level compares at or below Staff in the enum's order. Both lists are sorted by name.
    /// </summary>
    private IEnumerable<RoleDto> RolesForKind() =>
        _roles
            .Where(r => IsClient
                ? r.AuthorityLevel == AuthorityLevel.Client
                : r.AuthorityLevel <= AuthorityLevel.Staff)
            .OrderBy(r => r.RoleName);

    /// <summary>
    /// Returns null when the name gives no stem, so the Alpha ID box shows "From the name" instead
    /// of an empty value.
    /// </summary>
    private string? AlphaPreview()
    {
        var stem = AlphaCodeRules.Stem(_first, _last);
        return stem.Length == 0 ? null : stem;
    }

    /// <summary>
    /// Changing kind throws away any read file, since a payroll form and an authorisation fill
    /// different things. It also clears the role, because the role list is filtered by kind.
    /// </summary>
    private void PickKind(string kind)
    {
        if (_kind == kind) return;
        _kind = kind;
        ClearFile();
        _roleId = null;
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// Shared input handler. Any edit marks the drawer dirty and clears the last save error, so an
    /// old failure message does not stay under new input.
    /// </summary>
    private void Set(ref string field, ChangeEventArgs e)
    {
        field = e.Value?.ToString() ?? "";
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// The NHI is checked on every keystroke. CheckNhiAsync does nothing until the value has a
    /// valid shape.
    /// </summary>
    private async Task OnNhiInput(ChangeEventArgs e)
    {
        Set(ref _nhi, e);
        await CheckNhiAsync();
    }

    /// <summary>
    /// Looks up who already holds the typed NHI. The result drives NhiHeld, and through it the
    /// Create button and the holder bar under the field.
    /// </summary>
    private async Task CheckNhiAsync()
    {
        var value = _nhi.Trim().ToUpperInvariant();
        // For staff, or a value that is not yet a valid NHI, all check state is cleared, so a bar
        // from an earlier value disappears as soon as the text stops matching.
        if (!IsClient || !Regex.IsMatch(value, "^[A-HJ-NP-Z]{3}[0-9]{2}(?:[0-9]{2}|[A-HJ-NP-Z]{2})$"))
        {
            _nhiHolder = null;
            _nhiCheckFailure = null;
            _nhiChecked = null;
            return;
        }

        // Repeated input events with the same normalised value, such as a case change from
        // "abc1234" to "ABC1234", do not look it up again.
        if (value == _nhiChecked) return;
        // Recorded before the await. If the user types ABC1234 and then ABC1235, the reply for
        // ABC1234 finds _nhiChecked changed and is dropped.
        _nhiChecked = value;

        try
        {
            var holder = await Api.FindNhiHolderAsync(value);
            if (_nhiChecked != value) return;
            _nhiHolder = holder;
            _nhiCheckFailure = null;
        }
        catch (Exception ex)
        {
            if (_nhiChecked != value) return;
            _nhiHolder = null;
            _nhiCheckFailure = ex.ToUserMessage() + " Create waits until it can be checked — edit the NHI to try again.";
            // Clearing the checked value lets the same NHI be looked up again when the field next
            // changes. The failure text itself keeps Create blocked until then.
            _nhiChecked = null;
        }
    }

    /// <summary>
    /// A past client is named in the title. A current holder is not named until the body.
    /// </summary>
    private static string NhiHeldTitle(NhiHolderDto held) =>
        held.IsPast ? held.Name + " is already on file" : "This NHI already belongs to a client record";

    /// <summary>
    /// Hands the dropped authorisation to the returning client's record and opens it on their
    /// services tab with a new referral. It does nothing unless both the returning holder and the
    /// file bytes are still held.
    /// </summary>
    private async Task CarryFileToReturnAsync()
    {
        var returning = _returningHolder;
        if (returning is null || _fileBytes is null) return;
        // Put is called before ClearFile, because ClearFile drops _fileBytes. The file name falls
        // back to a fixed default.
        ReferralFiles.Put(returning.UserId, _fileName ?? "Service authorisation.pdf", _fileBytes);
        ClearFile();
        await OnClose.InvokeAsync();
        Nav.NavigateTo($"/people/{returning.UserId}?tab=services&open=newreferral");
    }

    /// <summary>
    /// Body for the bar under the NHI field: it uses the typed NHI, and no file is carried.
    /// </summary>
    private string NhiHeldBody(NhiHolderDto held) => NhiHeldBody(held, _nhi, false);

    /// <summary>
    /// For a current holder, the text points the user to the existing record. For a past client, it
    /// names their last service and, when known, its end date in "d MMM yyyy" form, then says
    /// either that the file will go with them or that New referral starts a new line.
    /// </summary>
    private static string NhiHeldBody(NhiHolderDto held, string? typedNhi, bool carriesFile)
    {
        var nhi = (typedNhi ?? string.Empty).Trim().ToUpperInvariant();
        if (!held.IsPast)
            return nhi + " is " + held.Name + "'s. Open their record rather than creating a second one.";

        string past;
        var service = held.LastService;
        if (service is not { Length: > 0 })
            past = "a past client";
        else if (held.LastServiceEnded is DateTime ended)
            past = $"a past client on {service} until {ended:d MMM yyyy}";
        else
            past = "a past client on " + service;

        return $"{nhi} is {held.Name}'s, {past}. A second record would split their history: open theirs, "
            + (carriesFile
                ? "and this file goes with you — New referral opens filled from it."
                : "where New referral starts a new service line.");
    }

    /// <summary>
    /// A past holder opens on services with New referral open. A current holder opens on the
    /// default tab. The drawer closes first, without resetting its fields.
    /// </summary>
    private async Task OpenNhiHolderAsync(NhiHolderDto held)
    {
        await OnClose.InvokeAsync();
        Nav.NavigateTo(held.IsPast ? $"/people/{held.UserId}?tab=services&open=newreferral" : $"/people/{held.UserId}");
    }

    private void Touch(string key) => _touched.Add(key);

    /// <summary>
    /// The placeholder value fails the parse and sets the role to null. The field is marked
    /// touched, so an empty choice shows its error at once.
    /// </summary>
    private void OnRoleChanged(ChangeEventArgs e)
    {
        _roleId = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        Touch("role");
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    private void OnTeamChanged(ChangeEventArgs e)
    {
        _teamId = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        Touch("team");
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// Handles a typed address. Any edit drops the geocoded place, so the address stays missing
    /// until a suggestion is picked again. Suggestions are fetched after a 250 ms pause in typing.
    /// </summary>
    private async Task OnAddressInput(ChangeEventArgs e)
    {
        _address = e.Value?.ToString() ?? "";
        _dirty = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
        // The detail boxes and HomeAddress read _place, so it must not outlive the text it was
        // resolved from.
        _place = null;

        // Cancels and disposes the previous wait, so only the newest keystroke's lookup can fill
        // the list.
        _suggestDebounce?.Cancel();
        _suggestDebounce?.Dispose();
        _suggestDebounce = null;

        // Fewer than three non-space characters clear the list without calling the geocoder.
        if (_address.Trim().Length < 3)
        {
            _suggestions = new List<AddressSuggestionDto>();
            return;
        }

        var cts = new CancellationTokenSource();
        _suggestDebounce = cts;
        try
        {
            // A newer keystroke cancels this delay, which throws TaskCanceledException, caught
            // silently below.
            await Task.Delay(250, cts.Token);
            var suggestions = await Api.GeocodeAutocompleteAsync(_address.Trim());
            // Cancellation can also arrive while the geocoder call is in flight. The reply is then
            // discarded rather than overwriting a newer list.
            if (cts.IsCancellationRequested) return;
            _suggestions = suggestions;
            StateHasChanged();
        }
        catch (TaskCanceledException)
        {
        }
        catch
        {
            // A failed lookup empties the list unless a newer keystroke has already taken over.
            if (cts.IsCancellationRequested) return;
            _suggestions = new List<AddressSuggestionDto>();
        }
    }

    /// <summary>
    /// Uses a chosen suggestion as the address and resolves it into a place with its parts and
    /// coordinates, which HomeAddress later sends.
    /// </summary>
    private async Task PickAddressAsync(AddressSuggestionDto suggestion)
    {
        _address = suggestion.DisplayAddress;
        _suggestions = new List<AddressSuggestionDto>();
        _dirty = true;
        Touch("address");
        try
        {
            _place = await Api.GeocodeDetailsAsync(suggestion.DisplayAddress);
            // If the details lookup returns no latitude but the suggestion carried coordinates, a
            // copy of the place takes both coordinates from the suggestion.
            if (_place is not null && _place.Latitude is null && suggestion.Latitude is not null)
                _place = _place with { Latitude = suggestion.Latitude, Longitude = suggestion.Longitude };
        }
        catch (Exception ex)
        {
            // A failed details lookup leaves no place, so the address stays required, and the
            // reason shows in the footer's error.
            _place = null;
            _saveFailure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Keys inside the dialog. Escape first closes the discard confirmation if it is showing, and
    /// otherwise asks to close. Ctrl+S or Cmd+S saves.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            if (_confirming)
            {
                _confirming = false;
                return;
            }
            RequestCloseCore();
            return;
        }

        // Returns unless the key is s in either case with Ctrl or Meta held.
        if (e.Key is not ("s" or "S") || !e.CtrlKey && !e.MetaKey) return;
        // Mirrors most of the Create button's disabled rule. Unread dates are not checked here
        // because SaveAsync returns at once when any exist. The save is started without awaiting
        // it.
        if (_confirming || !_dirty || _saving || NhiHeld) return;
        _ = SaveAsync();
    }

    private void RequestClose() => RequestCloseCore();

    /// <summary>
    /// A dirty drawer shows the confirmation overlay instead of closing, and a clean one closes
    /// straight away.
    /// </summary>
    private void RequestCloseCore()
    {
        if (_dirty)
        {
            _confirming = true;
            return;
        }
        Close();
    }

    /// <summary>
    /// The confirmation's Discard button: drops everything and closes.
    /// </summary>
    private void Discard()
    {
        _confirming = false;
        Close();
    }

    /// <summary>
    /// Resets first, so a reopened drawer starts empty, then tells the parent without awaiting it.
    /// </summary>
    private void Close()
    {
        Reset();
        _ = OnClose.InvokeAsync();
    }

    /// <summary>
    /// Clears the file state through ClearFile, then the fields ClearFile keeps: email, gender,
    /// role, team, NHI check state, dirty and confirming.
    /// </summary>
    private void Reset()
    {
        ClearFile();
        _first = _last = _nhi = _email = _address = "";
        _nhiHolder = null;
        _nhiCheckFailure = null;
        _nhiChecked = null;
        _dob = _mobile = _start = "";
        _title = "";
        _gender = "Unknown";
        _roleId = _teamId = null;
        _place = null;
        _suggestions = new List<AddressSuggestionDto>();
        _touched.Clear();
        _dirty = false;
        _confirming = false;
        _saveFailure = null;
        _saveMayHaveLanded = false;
    }

    /// <summary>
    /// Creates the person and every follow-up the applied file calls for. The create call is the
    /// commit point: a failure before it keeps the form so it can be retried, and a follow-up
    /// failure after it still resets and raises OnCreated, because the record exists.
    /// </summary>
    private async Task SaveAsync()
    {
        // A date field whose text could not be read blocks saving without any new message. The
        // field itself already shows its state.
        if (_unreadDates.Count > 0) return;

        // Marks every field touched so each invalid one shows its error. The kind and Reading
        // conditions inside each flag decide which keys actually count.
        foreach (var key in new[] { "first", "last", "nhi", "email", "role", "team", "address", "dob", "start", "nasc", "referral" })
            _touched.Add(key);

        // Because every key is now touched, a null role, team or place always counts here, which
        // is what lets the request below use _roleId!.Value.
        if (BadCount > 0)
        {
            StateHasChanged();
            return;
        }

        _saving = true;
        _saveFailure = null;
        _saveMayHaveLanded = false;
        _followUpMayHaveLanded = false;

        // Opens a status entry named for the person. It is disposed when the method returns,
        // whichever way it ends.
        using var status = SaveStatus.Begin($"{(IsClient ? "New client" : "New staff member")} {_first.Trim()} {_last.Trim()}".Trim());
        try
        {
            try
            {
                // Empty strings become nulls. A staff email goes into both Email and WorkEmail,
                // while a client's goes into Email only. The NHI is sent upper-cased, and the
                // empty title option fails TryParse and sends no title.
                var request = new CreateUserRequest
                {
                    FirstName = _first.Trim(),
                    LastName = _last.Trim(),
                    Title = Enum.TryParse<Title>(_title, out var title) ? title : null,
                    Gender = Enum.Parse<Gender>(_gender),
                    Email = string.IsNullOrWhiteSpace(_email) ? null : _email.Trim(),
                    WorkEmail = IsClient || string.IsNullOrWhiteSpace(_email) ? null : _email.Trim(),
                    NHINumber = IsClient && !string.IsNullOrWhiteSpace(_nhi) ? _nhi.Trim().ToUpperInvariant() : null,
                    DateOfBirth = ParseDate(_dob),
                    MobileNumber = string.IsNullOrWhiteSpace(_mobile) ? null : _mobile.Trim(),
                    RoleId = _roleId!.Value,
                    PrimaryTeamId = _teamId,
                    StartDate = ParseDate(_start),
                    HomeAddress = HomeAddress(),
                };
                // For a payroll read, the parsed form adds its own values to the request before it
                // is sent. For a client, _staff is null and nothing changes.
                _staff?.ApplyToCreate(request);

                var id = await Api.CreateUserAsync(request);
                EditorTrail.Saved(Js, IsClient ? "add-client" : "add-staff-member");

                // A form taken from a pending invitation is linked to the new id. A refusal comes
                // back as text rather than an exception, so the record's creation still stands.
                var linkRefusal = _fromInvitation is int invitationId
                    ? await LinkPayrollFormAsync(invitationId, id)
                    : null;

                // True only for a staff member whose payroll form was read and applied.
                var payrollForm = Reading && !IsClient && _staff is not null;
                if (payrollForm || linkRefusal is not null)
                {
                    var failure = payrollForm ? await WritePayrollFormAsync(id, _staff!) : null;
                    // When the link was refused, its sentence is added to any write failure, or to
                    // a plain "was created" sentence when the writes succeeded. For example,
                    // values written but link refused gives "First Last was created." followed by
                    // the link message.
                    if (linkRefusal is not null)
                    {
                        failure = Join(
                            failure ?? _first.Trim() + " " + _last.Trim() + " was created.",
                            "Their payroll form was not linked to them (" + linkRefusal + "). Until it is, it waits in Payroll › New staff, where applying it to them closes it.");
                    }

                    // After a partial failure, the message is rendered while the status call runs,
                    // then Reset clears the drawer and OnCreated receives the id that does exist.
                    if (failure is not null)
                    {
                        _saveFailure = failure;
                        _saving = false;
                        StateHasChanged();
                        await status.FailedOrNotConfirmedAsync(failure, _followUpMayHaveLanded, ScreensOn);
                        Reset();
                        await OnCreated.InvokeAsync(id);
                        return;
                    }
                }

                // Service lines are written only for a read client page with at least one line
                // marked ready. A staff form has no _services, so this is skipped for staff.
                if (Reading && _services.Any(x => x.IsReady))
                {
                    var failure = await WriteServicesAsync(id);
                    if (failure is not null)
                    {
                        _saveFailure = failure;
                        _saving = false;
                        StateHasChanged();
                        await status.FailedOrNotConfirmedAsync(failure, _followUpMayHaveLanded, ScreensOn);
                        Reset();
                        await OnCreated.InvokeAsync(id);
                        return;
                    }
                }

                // The tick shows a finished face on the still-busy button during the success
                // report, before Reset clears it.
                _savedTick = true;
                StateHasChanged();
                await status.SucceededAsync();
                Reset();
                await OnCreated.InvokeAsync(id);
            }
            catch (Exception ex)
            {
                // Reached when the create call itself, or a step not caught by its own handler,
                // throws. The fields are kept so the user can press Create again.
                _saveFailure = ex.ToUserMessage();
                // Only a connectivity failure whose outcome is unknown is reported as "may have
                // been created". Every other exception says the record was not created.
                _saveMayHaveLanded = ex is ConnectivityException { Kind: ConnectivityKind.OutcomeUnknown };
                await status.FailedOrNotConfirmedAsync(_saveFailure, _saveMayHaveLanded, ScreensOn);
            }
        }
        finally
        {
            // Runs on every exit, so the Create button never stays in its busy state.
            _saving = false;
            _savedTick = false;
        }
    }

    /// <summary>
    /// Writes each ready service from the page as a service authorisation document on a service
    /// line, with the page attached. It stops at the first failure and returns a sentence saying
    /// how far it got, or null when everything landed.
    /// </summary>
    private async Task<string?> WriteServicesAsync(int clientId)
    {
        // Maps a service type id to the line created for it in this save. Two authorisations of
        // the same type share one line and each becomes its own document.
        var lines = new Dictionary<int, int>();
        var written = 0;

        foreach (var service in _services.Where(x => x.IsReady))
        {
            // Ready services still missing a type, start or end are skipped without counting as a
            // failure.
            if (service.ServiceTypeId is not int typeId || service.Start is not DateTime start || service.End is not DateTime end)
                continue;

            // Without the page's bytes there is nothing to attach to the authorisation, so no line
            // is created at all and the client stays as created.
            if (_fileBytes is not { Length: > 0 } || _fileName is not { Length: > 0 })
                return "The client was created. No service line was added: the NASC page is not held to attach to its service authorisation. Add the services from their Services tab with the page attached.";

            try
            {
                // The line is created only for the first service of each type. The NASC id is set
                // because _nascBad blocked the save while it was empty during a client read.
                if (!lines.TryGetValue(typeId, out var lineId))
                {
                    lineId = await Api.CreateServiceLineAsync(new CreateServiceLineRequest
                    {
                        ServiceClientId = clientId,
                        ServiceTypeId = typeId,
                        NascId = _nascId!.Value,
                        NascCoordinator = _page?.Source.ServiceCoordinator,
                        ReferralDate = ParseDate(_referral),
                    });
                    lines[typeId] = lineId;
                }

                // The received date falls back to the service's own start when the page has no
                // issued date. Missing hours and allocation are sent as zero, and a purchase order
                // is trimmed or left null.
                var documentId = await Api.CreateServiceDocumentAsync(new CreateServiceDocumentRequest
                {
                    ServiceLineId = lineId,
                    DocumentType = ServiceDocumentType.ServiceAuthorisation,
                    StartDate = start,
                    EndDate = end,
                    ReceivedDate = (_page?.Source.IssuedDate).GetValueOrDefault(start),
                    EffectiveDate = start,
                    WeeklyHours = AuthorisationPageRules.WeeklyHoursOf(service.Line.Source).GetValueOrDefault(),
                    AnnualAllocation = AuthorisationPageRules.AnnualAllocationOf(service.Line.Source).GetValueOrDefault(),
                    PurchaseOrderNumber = _page?.Source.PurchaseOrderNumber is { Length: > 0 } order ? order.Trim() : null,
                });

                // If the upload fails, the document just created would sit without its page, so
                // the handler below tries to delete it before reporting.
                try
                {
                    using (Continuation.Begin())
                    {
                        await Api.UploadDocumentAsync("ServiceDocument", documentId.ToString(), "ServiceAuthorisation", _fileName, "application/pdf", _fileBytes);
                    }
                }
                catch (Exception uploadFailure)
                {
                    // When the delete succeeds, the original upload failure is thrown on to the
                    // outer catch below. When the delete also fails, the dedicated "left without
                    // its page" message is returned instead.
                    try
                    {
                        using (Continuation.Begin())
                        {
                            await Api.DeleteServiceDocumentAsync(documentId);
                        }
                    }
                    catch (Exception deleteFailure)
                    {
                        // Either failure may have reached the server, so SaveAsync reports the
                        // outcome as uncertain if either one says so.
                        _followUpMayHaveLanded = uploadFailure.MayHaveLanded() || deleteFailure.MayHaveLanded();
                        return AuthorisationPageRules.LeftWithoutItsPage(CreatedSoFar(), service.Heading, uploadFailure, deleteFailure);
                    }
                    throw;
                }

                // Counts documents written, which CreatedSoFar reports against the number of ready
                // services.
                written++;
            }
            catch (Exception ex)
            {
                // The first failed step ends the loop. When it may have landed, the user is told
                // to check the Services tab before adding anything, so nothing is created twice.
                var created = CreatedSoFar();
                _followUpMayHaveLanded = ex.MayHaveLanded();
                return ex.MayHaveLanded()
                    ? $"{created} {service.Heading} may have been added: {ex.ToClause()} "
                        + $"Look at their Services tab{ex.LookWhen()} before adding it or the rest — the record is there."
                    : $"{created} {service.Heading} failed: {ex.ToClause()} "
                        + "Add the rest from their Services tab — the record is there.";
            }
        }

        return null;

        // With 3 ready services and 1 written, this reads "The client was created with 1 of 3
        // service lines." With none written, it says no service line was.
        string CreatedSoFar() => written == 0
            ? "The client was created and no service line was."
            : $"The client was created with {written} of {_services.Count(x => x.IsReady)} service lines.";
    }

    /// <summary>
    /// Returns null when the invitation's form is linked to the new person, and otherwise a reason
    /// without a trailing full stop, because SaveAsync puts it inside parentheses.
    /// </summary>
    private async Task<string?> LinkPayrollFormAsync(int invitationId, int personId)
    {
        try
        {
            var result = await Api.LinkNewStaffAsync(invitationId, personId);
            // A null result, or a refusal with no message, gets a fixed reason so the sentence
            // still reads.
            if (result is null || !result.Ok)
                return result?.Message is { Length: > 0 } message ? message.TrimEnd('.') : "the server did not say why";
            return null;
        }
        catch (Exception ex)
        {
            return ex.ToUserMessage().TrimEnd('.');
        }
    }

    /// <summary>
    /// Writes what the payroll form holds beyond the create request (<see cref="PayrollFormRead.Behind"/>)
    /// onto the new staff member, and files the form where the reader may file HR paperwork.
    /// Null when it all landed; otherwise what did not, for the drawer to say.
    /// </summary>
    private async Task<string?> WritePayrollFormAsync(int personId, PayrollFormRead read)
    {
        // Each failure sentence starts from this, so the user always learns the record itself
        // exists.
        var created = _first.Trim() + " " + _last.Trim() + " was created";
        try
        {
            // The update is built from the record as it now stands, so fields the form does not
            // carry go back unchanged.
            var user = await Api.GetUserByIdAsync(personId)
                ?? throw new InvalidOperationException("the new record could not be read back");
            // BuildBaseline turns the fetched user into an update request. Only the values the
            // form actually holds are set over it.
            var update = global::EvtaRel.UI.Profile.Edit.ProfileEditor.BuildBaseline(user);
            var form = read.Form;
            if (form.Email is { Length: > 0 } email) update.Email = email.Trim();
            if (form.HomePhone is { Length: > 0 } home) update.HomePhone = home.Trim();
            if (PayrollFormRead.ImmigrationStatusOf(form.ResidencyStatus) is { } status) update.ImmigrationStatus = status;
            // The licence number and expiry are written only when the licence type is recognised.
            // The number is written only when it looks like a licence number, and the expiry is
            // copied even when it is null.
            if (PayrollFormRead.LicenceTypeOf(form.LicenceType) is { } licence)
            {
                update.DriversLicenceType = licence;
                if (PayrollFormRules.LooksLikeALicenceNumber(form.LicenceNumber)) update.DriversLicenceNumber = form.LicenceNumber!.Trim();
                update.DriversLicenceExpiry = form.LicenceExpiry;
            }
            // Tax codes are stored trimmed and upper-cased.
            if (form.TaxCode is { Length: > 0 } code) update.TaxCode = code.Trim().ToUpperInvariant();
            if (form.AccountNumber is { Length: > 0 } account) update.BankAccountNumber = account.Trim();
            // Ethnicity and language ids are those Compose matched against the loaded lists. Empty
            // lists leave the record's existing values alone.
            if (read.EthnicityIds.Count > 0) update.EthnicityIds = [.. read.EthnicityIds];
            if (read.LanguageIds.Count > 0) update.LanguageIds = [.. read.LanguageIds];
            await Api.UpdateUserAsync(personId, update);
        }
        catch (Exception ex)
        {
            return created + ", but the rest of their payroll form was not written to it (" + Why(ex) + ").";
        }
        // The PDF is filed only when the read put a Documents card among the values behind the
        // form, and bytes are held. A form taken from an invitation has no bytes and is never
        // filed here.
        if (!read.Behind.Any(b => b.Card == "Documents") || _fileBytes is null) return null;
        try
        {
            // Filed against the user under the payroll form credential slot, with a default name
            // when the file name is unknown.
            await Api.UploadDocumentAsync("User", personId.ToString(), Raldalio.Client.Profile.HrCredentialFiles.PayrollForm, _fileName ?? "Payroll information form.pdf", "application/pdf", _fileBytes);
            return null;
        }
        catch (Exception ex)
        {
            return created + " with their payroll form's values, but the form itself was not filed (" + Why(ex) + ").";
        }
    }

    /// <summary>
    /// Connectivity failures supply their own short clause. Other exceptions use the general user
    /// message.
    /// </summary>
    private static string Why(Exception ex) =>
        ex is ConnectivityException connectivity ? connectivity.Clause : ex.ToUserMessage();

    /// <summary>
    /// Keeps the non-empty sentences and joins them with single spaces. Join(null, "A.", "") gives
    /// "A.", and all-empty input gives null.
    /// </summary>
    private static string? Join(params string?[] sentences)
    {
        var kept = sentences.Where(s => s is { Length: > 0 }).ToList();
        return kept.Count == 0 ? null : string.Join(" ", kept);
    }

    /// <summary>
    /// Called by each date field with whether its text parsed. A key stays in _unreadDates from a
    /// failed report until a successful one.
    /// </summary>
    private void DateValidity(string key, bool ok)
    {
        if (ok)
        {
            _unreadDates.Remove(key);
            return;
        }
        _unreadDates.Add(key);
    }

    /// <summary>
    /// Blank or unreadable text gives null. The prefills write "yyyy-MM-dd", which the invariant
    /// culture reads.
    /// </summary>
    private static DateTime? ParseDate(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;

    /// <summary>
    /// Builds the home address from the geocoded place, or returns null with no place. SaveAsync is
    /// only reached with a place, because the address is required.
    /// </summary>
    private MeetingPlaceRequest? HomeAddress()
    {
        if (_place is null) return null;

        // Region and district are matched by name, ignoring case, against the lists loaded on
        // open. A name that matches nothing, or lists that did not load, send a null id.
        var regionId = _regions.FirstOrDefault(r => string.Equals(r.Name, _place.Region, StringComparison.OrdinalIgnoreCase))?.Id;
        var districtId = _districts.FirstOrDefault(d => string.Equals(d.Name, _place.District, StringComparison.OrdinalIgnoreCase))?.Id;

        return new MeetingPlaceRequest
        {
            AddressType = MeetingPlaceAddressType.Home,
            IsDefault = true,
            Name = "Home",
            AddressLine1 = _place.AddressLine1,
            Suburb = _place.Suburb,
            City = _place.City,
            PostCode = _place.PostCode,
            RegionId = regionId,
            DistrictId = districtId,
            Latitude = _place.Latitude,
            Longitude = _place.Longitude,
        };
    }

    /// <summary>
    /// Lays out the drawer: the scrim, the dialog with header and body, the footer with Cancel and
    /// Create, and the discard confirmation. data-open and data-confirm on the wrapper switch
    /// between these visually, so all of them stay in the tree while the drawer is closed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dwrap");
        __builder.AddAttribute(2, "data-open", Open ? "1" : "0");
        __builder.AddAttribute(3, "data-confirm", _confirming ? "1" : "0");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "dscrim");
        // Clicking outside the dialog goes through the same close request as Escape, so a dirty
        // drawer asks before closing.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(RequestClose)));
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n\r\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "drw");
        // The dialog widens while a file is applied, to make room for the file bars and service
        // cards.
        __builder.AddAttribute(10, "data-wide", Reading ? "1" : "0");
        __builder.AddAttribute(11, "role", "dialog");
        __builder.AddAttribute(12, "aria-modal", "true");
        __builder.AddAttribute(13, "aria-label", "Add a person");
        __builder.AddAttribute(14, "data-own-keys", "save");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(15, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>)(OnKeyDown)));
        // Keydown is stopped at the dialog, so Escape and Ctrl+S handled here do not also reach
        // handlers further out.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 16, "onkeydown", true);
        __builder.AddAttribute(17, "tabindex", "-1");
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "class", "dhead");
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "dhead-t");
        __builder.AddMarkupContent(22, "<span class=\"dhead-k\">New record</span>\r\n                ");
        __builder.OpenElement(23, "span");
        __builder.AddAttribute(24, "class", "dhead-n");
        __builder.AddContent(25, IsClient ? "Add a client" : "Add a staff member");
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\r\n                ");
        __builder.AddMarkupContent(27, "<span class=\"dhead-s\">The rest can be added once the record exists.</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\r\n            ");
        __builder.OpenElement(29, "button");
        __builder.AddAttribute(30, "class", "dhead-x");
        __builder.AddAttribute(31, "type", "button");
        __builder.AddAttribute(32, "title", "Close");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(33, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(RequestClose)));
        __builder.AddMarkupContent(34, "✕");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\r\n\r\n        ");
        __builder.OpenElement(36, "div");
        __builder.AddAttribute(37, "class", "dbody");
        __builder.AddAttribute(38, "data-flow", Open ? (IsClient ? "add-client" : "add-staff-member") : null);
        // The client and staff switch appears only when the caller allows both kinds. Flipping it
        // goes through PickKind, which clears any read file.
        if (Kinds.Count > 1)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsSegment>(39);
            __builder.AddComponentParameter(40, "On", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>((bool?)(IsClient)));
            __builder.AddComponentParameter(41, "OnChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ((bool v) => {
                    PickKind(v ? "client" : "staff");
                    return;
                }))));
            __builder.AddComponentParameter(42, "OnLabel", (string)("Client"));
            __builder.AddComponentParameter(43, "OffLabel", (string)("Staff"));
            __builder.AddComponentParameter(44, "AriaLabel", (string)("Adding a"));
            __builder.AddComponentParameter(45, "Fill", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)(true)));
            __builder.CloseComponent();
        }
        // Exactly one file area shows at a time: the drop panel, the reading bar, the read bar,
        // the duplicate bar or the unreadable bar, chosen in that order from _import.
        if (ShowDropPanel)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsFileDrop>(46);
            __builder.AddComponentParameter(47, "Class", (string)("idrop"));
            __builder.AddComponentParameter(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(49, "span");
                __builder2.AddAttribute(50, "class", "idrop-t");
                __builder2.AddContent(51, IsClient
                           ? "Add from a NASC service authorisation"
                           : "Add from a payroll information form");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(52, "\r\n                    ");
                __builder2.OpenElement(53, "span");
                __builder2.AddAttribute(54, "class", "idrop-p");
                __builder2.AddContent(55, IsClient
                           ? "The page names the client and every service allocated to them. Reading it fills this form and brings the service lines with it, all created on one press."
                           : "The form the new hire fills in. Reading it fills the fields below and puts the rest of their half of the record — tax, licence, next of kin, documents — on the record when you create them.");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(56, "\r\n                    ");
                __builder2.OpenElement(57, "span");
                __builder2.AddAttribute(58, "class", "idrop-a");
                __builder2.OpenElement(59, "label");
                __builder2.AddAttribute(60, "class", "ibtn");
                __builder2.AddContent(61, "Choose a file");
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(62);
                // Only the PDF filter is set on the picker. OnFilePickedAsync does the real
                // checks.
                __builder2.AddComponentParameter(63, "OnChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this, OnFilePickedAsync)));
                __builder2.AddComponentParameter(64, "accept", (string)(".pdf"));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(65, "\r\n                        ");
                __builder2.AddMarkupContent(66, "<span class=\"idrop-h\">or fill it in by hand — the form works either way</span>");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_import == ImportPhase.Reading)
        {
            // Shown between the render forced in OnFilePickedAsync and the end of the parse.
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "ibar");
            __builder.OpenElement(69, "span");
            __builder.AddAttribute(70, "class", "ibar-t");
            __builder.OpenElement(71, "span");
            __builder.AddAttribute(72, "class", "ibar-n");
            __builder.AddContent(73, _fileName);
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "<span class=\"ibar-s\">Reading the file…</span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Reading)
        {
            // After a successful read: the file name, its summary, and Start again, which calls
            // ClearFile and empties the fields the file filled.
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "ibar");
            __builder.OpenElement(77, "span");
            __builder.AddAttribute(78, "class", "ibar-t");
            __builder.OpenElement(79, "span");
            __builder.AddAttribute(80, "class", "ibar-n");
            __builder.AddContent(81, _fileName);
            __builder.CloseElement();
            __builder.AddMarkupContent(82, "\r\n                        ");
            __builder.OpenElement(83, "span");
            __builder.AddAttribute(84, "class", "ibar-s");
            __builder.AddContent(85, _fileSummary);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(86, "\r\n                    ");
            __builder.OpenElement(87, "button");
            __builder.AddAttribute(88, "type", "button");
            __builder.AddAttribute(89, "class", "ilink");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(90, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(ClearFile)));
            __builder.AddContent(91, "Start again");
            __builder.CloseElement();
            __builder.CloseElement();
            // Appears only for a payroll form whose IRD number already belongs to a payee. It
            // warns but does not block creation.
            if (_payeeWarning != null)
            {
                __builder.OpenElement(92, "div");
                __builder.AddAttribute(93, "class", "ibar");
                __builder.AddAttribute(94, "data-t", "warn");
                __builder.OpenElement(95, "span");
                __builder.AddAttribute(96, "class", "ibar-t");
                __builder.AddMarkupContent(97, "<span class=\"ibar-n\">Already a payee with this IRD number</span>\r\n                            ");
                __builder.OpenElement(98, "span");
                __builder.AddAttribute(99, "class", "ibar-s");
                __builder.AddContent(100, _payeeWarning);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(101, "span");
            __builder.AddAttribute(102, "class", "ihint");
            __builder.AddContent(103, _notInFile);
            __builder.CloseElement();
            // The second hint is drawn only when something on the file was left out.
            if (_notBroughtIn != null)
            {
                __builder.OpenElement(104, "span");
                __builder.AddAttribute(105, "class", "ihint");
                __builder.AddContent(106, _notBroughtIn);
                __builder.CloseElement();
            }
        }
        else if (_import == ImportPhase.Duplicate)
        {
            __builder.OpenElement(107, "div");
            __builder.AddAttribute(108, "class", "ibar");
            // A returning client gets the warn tone, because there is a way forward with the file.
            // Any other duplicate or refusal is bad.
            __builder.AddAttribute(109, "data-t", _returningHolder is null ? "bad" : "warn");
            __builder.OpenElement(110, "span");
            __builder.AddAttribute(111, "class", "ibar-t");
            __builder.OpenElement(112, "span");
            __builder.AddAttribute(113, "class", "ibar-n");
            __builder.AddContent(114, _duplicateTitle);
            __builder.CloseElement();
            __builder.AddMarkupContent(115, "\r\n                        ");
            __builder.OpenElement(116, "span");
            __builder.AddAttribute(117, "class", "ibar-s");
            __builder.AddContent(118, _duplicateBody);
            __builder.CloseElement();
            __builder.AddMarkupContent(119, "\r\n                        ");
            __builder.OpenElement(120, "span");
            __builder.AddAttribute(121, "class", "idrop-a");
            {
                NhiHolderDto? returning = _returningHolder;
                // A returning client's button carries the file to their new referral. Otherwise
                // the button opens the existing record, and with no holder it shows no open button
                // at all.
                if (returning is not null)
                {
                    __builder.OpenElement(122, "button");
                    __builder.AddAttribute(123, "type", "button");
                    __builder.AddAttribute(124, "class", "ilink");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(125, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Func<global::System.Threading.Tasks.Task>)(CarryFileToReturnAsync)));
                    __builder.AddContent(126, "Open ");
                    __builder.AddContent(127, returning.Name);
                    __builder.AddMarkupContent(128, " · New referral");
                    __builder.CloseElement();
                }
                else if (_duplicate is not null)
                {
                    __builder.OpenElement(129, "button");
                    __builder.AddAttribute(130, "type", "button");
                    __builder.AddAttribute(131, "class", "ilink");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(132, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Func<global::System.Threading.Tasks.Task>)(OpenDuplicateAsync)));
                    __builder.AddContent(133, CreateClientPageRules.DuplicateOpenLabel(_duplicate.DisplayName));
                    __builder.CloseElement();
                }
            }
            // Start again is always offered, so the user can drop the file and type the person in
            // by hand.
            __builder.OpenElement(134, "button");
            __builder.AddAttribute(135, "type", "button");
            __builder.AddAttribute(136, "class", "ilink");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(137, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(ClearFile)));
            __builder.AddContent(138, "Start again");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_import == ImportPhase.Unreadable)
        {
            // Shows the size, read or parse reason built in OnFilePickedAsync or
            // ApplyPayrollFormAsync.
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "ibar");
            __builder.AddAttribute(141, "data-t", "bad");
            __builder.OpenElement(142, "span");
            __builder.AddAttribute(143, "class", "ibar-t");
            __builder.OpenElement(144, "span");
            __builder.AddAttribute(145, "class", "ibar-n");
            __builder.AddContent(146, _fileName);
            __builder.CloseElement();
            __builder.AddMarkupContent(147, "\r\n                        ");
            __builder.OpenElement(148, "span");
            __builder.AddAttribute(149, "class", "ibar-s");
            __builder.AddContent(150, _unreadableBody);
            __builder.CloseElement();
            __builder.AddMarkupContent(151, "\r\n                        ");
            __builder.OpenElement(152, "span");
            __builder.AddAttribute(153, "class", "idrop-a");
            __builder.OpenElement(154, "button");
            __builder.AddAttribute(155, "type", "button");
            __builder.AddAttribute(156, "class", "ilink");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(157, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(ClearFile)));
            __builder.AddContent(158, "Start again");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(159, "<div class=\"dgroup\"><span>Name</span></div>\r\n\r\n            ");
        __builder.OpenElement(160, "label");
        __builder.AddAttribute(161, "class", "dfield half");
        __builder.AddAttribute(162, "data-bad", Bad(_firstBad));
        __builder.AddMarkupContent(163, "<span class=\"dlab\"><span>First name</span><span>Required</span></span>\r\n                ");
        __builder.OpenElement(164, "input");
        __builder.AddAttribute(165, "type", "text");
        __builder.AddAttribute(166, "value", _first);
        // Text inputs update on every keystroke through Set, while the touched mark waits for
        // blur, so errors do not appear while the user is still typing.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(167, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _first, e);
            return;
        })));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(168, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)(this), (global::System.Action)(() => {
            Touch("first");
            return;
        })));
        // Keeps the element so OnAfterRenderAsync can focus the first name when the drawer opens.
        __builder.AddElementReferenceCapture(169, (__value) => {
            _firstInput = __value;
        });
        __builder.CloseElement();
        if (_firstBad)
        {
            __builder.AddMarkupContent(170, "<span class=\"dbad\">First name is required.</span>");
        }
        // The tag follows FromFile, so it disappears as soon as the value differs from what the
        // file gave.
        if (FromFile("first", _first))
        {
            __builder.AddMarkupContent(171, "<span class=\"dtag\">From the file</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(172, "\r\n\r\n            ");
        __builder.OpenElement(173, "label");
        __builder.AddAttribute(174, "class", "dfield half");
        __builder.AddAttribute(175, "data-bad", Bad(_lastBad));
        __builder.AddMarkupContent(176, "<span class=\"dlab\"><span>Last name</span><span>Required</span></span>\r\n                ");
        __builder.OpenElement(177, "input");
        __builder.AddAttribute(178, "type", "text");
        __builder.AddAttribute(179, "value", _last);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(180, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _last, e);
            return;
        })));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(181, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)(this), (global::System.Action)(() => {
            Touch("last");
            return;
        })));
        __builder.CloseElement();
        if (_lastBad)
        {
            __builder.AddMarkupContent(182, "<span class=\"dbad\">Last name is required.</span>");
        }
        if (FromFile("last", _last))
        {
            __builder.OpenElement(183, "span");
            __builder.AddAttribute(184, "class", "dtag");
            // The last name's tag may explain a name split, as set by ApplyPrefill.
            __builder.AddContent(185, _lastTag);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(186, "\r\n\r\n            ");
        __builder.OpenElement(187, "label");
        __builder.AddAttribute(188, "class", "dfield half");
        __builder.AddMarkupContent(189, "<span class=\"dlab\"><span>Title</span></span>\r\n                ");
        __builder.OpenElement(190, "select");
        __builder.AddAttribute(191, "value", _title);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(192, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _title, e);
            return;
        })));
        __builder.OpenElement(193, "option");
        // The empty value stands for "Not stated", and SaveAsync then sends no title.
        __builder.AddAttribute(194, "value");
        __builder.AddContent(195, "Not stated");
        __builder.CloseElement();
        foreach (var title in Enum.GetValues<Title>())
        {
            __builder.OpenElement(196, "option");
            __builder.AddAttribute(197, "value", title);
            __builder.AddContent(198, title);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (FromFile("title", _title))
        {
            __builder.AddMarkupContent(199, "<span class=\"dtag\">From the file</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(200, "\r\n\r\n            ");
        __builder.OpenElement(201, "label");
        __builder.AddAttribute(202, "class", "dfield half");
        __builder.AddMarkupContent(203, "<span class=\"dlab\"><span>Gender</span></span>\r\n                ");
        __builder.OpenElement(204, "select");
        __builder.AddAttribute(205, "value", _gender);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(206, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _gender, e);
            return;
        })));
        // Every Gender value is listed by its enum name, which is what SaveAsync parses, and shown
        // through GenderLabel.
        foreach (var gender in Enum.GetValues<Gender>())
        {
            __builder.OpenElement(207, "option");
            __builder.AddAttribute(208, "value", gender);
            __builder.AddContent(209, GenderLabel(gender));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(210, "\r\n\r\n            ");
        __builder.AddMarkupContent(211, "<div class=\"dgroup\"><span>Identifier</span></div>");
        // Clients are identified by NHI. Staff instead see the Alpha ID preview built from their
        // name.
        if (IsClient)
        {
            __builder.OpenElement(212, "label");
            __builder.AddAttribute(213, "class", "dfield half");
            __builder.AddAttribute(214, "data-bad", Bad(_nhiBad || _nhiShape));
            __builder.AddMarkupContent(215, "<span class=\"dlab\"><span>NHI</span><span>Required</span></span>\r\n                    ");
            __builder.OpenElement(216, "input");
            __builder.AddAttribute(217, "type", "text");
            __builder.AddAttribute(218, "value", _nhi);
            __builder.AddAttribute(219, "placeholder", "ABC1234");
            // This input is async because each keystroke may start the NHI holder lookup.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(220, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Func<Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>)(OnNhiInput)));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(221, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)(this), (global::System.Action)(() => {
                Touch("nhi");
                return;
            })));
            __builder.CloseElement();
            // An empty NHI shows the required message. A filled but malformed one shows the shape
            // message, and only one of the two appears.
            if (_nhiBad)
            {
                __builder.AddMarkupContent(222, "<span class=\"dbad\">An NHI is required.</span>");
            }
            else if (_nhiShape)
            {
                __builder.AddMarkupContent(223, "<span class=\"dbad\">An NHI is three letters then four digits, or three letters, two digits and two letters.</span>");
            }
            if (FromFile("nhi", _nhi))
            {
                __builder.AddMarkupContent(224, "<span class=\"dtag\">From the file</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(225, "<span class=\"dhint\">The check character is verified when the record is created.</span>");
            {
                // The held-NHI bar takes priority over the check-failure bar. Both read state set
                // by CheckNhiAsync.
                var held = _nhiHolder;
                if (held is not null)
                {
                    __builder.OpenElement(226, "div");
                    __builder.AddAttribute(227, "class", "ibar");
                    // A past client is a warning with a way forward. A current holder is bad,
                    // because the same person must not be created twice.
                    __builder.AddAttribute(228, "data-t", held.IsPast ? "warn" : "bad");
                    __builder.AddAttribute(229, "role", "status");
                    __builder.AddAttribute(230, "aria-live", "polite");
                    __builder.OpenElement(231, "span");
                    __builder.AddAttribute(232, "class", "ibar-t");
                    __builder.OpenElement(233, "span");
                    __builder.AddAttribute(234, "class", "ibar-n");
                    __builder.AddContent(235, NhiHeldTitle(held));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(236, "\r\n                            ");
                    __builder.OpenElement(237, "span");
                    __builder.AddAttribute(238, "class", "ibar-s");
                    __builder.AddContent(239, NhiHeldBody(held));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(240, "\r\n                            ");
                    __builder.OpenElement(241, "span");
                    __builder.AddAttribute(242, "class", "idrop-a");
                    __builder.OpenElement(243, "button");
                    __builder.AddAttribute(244, "type", "button");
                    __builder.AddAttribute(245, "class", "ilink");
                    // The closure captures this render's holder, so the click opens the record
                    // that was on screen.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(246, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Func<global::System.Threading.Tasks.Task>)(() => OpenNhiHolderAsync(held))));
                    __builder.AddContent(247, held.IsPast ? "Open " + held.Name + " · New referral" : "Open " + held.Name);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (_nhiCheckFailure is not null)
                {
                    __builder.OpenElement(248, "div");
                    __builder.AddAttribute(249, "class", "ibar");
                    __builder.AddAttribute(250, "data-t", "bad");
                    __builder.AddAttribute(251, "role", "status");
                    __builder.AddAttribute(252, "aria-live", "polite");
                    __builder.OpenElement(253, "span");
                    __builder.AddAttribute(254, "class", "ibar-t");
                    __builder.AddMarkupContent(255, "<span class=\"ibar-n\">The NHI could not be checked</span>\r\n                            ");
                    __builder.OpenElement(256, "span");
                    __builder.AddAttribute(257, "class", "ibar-s");
                    __builder.AddContent(258, _nhiCheckFailure);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
        }
        else
        {
            __builder.OpenElement(259, "label");
            __builder.AddAttribute(260, "class", "dfield half");
            __builder.AddMarkupContent(261, "<span class=\"dlab\"><span>Alpha ID</span><span>Derived</span></span>\r\n                    ");
            __builder.OpenElement(262, "span");
            __builder.AddAttribute(263, "class", "dlocked");
            // Shows the stem AlphaCodeRules builds from the two name fields as they are typed.
            __builder.AddContent(264, AlphaPreview() ?? "From the name");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(265, "<span class=\"dhint\">\r\n                    Built from the name — three letters of the last name, then the first name to\r\n                    four — and made unique on creation: if that code is taken, a number goes on the\r\n                    end. Payroll and timesheets key off it.\r\n                </span>");
        }
        __builder.OpenElement(266, "label");
        __builder.AddAttribute(267, "class", "dfield half");
        __builder.OpenElement(268, "span");
        __builder.AddAttribute(269, "class", "dlab");
        __builder.AddMarkupContent(270, "<span>Date of birth</span>");
        __builder.OpenElement(271, "span");
        // Only the label changes with kind here. The date field gets IsClient as a parameter, and
        // _dobBad enforces the rule.
        __builder.AddContent(272, IsClient ? "Required" : "Optional");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(273, "\r\n                ");
        // The date field reports changes through Set, its blur through Touch, and whether its text
        // parsed through DateValidity. Any unread date keeps Create disabled.
        __Blazor.EvtaRel.UI.People.AddPersonDrawer.TypeInference.CreateDsDateField_0<string>(__builder, 274, 275, IsClient, 276, true, 277, _dob, 278, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _dob, e);
            return;
        })), 279, Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (global::System.Action)(() => {
            Touch("dob");
            return;
        })), 280, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ((bool ok) => {
            DateValidity("dob", ok);
            return;
        })));
        if (_dobBad)
        {
            __builder.AddMarkupContent(281, "<span class=\"dbad\">A date of birth is required for a client.</span>");
        }
        if (FromFile("dob", _dob))
        {
            __builder.AddMarkupContent(282, "<span class=\"dtag\">From the file</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(283, "\r\n\r\n            ");
        __builder.AddMarkupContent(284, "<div class=\"dgroup\"><span>Contact</span></div>\r\n\r\n            ");
        __builder.OpenElement(285, "label");
        __builder.AddAttribute(286, "class", "dfield half");
        __builder.AddMarkupContent(287, "<span class=\"dlab\"><span>Mobile</span><span>Optional</span></span>\r\n                ");
        __builder.OpenElement(288, "input");
        __builder.AddAttribute(289, "type", "text");
        __builder.AddAttribute(290, "value", _mobile);
        __builder.AddAttribute(291, "placeholder", "021 000 0000");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(292, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _mobile, e);
            return;
        })));
        __builder.CloseElement();
        if (FromFile("mobile", _mobile))
        {
            __builder.AddMarkupContent(293, "<span class=\"dtag\">From the file</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(294, "\r\n\r\n            ");
        __builder.OpenElement(295, "label");
        __builder.AddAttribute(296, "class", "dfield half");
        // The same field holds a client's personal email or a staff member's work email. The
        // label, required state and error text follow the kind.
        __builder.AddAttribute(297, "data-bad", Bad(_emailBad || _emailShape));
        __builder.OpenElement(298, "span");
        __builder.AddAttribute(299, "class", "dlab");
        __builder.OpenElement(300, "span");
        __builder.AddContent(301, IsClient ? "Email" : "Work email");
        __builder.CloseElement();
        __builder.OpenElement(302, "span");
        __builder.AddContent(303, IsClient ? "Optional" : "Required");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(304, "\r\n                ");
        __builder.OpenElement(305, "input");
        __builder.AddAttribute(306, "type", "text");
        __builder.AddAttribute(307, "value", _email);
        __builder.AddAttribute(308, "placeholder", "name@example.com");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(309, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
            Set(ref _email, e);
            return;
        })));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(310, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)(this), (global::System.Action)(() => {
            Touch("email");
            return;
        })));
        __builder.CloseElement();
        if (_emailBad)
        {
            __builder.AddMarkupContent(311, "<span class=\"dbad\">A work email is required for staff.</span>");
        }
        else if (_emailShape)
        {
            __builder.AddMarkupContent(312, "<span class=\"dbad\">That does not look like an email address.</span>");
        }
        __builder.CloseElement();
        // Offered only for staff with no file applied. PayrollFormOffer gets the typed name and
        // email, and hands back a waiting form and its invitation id through UsePendingFormAsync.
        if (!IsClient && _import == ImportPhase.None)
        {
            __builder.OpenComponent<EvtaRel.UI.People.PayrollFormOffer>(313);
            __builder.AddComponentParameter(314, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(($"{_first} {_last}").Trim())));
            __builder.AddComponentParameter(315, "Email", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(_email)));
            __builder.AddComponentParameter(316, "OnUse", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<(Raldalio.Client.Import.PayrollFormPdf Form, int InvitationId)>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(Raldalio.Client.Import.PayrollFormPdf Form, int InvitationId)>((object)(this), (global::System.Func<(Raldalio.Client.Import.PayrollFormPdf Form, int InvitationId), global::System.Threading.Tasks.Task>)(UsePendingFormAsync))));
            __builder.CloseComponent();
        }
        if (IsClient)
        {
            __builder.AddMarkupContent(317, "<span class=\"dhint\">A client is a service recipient, not an account holder, and often has no email of their own.</span>");
        }
        else if (Reading)
        {
            // When the payroll form gave an email, this hint explains that it is saved as the
            // personal email by WritePayrollFormAsync, while the work email here stays as typed.
            var em = _staff?.Form.Email;
            if (em is { Length: > 0 })
            {
                __builder.OpenElement(318, "span");
                __builder.AddAttribute(319, "class", "dhint");
                __builder.AddContent(320, "The email on the form is the candidate's own, so it goes on the record as a personal email. Work email is the address you issue — it stays empty here.");
                __builder.CloseElement();
            }
        }
        __builder.AddMarkupContent(321, "<div class=\"dgroup\"><span>Placement</span>\r\n                <span>The role decides what kind of record this is; the team decides who can see it.</span></div>\r\n\r\n            ");
        __builder.OpenElement(322, "label");
        __builder.AddAttribute(323, "class", "dfield half");
        __builder.AddAttribute(324, "data-bad", Bad(_roleBad));
        __builder.AddMarkupContent(325, "<span class=\"dlab\"><span>Role</span><span>Required</span></span>\r\n                ");
        __builder.OpenElement(326, "select");
        // A null role renders as the empty placeholder value, which matches the "Choose a role"
        // option.
        __builder.AddAttribute(327, "value", (object?)_roleId?.ToString() ?? "");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(328, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)(OnRoleChanged)));
        __builder.OpenElement(329, "option");
        __builder.AddAttribute(330, "value");
        __builder.AddContent(331, "Choose a role");
        __builder.CloseElement();
        // Only roles allowed for the current kind are offered, so switching kind clears the role
        // in PickKind.
        foreach (var role in RolesForKind())
        {
            __builder.OpenElement(332, "option");
            __builder.AddAttribute(333, "value", role.Id);
            __builder.AddContent(334, role.RoleName);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (_roleBad)
        {
            __builder.AddMarkupContent(335, "<span class=\"dbad\">A role is required.</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(336, "\r\n\r\n            ");
        __builder.OpenElement(337, "label");
        __builder.AddAttribute(338, "class", "dfield half");
        __builder.AddAttribute(339, "data-bad", Bad(_teamBad));
        __builder.AddMarkupContent(340, "<span class=\"dlab\"><span>Primary team</span><span>Required</span></span>\r\n                ");
        __builder.OpenElement(341, "select");
        __builder.AddAttribute(342, "value", (object?)_teamId?.ToString() ?? "");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(343, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)(OnTeamChanged)));
        __builder.OpenElement(344, "option");
        __builder.AddAttribute(345, "value");
        __builder.AddContent(346, "Choose a team");
        __builder.CloseElement();
        foreach (var team in _teams)
        {
            __builder.OpenElement(347, "option");
            __builder.AddAttribute(348, "value", team.Id);
            __builder.AddContent(349, team.Name);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (_teamBad)
        {
            __builder.AddMarkupContent(350, "<span class=\"dbad\">A primary team is required.</span>");
        }
        __builder.CloseElement();
        // Staff need a start date. The hint under it is replaced by the error once the empty field
        // has been touched.
        if (!IsClient)
        {
            __builder.OpenElement(351, "label");
            __builder.AddAttribute(352, "class", "dfield half");
            __builder.AddAttribute(353, "data-bad", Bad(_startBad));
            __builder.AddMarkupContent(354, "<span class=\"dlab\"><span>Start date</span><span>Required</span></span>\r\n                    ");
            __Blazor.EvtaRel.UI.People.AddPersonDrawer.TypeInference.CreateDsDateField_1<string>(__builder, 355, 356, true, 357, _start, 358, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
                Set(ref _start, e);
                return;
            })), 359, Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (global::System.Action)(() => {
                Touch("start");
                return;
            })), 360, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ((bool ok) => {
                DateValidity("start", ok);
                return;
            })));
            if (_startBad)
            {
                __builder.AddMarkupContent(361, "<span class=\"dbad\">A start date is required for staff.</span>");
            }
            else
            {
                __builder.AddMarkupContent(362, "<span class=\"dhint\">Their first day. A date in the future is fine — somebody who has not started yet is still on the record.</span>");
            }
            __builder.CloseElement();
        }
        // The load error from OnParametersSetAsync shows here, under the selects it left empty.
        if (_lookupFailure is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(363);
            __builder.AddComponentParameter(364, "Title", (string)("Roles and teams did not load"));
            __builder.AddComponentParameter(365, "Message", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(_lookupFailure)));
            __builder.CloseComponent();
        }
        __builder.AddMarkupContent(366, "<div class=\"dgroup\"><span>Home address</span>\r\n                <span>Required. It is the only thing the roster reads to resolve where someone lives.</span></div>\r\n\r\n            ");
        __builder.OpenElement(367, "div");
        __builder.AddAttribute(368, "class", "dsug");
        __builder.OpenElement(369, "span");
        __builder.AddAttribute(370, "class", "dlab");
        __builder.AddMarkupContent(371, "<span>Find an address</span>");
        __builder.OpenElement(372, "span");
        // The required marker appears only once the address has been touched and no place is
        // chosen.
        __builder.AddContent(373, _addressBad ? "Required" : "");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(374, "\r\n                ");
        __builder.OpenElement(375, "input");
        __builder.AddAttribute(376, "type", "text");
        __builder.AddAttribute(377, "value", _address);
        __builder.AddAttribute(378, "placeholder", "Start typing an address");
        // Async because OnAddressInput waits out the debounce and the geocoder call.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(379, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Func<Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>)(OnAddressInput)));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(380, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)(this), (global::System.Action)(() => {
            Touch("address");
            return;
        })));
        __builder.CloseElement();
        // Suggestions are hidden once a place is chosen, even if the list still holds entries.
        if (_suggestions.Count > 0 && _place is null)
        {
            __builder.OpenElement(381, "div");
            __builder.AddAttribute(382, "class", "dsug-list");
            foreach (var suggestion in _suggestions)
            {
                // Each button's click closure holds its own suggestion.
                var pick = suggestion;
                __builder.OpenElement(383, "button");
                __builder.AddAttribute(384, "type", "button");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(385, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Func<global::System.Threading.Tasks.Task>)(() => PickAddressAsync(pick))));
                __builder.AddContent(386, pick.DisplayAddress);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (_addressBad)
        {
            __builder.AddMarkupContent(387, "<span class=\"dbad\">Choose the person's home address.</span>");
        }
        // For an address from the file, the tag says whether it resolved to one place or still
        // needs picking, using _place as ResolveReadAddressAsync left it.
        if (FromFile("address", _address))
        {
            __builder.OpenElement(388, "span");
            __builder.AddAttribute(389, "class", "dtag");
            __builder.AddContent(390, _place is not null
                       ? "From the file - one address matched, so the rest follows it"
                       : "From the file - no single address matched, so pick one to fill the rest");
            __builder.CloseElement();
        }
        __builder.OpenElement(391, "label");
        __builder.AddAttribute(392, "class", "dfield");
        __builder.AddMarkupContent(393, "<span class=\"dlab\"><span>Street</span></span>\r\n                ");
        __builder.OpenElement(394, "span");
        __builder.AddAttribute(395, "class", "dlocked");
        // These read-only boxes show the geocoded parts. The user changes them only by picking
        // another suggestion.
        __builder.AddContent(396, Derived(_place?.AddressLine1));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(397, "\r\n            ");
        __builder.OpenElement(398, "label");
        __builder.AddAttribute(399, "class", "dfield half");
        __builder.AddMarkupContent(400, "<span class=\"dlab\"><span>Suburb</span></span>\r\n                ");
        __builder.OpenElement(401, "span");
        __builder.AddAttribute(402, "class", "dlocked");
        __builder.AddContent(403, Derived(_place?.Suburb));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(404, "\r\n            ");
        __builder.OpenElement(405, "label");
        __builder.AddAttribute(406, "class", "dfield half");
        __builder.AddMarkupContent(407, "<span class=\"dlab\"><span>City</span></span>\r\n                ");
        __builder.OpenElement(408, "span");
        __builder.AddAttribute(409, "class", "dlocked");
        __builder.AddContent(410, Derived(_place?.City));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(411, "\r\n            ");
        __builder.OpenElement(412, "label");
        __builder.AddAttribute(413, "class", "dfield half");
        __builder.AddMarkupContent(414, "<span class=\"dlab\"><span>Postcode</span></span>\r\n                ");
        __builder.OpenElement(415, "span");
        __builder.AddAttribute(416, "class", "dlocked");
        __builder.AddContent(417, Derived(_place?.PostCode));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(418, "\r\n            ");
        __builder.OpenElement(419, "label");
        __builder.AddAttribute(420, "class", "dfield half");
        __builder.AddMarkupContent(421, "<span class=\"dlab\"><span>Region</span></span>\r\n                ");
        __builder.OpenElement(422, "span");
        __builder.AddAttribute(423, "class", "dlocked");
        __builder.AddContent(424, Derived(_place?.Region));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(425, "\r\n            ");
        __builder.OpenElement(426, "label");
        __builder.AddAttribute(427, "class", "dfield");
        __builder.AddMarkupContent(428, "<span class=\"dlab\"><span>District</span></span>\r\n                ");
        __builder.OpenElement(429, "span");
        __builder.AddAttribute(430, "class", "dlocked");
        __builder.AddContent(431, Derived(_place?.District));
        __builder.CloseElement();
        __builder.CloseElement();
        // Service cards appear only for a read client page, with the shared NASC and referral date
        // first because they apply to every line.
        if (Reading && IsClient)
        {
            __builder.OpenElement(432, "div");
            __builder.AddAttribute(433, "class", "dgroup");
            __builder.AddMarkupContent(434, "<span>Services</span>\r\n                    ");
            __builder.OpenElement(435, "span");
            __builder.AddContent(436, CreateClientPageRules.ServiceCountLabel(_services.Count));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(437, "label");
            __builder.AddAttribute(438, "class", "dfield half");
            __builder.AddAttribute(439, "data-bad", Bad(_nascBad));
            __builder.AddMarkupContent(440, "<span class=\"dlab\"><span>NASC</span><span>Required</span></span>\r\n                    ");
            __builder.OpenElement(441, "select");
            // A null NASC renders as the placeholder's empty value, and OnNascChanged turns that
            // back into null.
            __builder.AddAttribute(442, "value", (object?)_nascId?.ToString() ?? "");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(443, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)(OnNascChanged)));
            __builder.OpenElement(444, "option");
            __builder.AddAttribute(445, "value");
            __builder.AddContent(446, "Pick a NASC");
            __builder.CloseElement();
            foreach (var n in _nascs)
            {
                __builder.OpenElement(447, "option");
                __builder.AddAttribute(448, "value", n.Id);
                __builder.AddContent(449, n.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            if (_nascBad)
            {
                __builder.AddMarkupContent(450, "<span class=\"dbad\">Every new line needs its NASC.</span>");
            }
            __builder.AddMarkupContent(451, "<span class=\"dhint\">Not on the page - it names the coordinator, not the agency. Applies to every line this file creates.</span>");
            __builder.CloseElement();
            __builder.OpenElement(452, "label");
            __builder.AddAttribute(453, "class", "dfield half");
            __builder.AddAttribute(454, "data-bad", Bad(_referralBad));
            __builder.AddMarkupContent(455, "<span class=\"dlab\"><span>Referral date</span><span>Required</span></span>\r\n                    ");
            __Blazor.EvtaRel.UI.People.AddPersonDrawer.TypeInference.CreateDsDateField_2<string>(__builder, 456, 457, true, 458, _referral, 459, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
                Set(ref _referral, e);
                return;
            })), 460, Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (global::System.Action)(() => {
                Touch("referral");
                return;
            })), 461, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ((bool ok) => {
                DateValidity("referral", ok);
                return;
            })));
            if (_referralBad)
            {
                __builder.AddMarkupContent(462, "<span class=\"dbad\">Every new line needs its referral date.</span>");
            }
            __builder.AddMarkupContent(463, "<span class=\"dhint\">Not on the page. Applies to every line this file creates.</span>");
            __builder.CloseElement();
            // One card for each line read from the page. Each card's select closure holds its own
            // line.
            foreach (var line in _services)
            {
                var svc = line;
                __builder.OpenElement(464, "div");
                __builder.AddAttribute(465, "class", "dsvc");
                __builder.OpenElement(466, "div");
                __builder.AddAttribute(467, "class", "dsvc-h");
                __builder.OpenElement(468, "span");
                __builder.AddAttribute(469, "class", "dsvc-n");
                __builder.AddContent(470, svc.Position);
                __builder.CloseElement();
                __builder.AddMarkupContent(471, "\r\n                            ");
                __builder.OpenElement(472, "span");
                __builder.AddAttribute(473, "class", "dsvc-t");
                __builder.AddContent(474, svc.Name);
                __builder.AddContent(475, " ");
                __builder.OpenElement(476, "span");
                __builder.AddContent(477, "· ");
                __builder.AddContent(478, svc.Code);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(479, "\r\n                            <span style=\"flex:1\"></span>\r\n                            ");
                __builder.OpenElement(480, "span");
                __builder.AddAttribute(481, "class", "dout");
                __builder.AddAttribute(482, "data-t", svc.Tone);
                __builder.AddMarkupContent(483, "<i></i>");
                __builder.AddContent(484, svc.OutcomeWord);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(485, "\r\n                        ");
                __builder.OpenElement(486, "span");
                __builder.AddAttribute(487, "class", "dsvc-note");
                __builder.AddContent(488, svc.OutcomeNote);
                __builder.CloseElement();
                __builder.AddMarkupContent(489, "\r\n                        ");
                __builder.OpenElement(490, "div");
                __builder.AddAttribute(491, "class", "dsvc-g");
                __builder.OpenElement(492, "span");
                __builder.AddAttribute(493, "class", "dsvc-f");
                __builder.AddMarkupContent(494, "<span class=\"dsvc-l\">Service type</span>\r\n                                ");
                __builder.OpenElement(495, "span");
                __builder.AddAttribute(496, "class", "dpick");
                // A line with no service type is marked bad, and its type tag shows as an error
                // until PickType sets one.
                __builder.AddAttribute(497, "data-bad", Bad(svc.ServiceTypeId is null));
                __builder.OpenElement(498, "select");
                __builder.AddAttribute(499, "value", svc.ServiceTypeId is null ? "" : svc.ServiceTypeId.ToString());
                __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(500, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)(this), (global::System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)((Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
                    PickType(svc, e);
                    return;
                })));
                __builder.OpenElement(501, "option");
                __builder.AddAttribute(502, "value");
                __builder.AddContent(503, "Pick a service type");
                __builder.CloseElement();
                foreach (var t in _serviceTypes)
                {
                    __builder.OpenElement(504, "option");
                    __builder.AddAttribute(505, "value", t.Id);
                    __builder.AddContent(506, t.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                if (svc.ServiceTypeId is null)
                {
                    __builder.OpenElement(507, "span");
                    __builder.AddAttribute(508, "class", "dbad");
                    __builder.AddContent(509, svc.TypeTag);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(510, "span");
                    __builder.AddAttribute(511, "class", "dtag");
                    __builder.AddContent(512, svc.TypeTag);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(513, "\r\n                            ");
                __builder.OpenElement(514, "span");
                __builder.AddAttribute(515, "class", "dsvc-f");
                __builder.AddMarkupContent(516, "<span class=\"dsvc-l\">Period</span>\r\n                                ");
                __builder.OpenElement(517, "span");
                __builder.AddAttribute(518, "class", "dval");
                // Each card shows its own period, and shares the page-wide received date and
                // coordinator shown below.
                __builder.AddContent(519, AuthorisationPageRules.Period(svc.Start, svc.End));
                __builder.CloseElement();
                __builder.AddMarkupContent(520, "\r\n                                ");
                __builder.AddMarkupContent(521, "<span class=\"dtag\">From the file</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(522, "\r\n                            ");
                __builder.OpenElement(523, "span");
                __builder.AddAttribute(524, "class", "dsvc-f");
                __builder.AddMarkupContent(525, "<span class=\"dsvc-l\">Received</span>\r\n                                ");
                __builder.OpenElement(526, "span");
                __builder.AddAttribute(527, "class", "dval");
                __builder.AddContent(528, ReceivedShown());
                __builder.CloseElement();
                __builder.AddMarkupContent(529, "\r\n                                ");
                __builder.OpenElement(530, "span");
                __builder.AddAttribute(531, "class", "dtag");
                __builder.AddContent(532, ReceivedTag());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(533, "\r\n                            ");
                __builder.OpenElement(534, "span");
                __builder.AddAttribute(535, "class", "dsvc-f");
                __builder.OpenElement(536, "span");
                __builder.AddAttribute(537, "class", "dsvc-l");
                __builder.AddContent(538, MeasureLabel(svc));
                __builder.CloseElement();
                __builder.AddMarkupContent(539, "\r\n                                ");
                __builder.OpenElement(540, "span");
                __builder.AddAttribute(541, "class", "dval");
                __builder.AddContent(542, HoursShown(svc));
                __builder.CloseElement();
                __builder.AddMarkupContent(543, "\r\n                                ");
                __builder.OpenElement(544, "span");
                __builder.AddAttribute(545, "class", "dtag");
                // The hours tag is muted when the file gave no positive units, matching HoursTag's
                // "Not in the file" text.
                __builder.AddAttribute(546, "data-t", HasHours(svc) ? null : "mute");
                __builder.AddContent(547, HoursTag(svc));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(548, "\r\n                            ");
                __builder.OpenElement(549, "span");
                __builder.AddAttribute(550, "class", "dsvc-f");
                __builder.AddMarkupContent(551, "<span class=\"dsvc-l\">NASC coordinator</span>\r\n                                ");
                __builder.OpenElement(552, "span");
                __builder.AddAttribute(553, "class", "dval");
                __builder.AddContent(554, CoordinatorShown());
                __builder.CloseElement();
                __builder.AddMarkupContent(555, "\r\n                                ");
                __builder.OpenElement(556, "span");
                __builder.AddAttribute(557, "class", "dtag");
                __builder.AddAttribute(558, "data-t", HasCoordinator ? null : "mute");
                __builder.AddContent(559, CoordinatorTag());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        // For a read payroll form, lists the values that go on the record after it is created,
        // grouped by the card they land on.
        if (Reading && !IsClient && _staff is not null)
        {
            __builder.OpenElement(560, "details");
            __builder.AddAttribute(561, "class", "imore");
            __builder.OpenElement(562, "summary");
            __builder.AddContent(563, _staff.BehindSummary);
            __builder.CloseElement();
            foreach (var group in _staff.Behind.GroupBy(b => b.Card))
            {
                __builder.OpenElement(564, "div");
                __builder.AddAttribute(565, "class", "iland");
                __builder.OpenElement(566, "b");
                __builder.AddContent(567, group.Key);
                __builder.CloseElement();
                foreach (var b in group)
                {
                    __builder.OpenElement(568, "span");
                    __builder.AddAttribute(569, "class", "irow");
                    __builder.OpenElement(570, "span");
                    __builder.AddContent(571, b.Label);
                    __builder.CloseElement();
                    __builder.OpenElement(572, "span");
                    __builder.AddContent(573, b.Shown);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Values the form carried that have no place on the record are listed in a warning
            // bar, so the user can deal with them by hand.
            if (_staff.NowhereToGo.Count > 0)
            {
                __builder.OpenElement(574, "div");
                __builder.AddAttribute(575, "class", "ibar");
                __builder.AddAttribute(576, "data-t", "warn");
                __builder.OpenElement(577, "span");
                __builder.AddAttribute(578, "class", "ibar-t");
                __builder.OpenElement(579, "span");
                __builder.AddAttribute(580, "class", "ibar-n");
                __builder.AddContent(581, PayrollFormRules.NowhereToGoTitle(_staff.NowhereToGo));
                __builder.CloseElement();
                __builder.AddMarkupContent(582, "\r\n                            ");
                __builder.OpenElement(583, "ul");
                __builder.AddAttribute(584, "class", "ileft");
                foreach (var m in _staff.NowhereToGo)
                {
                    __builder.OpenElement(585, "li");
                    __builder.AddContent(586, m);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(587, "\r\n\r\n        ");
        __builder.OpenElement(588, "div");
        __builder.AddAttribute(589, "class", "dfoot");
        // The title depends on whether the failed create may still have landed. The message covers
        // create failures, follow-up failures and address lookup errors.
        if (_saveFailure is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(590);
            __builder.AddComponentParameter(591, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(_saveMayHaveLanded
                               ? "The record may have been created"
                               : "The record was not created")));
            __builder.AddComponentParameter(592, "Message", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(_saveFailure)));
            __builder.CloseComponent();
        }
        if (Reading)
        {
            __builder.OpenElement(593, "span");
            __builder.AddAttribute(594, "class", "dhint");
            // The footnote comes from the client page rules or the payroll read. For staff with no
            // read it is null and renders empty.
            __builder.AddContent(595, IsClient ? CreateClientPageRules.FootNote(_services) : _staff?.FootNote);
            __builder.CloseElement();
        }
        __builder.OpenElement(596, "div");
        __builder.AddAttribute(597, "class", "dfoot-row");
        __builder.OpenElement(598, "button");
        __builder.AddAttribute(599, "type", "button");
        __builder.AddAttribute(600, "class", "dcancel");
        // Cancel is disabled during a save. Otherwise it takes the same close path as Escape and
        // the scrim.
        __builder.AddAttribute(601, "disabled", _saving);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(602, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(RequestClose)));
        __builder.AddContent(603, "Cancel");
        __builder.CloseElement();
        __builder.AddMarkupContent(604, "\r\n                ");
        __builder.OpenElement(605, "button");
        __builder.AddAttribute(606, "type", "button");
        __builder.AddAttribute(607, "class", "dsave");
        __builder.AddAttribute(608, "data-busy", _saving ? "1" : null);
        // Create is enabled after any edit, even with invalid fields. Pressing it marks every
        // field touched and shows the errors. It stays disabled while saving, while the NHI is
        // held or unchecked, and while any date is unreadable.
        __builder.AddAttribute(609, "disabled", !_dirty || _saving || NhiHeld || _unreadDates.Count > 0);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(610, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Func<global::System.Threading.Tasks.Task>)(SaveAsync)));
        if (_saving)
        {
            __builder.AddContent(611, EvtaRel.UI.Components.DsSaveButtonFace.Busy(_savedTick));
        }
        else
        {
            __builder.AddContent(612, IsClient ? "Create client" : "Create staff member");
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(613, "\r\n\r\n    ");
        // The confirmation overlay is always in the tree; the wrapper's data-confirm shows or
        // hides it.
        __builder.OpenElement(614, "div");
        __builder.AddAttribute(615, "class", "dconf");
        __builder.OpenElement(616, "div");
        __builder.AddAttribute(617, "class", "dconf-box");
        __builder.AddMarkupContent(618, "<span class=\"dconf-t\">Discard this record?</span>\r\n            ");
        __builder.AddMarkupContent(619, "<span class=\"dconf-s\">Nothing has been created yet. What you have typed will be lost.</span>\r\n            ");
        __builder.OpenElement(620, "div");
        __builder.AddAttribute(621, "class", "dconf-a");
        __builder.OpenElement(622, "button");
        __builder.AddAttribute(623, "type", "button");
        __builder.AddAttribute(624, "class", "dcancel");
        // Keep editing only hides the overlay and leaves every field as it was.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(625, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(() => { _confirming = false; return; })));
        __builder.AddContent(626, "Keep editing");
        __builder.CloseElement();
        __builder.AddMarkupContent(627, "\r\n                ");
        __builder.OpenElement(628, "button");
        __builder.AddAttribute(629, "type", "button");
        __builder.AddAttribute(630, "class", "ddiscard");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(631, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), (global::System.Action)(Discard)));
        __builder.AddContent(632, "Discard");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
