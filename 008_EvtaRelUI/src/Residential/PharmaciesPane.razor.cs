/*
 * Shows a house's pharmacy centre in four panes: its pharmacies, account requests, pharmacy people
 * and the clients they serve. The centre comes from one API call, and a segment strip switches
 * between the panes. Each row action or row click only stores the chosen item in a pending field,
 * which opens the matching confirm dialog drawn at the end of BuildRenderTree. Confirming runs a
 * write through the API client, puts the outcome in the status line and reloads the whole centre
 * with LoadAsync. A shared busy flag, checked by callers before each write, keeps writes from
 * overlapping. A cascaded freshness tracker can also trigger reloads, and a one-time password from
 * a login write is held until it is copied, closed or the component is disposed.
 */
using Raldalio.Application.DTOs.Pharmacies;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace EvtaRel.UI.Residential;

/// <summary>
/// Implements IDisposable so that, when the component goes, it drops the held password and
/// unregisters from the freshness tracker.
/// </summary>
public class PharmaciesPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by CopyPasswordAsync, to call the browser clipboard.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Every read and write here goes through this client. GetPharmaciesCentreAsync returns all
    /// four panes' rows, the permission flags and today's date in one DTO.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The number of account requests waiting, sent after each load.
    /// </summary>
    [Parameter] public EventCallback<int> RequestsWaitingChanged { get; set; }

    /// <summary>
    /// May be null. Without a tracker nothing is registered, so the data reloads only after a write
    /// or a click on Try again.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// These keys are the segment values given to DsKindStrip and the second argument of each
    /// GridCountNoun. BuildRenderTree draws the clients grid for any value that is not one of the
    /// first three keys.
    /// </summary>
    private const string PharmacyListPane = "pharmacies";
    private const string RequestsPane = "requests";
    private const string PeoplePane = "people";
    private const string ClientsPane = "clients";
    private string _pane = PharmacyListPane;

    /// <summary>
    /// Stays null until the first load succeeds. Whether it is null decides which catch in
    /// LoadAsync handles a failure. _failure holds a first-load error and replaces the panes.
    /// _action is the status line shown above the panes.
    /// </summary>
    private PharmaciesCentreDto? _centre;
    private string? _failure;
    private string? _action;

    // Decided from here.
    private PharmacyRequestDto? _approving;
    /// <summary>
    /// Set by AskDecline. _reason is bound to the decline textarea and is emptied when the dialog
    /// opens, after a decline and on cancel.
    /// </summary>
    private PharmacyRequestDto? _declining;
    private string _reason = string.Empty;
    /// <summary>
    /// The person whose account confirm is open. SwitchAsync sends the opposite of its IsActive.
    /// </summary>
    private PharmacyPersonDto? _switching;

    // The house's own pharmacies.
    private PharmacyRowDto? _loginOn;
    /// <summary>
    /// A non-null value in any of these three opens its confirm dialog. LoginWriteAsync clears the
    /// one it was given through its close callback.
    /// </summary>
    private PharmacyRowDto? _loginOff;
    private PharmacyRowDto? _newPassword;

    // The pharmacy form, for adding one and changing it.
    private bool _formOpen;
    /// <summary>
    /// The assign dialog has its own open flag but shares _formProblem with the pharmacy form.
    /// </summary>
    private bool _assignOpen;
    /// <summary>
    /// Null means the form adds a pharmacy. Otherwise this is the row being changed, and its Id
    /// selects UpdatePharmacyAsync.
    /// </summary>
    private PharmacyRowDto? _editing;
    private string _fName = "";
    private string _fPhone = "";
    private string _fEmail = "";
    private string _fAddress = "";
    /// <summary>
    /// The client assignment waiting to be taken off. Its AssignmentId goes to
    /// EndPharmacyClientAsync.
    /// </summary>
    private PharmacyClientDto? _ending;
    private bool _fIsTest;
    /// <summary>
    /// A value of 0 means nothing is chosen. AssignAsync returns early and the confirm button is
    /// disabled while either one is 0.
    /// </summary>
    private int _aPharmacy;
    private int _aClient;
    /// <summary>
    /// Holds a server problem or an exception message for whichever form is open. Every field
    /// change clears it.
    /// </summary>
    private string? _formProblem;

    // Shown once. Held, never logged, and cleared when the office leaves the screen or copies it.
    private PharmacyLoginResultDto? _given;
    /// <summary>
    /// The pharmacy name that labels the shown sign-in name.
    /// </summary>
    private string _givenFor = "";

    /// <summary>
    /// True while a write runs. It disables the confirm buttons, makes the decline textarea
    /// read-only and makes each write entry point return early.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Makes sure the automatic move to the requests pane happens after the first successful load
    /// only.
    /// </summary>
    private bool _openedOnce;
    /// <summary>
    /// The handle returned by Freshness.Register. Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Set when the clipboard call throws. It shows the warning and a separate Close button beside
    /// the password.
    /// </summary>
    private bool _copyFailed;

    public void Dispose()
    {
        // Dropping the reference means the component no longer holds the password. Disposing the
        // registration stops the tracker from reloading a component that is gone.
        _given = null;
        _freshnessSource?.Dispose();
    }

    protected override Task OnInitializedAsync()
    {
        // The callback reloads and then calls StateHasChanged through InvokeAsync, which moves the
        // render onto the renderer's dispatcher because the tracker, not a UI event, starts it.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Returning the load task lets Blazor first render the loading state, then render again
        // when the centre arrives.
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing the error first means a retry after a failed first load shows the loading
        // state, because _centre is still null.
        _failure = null;
        // The catch filters split failures. If nothing has loaded yet, the error replaces the
        // panes. If data is already showing, that data stays and the message goes to the status
        // line instead. An exception thrown by the parent's callback is caught the same way.
        try
        {
            _centre = await Api.GetPharmaciesCentreAsync();
            // The tracker is told only after a successful fetch.
            _freshnessSource?.Loaded();

            // Requests to decide are where the office lands, the first time only.
            if (_centre.Requests.Count > 0 && _pane == PharmacyListPane && !_openedOnce)
            {
                _pane = RequestsPane;
            }
            // Set even when there are no requests, so requests that arrive on a later reload never
            // move the view.
            _openedOnce = true;

            // Runs after every successful load, including the reloads after writes, so the
            // parent's count follows each approve or decline.
            await RequestsWaitingChanged.InvokeAsync(_centre.Requests.Count);
        }
        catch (Exception e) when (_centre is null) { _failure = e.ToUserMessage(); }
        catch (Exception e) { _action = e.ToUserMessage(); }
    }

    /// <summary>
    /// Each segment carries its key, label and row count. Only the requests segment gets a flag,
    /// for example "2 waiting", and the flag is null when the count is 0.
    /// </summary>
    private static IReadOnlyList<DsSegmentScope.Segment> Segments(PharmaciesCentreDto c) =>
    [
        new(PharmacyListPane, "Pharmacies", c.Pharmacies.Count),
        new(RequestsPane, "Account requests", c.Requests.Count, Flag: c.Requests.Count > 0
            ? $"{c.Requests.Count} waiting" : null),
        new(PeoplePane, "People", c.People.Count),
        new(ClientsPane, "Clients served", c.Clients.Count),
    ];

    // The house's own pharmacies

    private IReadOnlyList<GridMenuItem> PharmacyActs(PharmacyRowDto p)
    {
        // The property pattern matches when _centre is null or CanChange is false, so the menu is
        // empty for anyone who cannot change.
        if (_centre is not { CanChange: true }) { return []; }

        var items = new List<GridMenuItem>
        {
            new("Change details", () => OpenEdit(p)),
        };

        // A pharmacy with its login off gets one login item. One with its login on gets two, so
        // the menu has two or three items in all.
        if (!p.LoginOn)
        {
            items.Add(new GridMenuItem("Switch login on", () => { _loginOn = p; StateHasChanged(); }));
        }
        else
        {
            items.Add(new GridMenuItem("New password", () => { _newPassword = p; StateHasChanged(); }));
            items.Add(new GridMenuItem("Switch login off", () => { _loginOff = p; StateHasChanged(); }, Danger: true));
        }
        return items;
    }

    private IReadOnlyList<GridMenuItem> ClientActs(PharmacyClientDto c)
    {
        // Only rows with IsScope set can be taken off here. Other client rows get an empty menu.
        if (_centre is not { CanChange: true } || !c.IsScope) { return []; }
        return [new GridMenuItem("Take off this pharmacy", () => { _ending = c; StateHasChanged(); }, Danger: true)];
    }

    private void OpenAdd()
    {
        _editing = null;
        // The chained assignment empties all four text fields so an earlier edit does not show in
        // a new add.
        _fName = _fPhone = _fEmail = _fAddress = "";
        _fIsTest = false;
        _formProblem = null;
        _formOpen = true;
    }

    /// <summary>
    /// Copies null contact fields as empty strings for the text inputs. It asks for a render itself
    /// because it can be reached from a menu item and from LoginOnOrEditAsync, as well as from UI
    /// events.
    /// </summary>
    private void OpenEdit(PharmacyRowDto p)
    {
        _editing = p;
        _fName = p.Name;
        _fPhone = p.Phone ?? "";
        _fEmail = p.Email ?? "";
        _fAddress = p.Address ?? "";
        _fIsTest = p.IsTest;
        _formProblem = null;
        _formOpen = true;
        StateHasChanged();
    }

    private void CloseForm()
    {
        // Leaves the field values in place. OpenAdd and OpenEdit overwrite them the next time the
        // form opens.
        _formOpen = false;
        _editing = null;
    }

    /// <summary>
    /// The phone and the email are free text here; any problem with them comes back from the server.
    /// </summary>
    private async Task SaveFormAsync()
    {
        // Guards against a second click while the save is still running.
        if (_busy) { return; }
        _busy = true;
        _formProblem = null;

        try
        {
            var request = new PharmacySaveRequest
            {
                Name = _fName, Phone = _fPhone, Email = _fEmail, Address = _fAddress, IsTest = _fIsTest,
            };
            // The pending row decides between update and create. Both calls take the same request
            // shape.
            var r = _editing is not null
                ? await Api.UpdatePharmacyAsync(_editing.Id, request)
                : await Api.CreatePharmacyAsync(request);

            // A server problem keeps the form open with its message, and the return skips the
            // reload. The finally block still clears _busy.
            if (r.Problem is { } problem) { _formProblem = problem; return; }
            // On success the server's message goes to the status line and the form closes before
            // the data reloads.
            _action = r.Done;
            CloseForm();
        }
        catch (Exception e) { _formProblem = e.ToUserMessage(); return; }
        finally { _busy = false; }

        // Reached only on success, after _busy is cleared, so the reload shows the saved row.
        await LoadAsync();
    }

    // Giving a client to a pharmacy

    private void OpenAssign()
    {
        // Preselects the pharmacy when exactly one is active. Example: two pharmacies, one
        // archived, preselects the active one. With none or several active, or no centre yet, the
        // comparison is false and 0 is stored.
        _aPharmacy = _centre?.Pharmacies.Count(x => x.IsActive) == 1
            ? _centre.Pharmacies.First(x => x.IsActive).Id
            : 0;
        _aClient = 0;
        _formProblem = null;
        _assignOpen = true;
    }

    private void CloseAssign() => _assignOpen = false;

    private void ChoosePharmacy(string? value)
    {
        // The select sends the option value as text. "0" or text that cannot be parsed leaves no
        // pharmacy chosen.
        _aPharmacy = int.TryParse(value, out var id) ? id : 0;
        _formProblem = null;

        // A test pharmacy is only ever given a test client.
        if (AssignTestOnly && _aClient != 0
            && _centre?.Candidates.FirstOrDefault(c => c.ClientId == _aClient) is { IsTest: false })
        {
            // Example: a real client is chosen, then a test pharmacy is picked, so the client
            // choice resets to 0. Picking a real pharmacy keeps whatever client was chosen.
            _aClient = 0;
        }
    }

    /// <summary>A test pharmacy is only ever given a test client.</summary>
    private bool AssignTestOnly => _aPharmacy != 0
        && _centre?.Pharmacies.FirstOrDefault(p => p.Id == _aPharmacy)?.IsTest == true;

    /// <summary>
    /// Filters the candidates to test clients for a test pharmacy. Otherwise it passes the centre's
    /// list unchanged.
    /// </summary>
    private IReadOnlyList<PharmacyCandidateDto> AssignCandidates(PharmaciesCentreDto c) =>
        AssignTestOnly ? [.. c.Candidates.Where(x => x.IsTest)] : c.Candidates;

    private async Task AssignAsync()
    {
        // Checks the same condition that disables the confirm button, in case the button is
        // clicked anyway.
        if (_busy || _aPharmacy == 0 || _aClient == 0) { return; }
        _busy = true;
        _formProblem = null;

        try
        {
            var r = await Api.AssignPharmacyClientAsync(new PharmacyAssignClientRequest
            {
                PharmacyId = _aPharmacy, ClientId = _aClient,
            });
            // A server problem keeps the dialog open with the message and skips the reload, as in
            // SaveFormAsync.
            if (r.Problem is { } problem) { _formProblem = problem; return; }
            _action = r.Done;
            CloseAssign();
        }
        catch (Exception e) { _formProblem = e.ToUserMessage(); return; }
        finally { _busy = false; }

        await LoadAsync();
    }

    private async Task EndAsync()
    {
        // The pending client is cleared only after Write finishes, reload included, so the dialog
        // stays open and shows "Taking off" until then.
        if (_ending is not { } c || _busy) { return; }
        await Write(() => Api.EndPharmacyClientAsync(c.AssignmentId));
        _ending = null;
    }

    // Logins for a pharmacy

    /// <summary>
    /// A click on a pharmacy asks for a new password when its login is on, and to switch
    /// the login on when it is off.
    /// </summary>
    private void AskLogin(PharmacyRowDto p)
    {
        // A row click skips the menu's permission check, so the check is repeated here. A login
        // that is on leads to a new password, and one that is off leads to the switch-on dialog.
        if (_centre is not { CanChange: true }) { return; }

        if (p.LoginOn) { _newPassword = p; }
        else { _loginOn = p; }
        StateHasChanged();
    }

    private IReadOnlyList<GridMenuItem> RequestActs(PharmacyRequestDto r)
    {
        // Approve and Decline both need CanDecide, which is separate from CanChange.
        if (_centre is not { CanDecide: true }) { return []; }
        return
        [
            new GridMenuItem("Approve", () => AskApprove(r)),
            new GridMenuItem("Decline", () => AskDecline(r), Danger: true),
        ];
    }

    /// <summary>
    /// The label flips with the person's current state. The confirm dialog then sends the opposite
    /// state.
    /// </summary>
    private IReadOnlyList<GridMenuItem> PersonActs(PharmacyPersonDto p)
    {
        if (_centre is not { CanChange: true }) { return []; }
        return [new GridMenuItem(p.IsActive ? "Switch off" : "Switch on", () => { _switching = p; StateHasChanged(); }, p.IsActive)];
    }

    private void AskApprove(PharmacyRequestDto r)
    {
        // Row clicks call this directly, so CanDecide is checked here as well. AskDecline is
        // reached from RequestActs, which checks it, and from DeclineInstead.
        if (_centre is not { CanDecide: true }) { return; }
        _approving = r;
        StateHasChanged();
    }

    private void AskDecline(PharmacyRequestDto r)
    {
        // The reason is emptied so each decline starts with a blank reason.
        _reason = string.Empty;
        _declining = r;
        StateHasChanged();
    }

    private void DeclineInstead()
    {
        // Clears the approve dialog before opening the decline one for the same request, so only
        // one of the two is open.
        if (_approving is not { } r) { return; }
        _approving = null;
        AskDecline(r);
    }

    private async Task ApproveAsync()
    {
        // The request stays pending until the write and the reload finish, which keeps the
        // dialog's "Approving" label on screen while they run.
        if (_approving is not { } r || _busy) { return; }
        await Write(() => Api.ApprovePharmacyRequestAsync(r.Id));
        _approving = null;
    }

    private async Task DeclineAsync()
    {
        if (_declining is not { } r || _busy) { return; }
        // The reason is sent as typed. The confirm button stays disabled while the trimmed reason
        // is empty.
        await Write(() => Api.DeclinePharmacyRequestAsync(r.Id,
            new PharmacyDeclineRequest { Reason = _reason }));
        _declining = null;
        _reason = string.Empty;
    }

    private async Task SwitchAsync()
    {
        if (_switching is not { } p || _busy) { return; }
        // Sends the opposite of the state the row had when the dialog opened.
        await Write(() => Api.SetPharmacyPersonActiveAsync(p.Id,
            new PharmacyPersonActiveRequest { IsActive = !p.IsActive }));
        _switching = null;
    }

    // ----- shown once

    private Task LoginOnAsync() => LoginWriteAsync(_loginOn,
        p => Api.SwitchPharmacyLoginOnAsync(p.Id), () => _loginOn = null, showPassword: true);

    /// <summary>
    /// Each wrapper passes its pending row, the API call and a closer that clears that row. Only
    /// switching a login off passes false, because it has no password to show.
    /// </summary>
    private Task LoginOffAsync() => LoginWriteAsync(_loginOff,
        p => Api.SwitchPharmacyLoginOffAsync(p.Id), () => _loginOff = null, showPassword: false);

    private Task NewPasswordAsync() => LoginWriteAsync(_newPassword,
        p => Api.NewPharmacyLoginPasswordAsync(p.Id), () => _newPassword = null, showPassword: true);

    /// <summary>
    /// Hides the password panel and resets the copy warning, so a later password starts without it.
    /// </summary>
    private void HideGiven()
    {
        _given = null;
        _copyFailed = false;
    }

    private async Task CopyPasswordAsync(string password)
    {
        // Any exception from the clipboard call keeps the password on screen and shows the
        // manual-close fallback instead of hiding it.
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", password); }
        catch (Exception) { _copyFailed = true; return; }

        // Copied, so there is nothing here for the office to misplace.
        HideGiven();
    }

    /// <summary>
    /// Shared by the three login writes. It runs one write, shows its outcome, may keep the
    /// returned password, closes the dialog and reloads.
    /// </summary>
    private async Task LoginWriteAsync(
        PharmacyRowDto? pharmacy,
        Func<PharmacyRowDto, Task<PharmacyLoginResultDto>> write,
        Action close,
        bool showPassword)
    {
        // A null row means the dialog was already closed, so nothing is sent.
        if (pharmacy is null || _busy) { return; }
        _busy = true;
        // Any earlier password disappears before the new write, so an old password is not shown
        // beside a new pharmacy.
        _given = null;

        try
        {
            // The closer runs in the finally block, so the dialog clears after success, a problem
            // or an exception alike.
            var r = await write(pharmacy);
            // The status line gets the server's problem if there is one, otherwise its done
            // message.
            _action = r.Problem ?? r.Done;

            // Only shown where there is one to show, and only once.
            if (r.Problem is null && showPassword && !string.IsNullOrEmpty(r.Password))
            {
                _given = r;
                _copyFailed = false;
                // The label comes from the row the write was for.
                _givenFor = pharmacy.Name;
            }
        }
        catch (Exception e) { _action = e.ToUserMessage(); }
        finally { _busy = false; close(); }

        // Unlike the two forms, this reloads after every outcome, because the dialog has already
        // closed.
        await LoadAsync();
    }

    /// <summary>
    /// Does not check _busy itself. Each caller returns early while a write runs.
    /// </summary>
    private async Task Write(Func<Task<PharmacyWriteResultDto>> write)
    {
        _busy = true;
        try
        {
            var r = await write();
            // The blank one of Done and Note is dropped and the rest are joined with a space.
            // Example: Done "A" and Note null give "A"; both present give "A B". A problem
            // replaces both.
            _action = r.Problem ?? string.Join(" ", new[] { r.Done, r.Note }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        }
        catch (Exception e) { _action = e.ToUserMessage(); }
        finally { _busy = false; }

        // Reloads whether the write succeeded or threw, so the grids match the server afterwards.
        await LoadAsync();
    }

    // Names

    private static string Person(string first, string last) => PersonNames.Of(first, last, null, null, null, null);

    /// <summary>
    /// Dialog titles are built on every render, even while closed, so a null request gives an empty
    /// name.
    /// </summary>
    private static string Name(PharmacyRequestDto? r) => r is null ? "" : Person(r.FirstName, r.LastName);

    /// <summary>
    /// Falls back to "their mobile" when the request has no mobile number.
    /// </summary>
    private static string ApproveBody(PharmacyRequestDto? r) => r is null ? "" :
        $"{PharmacyStaffRules.RoleWord(r.Role)} at {r.PharmacyName}. They sign in to the Pharmacy app as {r.Username}, with the password they chose, "
        + $"and a code texted to {r.Mobile ?? "their mobile"}. They are sent a text to say so.";

    /// <summary>
    /// The body changes with NoEmail. Without an email it tells the office to add one, which
    /// matches the confirm label and the edit path in LoginOnOrEditAsync.
    /// </summary>
    private static string LoginOnBody(PharmacyRowDto? p) => p is null ? ""
        : NoEmail(p)
            ? $"{p.Name} has no email address, and a login needs one. Add it first, then switch the login on."
            : $"{p.Name} can sign in to the Pharmacy app. It gets one shared sign-in; each person there then signs in again as themselves. Its password is shown once, so copy it.";

    /// <summary>
    /// False for null, so the closed login-on dialog does not carry the "Add an email address"
    /// label.
    /// </summary>
    private static bool NoEmail(PharmacyRowDto? p) => p is not null && string.IsNullOrWhiteSpace(p.Email);

    /// <summary>
    /// When there is no email, the confirm button closes this dialog and opens the edit form for
    /// the same pharmacy instead of calling the API.
    /// </summary>
    private Task LoginOnOrEditAsync()
    {
        if (_loginOn is { } p && NoEmail(p))
        {
            _loginOn = null;
            OpenEdit(p);
            return Task.CompletedTask;
        }
        return LoginOnAsync();
    }

    /// <summary>
    /// The title flips with the current state, for example "Switch off A B's account?" for an
    /// active person.
    /// </summary>
    private static string SwitchTitle(PharmacyPersonDto? p) => p is null ? ""
        : $"{(p.IsActive ? "Switch off " : "Switch on ")}{Person(p.FirstName, p.LastName)}'s account?";

    private static string SwitchBody(PharmacyPersonDto? p) => p is null ? ""
        : p.IsActive
            ? "They can no longer sign in to the Pharmacy app. Their name stays on what they recorded."
            : "They can sign in to the Pharmacy app again with their username and password.";

    // Presentation

    private static string When(DateTime d) =>
        ResidentialCentreRules.Day(d) + " " + d.ToString("h:mm tt", ResidentialCentreRules.Nz).ToLowerInvariant();

    /// <summary>
    /// The fixed-width invariant format sorts as text in date order. A missing date gives "0000",
    /// which sorts before every formatted date.
    /// </summary>
    private static string Sortable(DateTime? d) => d?.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) ?? "0000";

    /// <summary>
    /// Only "Expired" and "Due" get a tone. "Current" and any other state get none.
    /// </summary>
    private static string? ApcTone(string state) => state switch
    {
        "Expired" => "error",
        "Due" => "warn",
        _ => null,
    };

    /// <summary>
    /// Both helpers only pass their arguments on to ResidentialCentre.
    /// </summary>
    private static RenderFragment Two(string top, string? sub, string? tone) => ResidentialCentre.Two(top, sub, tone);
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    /// <summary>
    /// The expression body builds a new column array on every access, that is, on each render of
    /// this pane. The login column draws three cases: on with its username, off without an email
    /// (warned), and off.
    /// </summary>
    private IReadOnlyList<GridColumn<PharmacyRowDto>> _pharmacyColumns => new GridColumn<PharmacyRowDto>[]
    {
        new() { Key = "name", Label = "Pharmacy", Width = "minmax(220px,1.3fr)", Noun = "pharmacy", Groupable = false,
                Value = p => p.Name,
                Render = p => p.IsTest ? Two(p.Name, "Test pharmacy", "warn") : Two(p.Name, p.Email, null) },
        new() { Key = "login", FilterSection = "Status", Label = "Login", Width = "minmax(170px,1fr)", Filter = true, Groupable = true, Noun = "login",
                Value = p => p.LoginOn ? "On" : "Off",
                Render = p => p.LoginOn ? Two("On", p.LoginUsername, "ok")
                    : NoEmail(p) ? Two("Off", "Needs an email address", "warn") : Muted("Off") },
        new() { Key = "phone", Label = "Phone", Width = "minmax(130px,0.7fr)", Noun = "phone", Groupable = false,
                Value = p => p.Phone ?? "None",
                Render = p => p.Phone is { } ph ? Two(ph, null, null) : Muted("None") },
        new() { Key = "status", FilterSection = "Status", Label = "Pharmacy", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "status",
                Value = p => p.IsActive ? "Active" : "Archived" },
        new() { Key = "kind", FilterSection = "Status", Label = "Kind", Width = "minmax(90px,0.5fr)", Filter = true, Groupable = true, Noun = "kind",
                Value = p => p.IsTest ? "Test" : "Real",
                Render = p => p.IsTest ? Two("Test", null, "warn") : Muted("Real") },
        GridColumn<PharmacyRowDto>.RecordId(p => p.Id),
    };

    /// <summary>
    /// The APC column's Render reads _centre with the null-forgiving operator. These columns are
    /// built only in the branch where _centre has loaded.
    /// </summary>
    private IReadOnlyList<GridColumn<PharmacyRequestDto>> _requestColumns => new GridColumn<PharmacyRequestDto>[]
    {
        new() { Key = "name", Label = "Name", Width = "minmax(190px,1.2fr)", Noun = "person", Groupable = false,
                Value = r => Person(r.FirstName, r.LastName),
                Render = r => Two(Person(r.FirstName, r.LastName), r.Email, null) },
        new() { Key = "pharmacy", FilterSection = "Where", Label = "Pharmacy", Width = "minmax(170px,1fr)", Filter = true, Groupable = true, Noun = "pharmacy",
                Value = r => r.PharmacyName },
        new() { Key = "username", Label = "Username asked for", Width = "minmax(150px,0.8fr)", Noun = "username", Groupable = false,
                Value = r => r.Username },
        new() { Key = "mobile", Label = "Mobile for the text code", Width = "minmax(150px,0.8fr)", Noun = "mobile", Groupable = false,
                Value = r => r.Mobile ?? "None",
                Render = r => r.Mobile is { } m ? Two(m, null, null) : Muted("None") },
        new() { Key = "role", FilterSection = "What", Label = "Role", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "role",
                Value = r => PharmacyStaffRules.RoleWord(r.Role), Sub = r => r.RegistrationNumber },
        new() { Key = "apc", Label = "APC expires", Width = "minmax(130px,0.7fr)", Noun = "APC expiry", Groupable = false,
                Value = r => r.ApcExpires is { } d ? ResidentialCentreRules.Day(d) : "Not given",
                SortValue = r => Sortable(r.ApcExpires),
                Render = r =>
                {
                    // The state name decides the sub line. "Current" shows only the date, and any
                    // other state shows its name with the tone from ApcTone.
                    var state = PharmacyStaffRules.ApcState(r.ApcExpires, _centre!.Today);
                    return r.ApcExpires is { } d
                        ? Two(ResidentialCentreRules.Day(d), state == "Current" ? null : state, ApcTone(state))
                        : Muted("Not given");
                } },
        new() { Key = "asked", Label = "Asked", Width = "minmax(140px,0.7fr)", Noun = "date asked", Groupable = false,
                Value = r => When(r.RequestedAt), SortValue = r => Sortable(r.RequestedAt),
                SortLabels = ("oldest first", "newest first") },
        GridColumn<PharmacyRequestDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// Takes the centre as an argument, so its Value and Render closures use the loaded centre's
    /// Today.
    /// </summary>
    private IReadOnlyList<GridColumn<PharmacyPersonDto>> PeopleColumns(PharmaciesCentreDto c) => new GridColumn<PharmacyPersonDto>[]
    {
        new() { Key = "name", Label = "Name", Width = "minmax(190px,1.2fr)", Noun = "person", Groupable = false,
                Value = p => Person(p.FirstName, p.LastName),
                Render = p => Two(Person(p.FirstName, p.LastName), p.Username, null) },
        new() { Key = "pharmacy", FilterSection = "Where", Label = "Pharmacy", Width = "minmax(170px,1fr)", Filter = true, Groupable = true, Noun = "pharmacy",
                Value = p => p.PharmacyName },
        new() { Key = "role", FilterSection = "What", Label = "Role", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "role",
                Value = p => PharmacyStaffRules.RoleWord(p.Role), Sub = p => p.RegistrationNumber },
        new() { Key = "apc", FilterSection = "What", Label = "APC expires", Width = "minmax(130px,0.7fr)", Filter = true, Groupable = true, Noun = "APC",
                Value = p => PharmacyStaffRules.ApcState(p.ApcExpires, c.Today),
                SortValue = p => Sortable(p.ApcExpires),
                Render = p =>
                {
                    // An expired APC reads "APC expired", and any other state except "Current"
                    // reads "Due soon".
                    var state = PharmacyStaffRules.ApcState(p.ApcExpires, c.Today);
                    return p.ApcExpires is { } d
                        ? Two(ResidentialCentreRules.Day(d), state == "Current" ? null : state == "Expired" ? "APC expired" : "Due soon", ApcTone(state))
                        : Muted("Not given");
                } },
        new() { Key = "code", Label = "Last sign-in code", Width = "minmax(150px,0.8fr)", Noun = "last code", Groupable = false,
                Value = p => p.LastCodeAt is { } d ? When(d) : "Never",
                SortValue = p => Sortable(p.LastCodeAt),
                SortLabels = ("longest ago first", "latest first"),
                Render = p => p.LastCodeAt is { } d
                    ? Two(ResidentialCentreRules.Day(d), ResidentialCentreRules.RelativeDays(d, c.Today), null)
                    : Muted("Never") },
        new() { Key = "status", FilterSection = "Status", Label = "Account", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "account",
                Value = p => !p.IsActive ? "Off" : p.LockedUntil.HasValue ? "Locked" : "On",
                Render = p => p.IsActive
                    ? (p.LockedUntil is { } u ? Two("Locked", "Until " + u.ToString("h:mm tt", ResidentialCentreRules.Nz).ToLowerInvariant(), "warn") : Two("On", null, "ok"))
                    : Muted("Off") },
        GridColumn<PharmacyPersonDto>.RecordId(p => p.Id),
    };

    /// <summary>
    /// The record id column is keyed by the client, not the assignment, and is labelled "Client
    /// ID".
    /// </summary>
    private IReadOnlyList<GridColumn<PharmacyClientDto>> _clientColumns => new GridColumn<PharmacyClientDto>[]
    {
        new() { Key = "client", Label = "Client", Width = "minmax(200px,1.2fr)", Noun = "client", Groupable = false,
                Value = r => r.ClientName },
        new() { Key = "pharmacy", FilterSection = "Where", Label = "Pharmacy", Width = "minmax(170px,1fr)", Filter = true, Groupable = true, Noun = "pharmacy",
                Value = r => r.PharmacyName },
        new() { Key = "since", Label = "Since", Width = "minmax(130px,0.7fr)", Noun = "start", Groupable = false,
                Value = r => ResidentialCentreRules.Day(r.Since), SortValue = r => Sortable(r.Since) },
        GridColumn<PharmacyClientDto>.RecordId(r => r.ClientId, "Client ID"),
    };

    // Layout

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed constants, one for each call site, which the renderer's
        // diffing uses to match output between renders. The panes draw one of three states: the
        // first-load error, loading, or the loaded centre.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-pharm");

        if (_failure is { } failure)
        {
            // This state appears only when the first load failed. Its Try again button calls
            // LoadAsync again.
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The pharmacies did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(6, "button");
                b.AddAttribute(7, "class", "pctl");
                b.AddAttribute(8, "type", "button");
                b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b.AddContent(10, "Try again");
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_centre is not { } c)
        {
            builder.OpenComponent<DsStateLoading>(11);
            builder.AddComponentParameter(12, "Label", "Loading the pharmacies");
            builder.CloseComponent();
        }
        else
        {
            // The strip shows the current pane and writes back the one chosen. The callback is
            // created for this component, so it renders again.
            builder.OpenComponent<DsKindStrip>(13);
            builder.AddComponentParameter(14, "AriaLabel", "Pharmacies");
            builder.AddComponentParameter(15, "Segments", Segments(c));
            builder.AddComponentParameter(16, "Value", _pane);
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _pane = v));
            builder.CloseComponent();

            if (_action is { } action)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "rs-action");
                builder.AddAttribute(20, "role", "status");
                builder.AddContent(21, action);
                builder.CloseElement();
            }

            // The pattern matches only when a result is held and its password is not empty.
            if (_given is { Password: { Length: > 0 } password } given)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "rs-action rs-given ds-copy-host");
                builder.AddAttribute(24, "role", "status");
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "rs-k");
                builder.AddContent(27, _givenFor);
                builder.AddContent(28, " sign-in name");
                builder.CloseElement();
                builder.AddContent(29, " ");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "rs-given-v");
                builder.AddContent(32, given.Username ?? "Not shown");
                builder.CloseElement();
                // The copy glyph appears only when there is a username. Otherwise "Not shown" is
                // written with nothing to copy.
                if (given.Username is { Length: > 0 } username)
                {
                    builder.OpenComponent<DsCopyGlyph>(33);
                    builder.AddComponentParameter(34, "Value", username);
                    builder.AddComponentParameter(35, "Title", "Copy the sign-in name");
                    builder.CloseComponent();
                }
                builder.AddMarkupContent(36, "<span class=\"rs-k\">Password, shown this once</span> ");
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "rs-given-v");
                builder.AddContent(39, password);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\n");
                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "class", "pctl");
                builder.AddAttribute(43, "type", "button");
                // The lambda captures this render's password, which is what gets written to the
                // clipboard.
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyPasswordAsync(password)));
                builder.AddContent(45, "Copy password and close");
                builder.CloseElement();
                // The Close button appears only after a failed copy. Before that, copying is the
                // only way to hide the panel from here.
                if (_copyFailed)
                {
                    builder.AddMarkupContent(46, "<span class=\"rs-k\" role=\"alert\">The password could not be copied. Select it and copy it by hand, then close.</span>\n");
                    builder.OpenElement(47, "button");
                    builder.AddAttribute(48, "class", "pctl");
                    builder.AddAttribute(49, "type", "button");
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideGiven));
                    builder.AddContent(51, "Close");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (_pane == PharmacyListPane)
            {
                builder.OpenComponent<DsDataGrid<PharmacyRowDto>>(52);
                builder.AddComponentParameter(53, "StateKey", "residential.pharmacies.pharmacies");
                builder.AddComponentParameter(54, "Toolbar", GridToolbar.Full);
                builder.AddComponentParameter(55, "Columns", _pharmacyColumns);
                builder.AddComponentParameter(56, "Rows", c.Pharmacies);
                // Rows are keyed by pharmacy id, so the grid can follow a row across reloads.
                builder.AddComponentParameter(57, "RowKey", new Func<PharmacyRowDto, object>(r => r.Id));
                builder.AddComponentParameter(58, "InitialSort", new GridSort("name", false));
                builder.AddComponentParameter(59, "PopOut", false);
                builder.AddComponentParameter(60, "OnRowClick", EventCallback.Factory.Create<PharmacyRowDto>(this, AskLogin));
                // The same list fills the row's action buttons and its menu.
                builder.AddComponentParameter(61, "RowActions", new Func<PharmacyRowDto, IReadOnlyList<GridMenuItem>>(PharmacyActs));
                builder.AddComponentParameter(62, "RowMenu", new Func<PharmacyRowDto, IReadOnlyList<GridMenuItem>>(PharmacyActs));
                builder.AddComponentParameter(63, "SearchPlaceholder", "Search pharmacies");
                builder.AddComponentParameter(64, "CountNoun", new GridCountNoun("pharmacy", PharmacyListPane));
                builder.AddComponentParameter(65, "EmptyTitle", "No pharmacies yet");
                builder.AddAttribute(66, "Actions", (RenderFragment)(b =>
                {
                    if (c.CanChange)
                    {
                        b.OpenComponent<DsButtonPrimary>(67);
                        b.AddComponentParameter(68, "Label", "Add a pharmacy");
                        b.AddComponentParameter(69, "Size", "band");
                        b.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create(this, OpenAdd));
                        b.CloseComponent();
                    }
                }));
                // Each grid gets a different key, so switching panes builds a new grid instead of
                // reusing the previous one.
                builder.SetKey("rs.pharm.pharmacies");
                builder.CloseComponent();
            }
            else if (_pane == RequestsPane)
            {
                builder.OpenComponent<DsDataGrid<PharmacyRequestDto>>(71);
                builder.AddComponentParameter(72, "StateKey", "residential.pharmacies.requests");
                builder.AddComponentParameter(73, "Toolbar", GridToolbar.Full);
                builder.AddComponentParameter(74, "Columns", _requestColumns);
                builder.AddComponentParameter(75, "Rows", c.Requests);
                builder.AddComponentParameter(76, "RowKey", new Func<PharmacyRequestDto, object>(r => r.Id));
                // Ascending on "asked" puts the oldest request first, as the column's SortLabels
                // name it.
                builder.AddComponentParameter(77, "InitialSort", new GridSort("asked", false));
                builder.AddComponentParameter(78, "PopOut", false);
                builder.AddComponentParameter(79, "OnRowClick", EventCallback.Factory.Create<PharmacyRequestDto>(this, AskApprove));
                builder.AddComponentParameter(80, "RowActions", new Func<PharmacyRequestDto, IReadOnlyList<GridMenuItem>>(RequestActs));
                builder.AddComponentParameter(81, "RowMenu", new Func<PharmacyRequestDto, IReadOnlyList<GridMenuItem>>(RequestActs));
                builder.AddComponentParameter(82, "SearchPlaceholder", "Search requests");
                builder.AddComponentParameter(83, "CountNoun", new GridCountNoun("request", RequestsPane));
                builder.AddComponentParameter(84, "EmptyTitle", "No account requests waiting");
                builder.AddComponentParameter(85, "EmptyNote", "A pharmacy person asks for an account from the Pharmacy app; it shows here once they have proved their mobile.");
                builder.SetKey("rs.pharm.requests");
                builder.CloseComponent();
            }
            else if (_pane == PeoplePane)
            {
                builder.OpenComponent<DsDataGrid<PharmacyPersonDto>>(86);
                builder.AddComponentParameter(87, "StateKey", "residential.pharmacies.people");
                builder.AddComponentParameter(88, "Toolbar", GridToolbar.Full);
                builder.AddComponentParameter(89, "Columns", PeopleColumns(c));
                builder.AddComponentParameter(90, "Rows", c.People);
                builder.AddComponentParameter(91, "RowKey", new Func<PharmacyPersonDto, object>(r => r.Id));
                builder.AddComponentParameter(92, "InitialSort", new GridSort("name", false));
                // People are grouped by pharmacy only when the house has more than one.
                builder.AddComponentParameter(93, "InitialGroup", c.Pharmacies.Count > 1 ? "pharmacy" : "");
                builder.AddComponentParameter(94, "PopOut", false);
                builder.AddComponentParameter(95, "RowActions", new Func<PharmacyPersonDto, IReadOnlyList<GridMenuItem>>(PersonActs));
                builder.AddComponentParameter(96, "RowMenu", new Func<PharmacyPersonDto, IReadOnlyList<GridMenuItem>>(PersonActs));
                builder.AddComponentParameter(97, "SearchPlaceholder", "Search pharmacy people");
                builder.AddComponentParameter(98, "CountNoun", new GridCountNoun("person", PeoplePane));
                builder.AddComponentParameter(99, "EmptyTitle", "No pharmacy people yet");
                builder.SetKey("rs.pharm.people");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsDataGrid<PharmacyClientDto>>(100);
                builder.AddComponentParameter(101, "StateKey", "residential.pharmacies.clients");
                builder.AddComponentParameter(102, "Toolbar", GridToolbar.Full);
                builder.AddComponentParameter(103, "Columns", _clientColumns);
                builder.AddComponentParameter(104, "Rows", c.Clients);
                // The prefix keeps two rows with the same AssignmentId apart. Example: scope id 12
                // gives "s12" and the other gives "l12".
                builder.AddComponentParameter(105, "RowKey", new Func<PharmacyClientDto, object>(r => $"{(r.IsScope ? 's' : 'l')}{r.AssignmentId}"));
                builder.AddComponentParameter(106, "InitialSort", new GridSort("client", false));
                builder.AddComponentParameter(107, "InitialGroup", c.Pharmacies.Count > 1 ? "pharmacy" : "");
                builder.AddComponentParameter(108, "PopOut", false);
                builder.AddComponentParameter(109, "RowActions", new Func<PharmacyClientDto, IReadOnlyList<GridMenuItem>>(ClientActs));
                builder.AddComponentParameter(110, "RowMenu", new Func<PharmacyClientDto, IReadOnlyList<GridMenuItem>>(ClientActs));
                builder.AddComponentParameter(111, "SearchPlaceholder", "Search clients");
                builder.AddComponentParameter(112, "CountNoun", new GridCountNoun("client", ClientsPane));
                builder.AddComponentParameter(113, "EmptyTitle", "No client you can open is served by a pharmacy");
                builder.AddAttribute(114, "Actions", (RenderFragment)(b =>
                {
                    // The assign button appears only for someone who can change and when the house
                    // has at least one pharmacy.
                    if (c.CanChange && c.Pharmacies.Count > 0)
                    {
                        b.OpenComponent<DsButtonPrimary>(115);
                        b.AddComponentParameter(116, "Label", "Give a client to a pharmacy");
                        b.AddComponentParameter(117, "Size", "band");
                        b.AddComponentParameter(118, "OnClick", EventCallback.Factory.Create(this, OpenAssign));
                        b.CloseComponent();
                    }
                }));
                builder.SetKey("rs.pharm.clients");
                builder.CloseComponent();
            }
        }
        // The confirm dialogs below sit outside the main div and are built in every state. Whether
        // each one shows depends only on its own field.
        builder.CloseElement();
        builder.AddMarkupContent(119, "\n\n");

        // Approving a request
        builder.OpenComponent<DsConfirm>(120);
        // The approve dialog's alternate button hands the same request to the decline dialog
        // through DeclineInstead.
        builder.AddComponentParameter(121, "Open", _approving is not null);
        builder.AddComponentParameter(122, "Title", "Approve " + Name(_approving) + "'s account?");
        builder.AddComponentParameter(123, "Body", ApproveBody(_approving));
        builder.AddComponentParameter(124, "ConfirmLabel", _busy ? "Approving" : "Approve");
        builder.AddComponentParameter(125, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(126, "AltLabel", "Decline instead");
        builder.AddComponentParameter(127, "AltDanger", true);
        builder.AddComponentParameter(128, "OnAlt", EventCallback.Factory.Create(this, DeclineInstead));
        builder.AddComponentParameter(129, "OnConfirm", EventCallback.Factory.Create(this, ApproveAsync));
        builder.AddComponentParameter(130, "OnCancel", EventCallback.Factory.Create(this, () => { _approving = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(131, "\n\n");

        // Declining a request
        builder.OpenComponent<DsConfirm>(132);
        builder.AddComponentParameter(133, "Open", _declining is not null);
        builder.AddComponentParameter(134, "Title", "Decline " + Name(_declining) + "'s request?");
        builder.AddComponentParameter(135, "Danger", true);
        builder.AddComponentParameter(136, "Body", "They are sent a text with the reason. They can ask again from the Pharmacy app.");
        builder.AddComponentParameter(137, "ConfirmLabel", _busy ? "Declining" : "Decline");
        // A reason of spaces only counts as empty.
        builder.AddComponentParameter(138, "ConfirmDisabled", _busy || _reason.Trim().Length == 0);
        builder.AddComponentParameter(139, "OnConfirm", EventCallback.Factory.Create(this, DeclineAsync));
        builder.AddComponentParameter(140, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _declining = null;
            _reason = string.Empty;
        }));
        builder.AddAttribute(141, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(142, "div");
            b.AddAttribute(143, "class", "ds-field");
            b.AddMarkupContent(144, "<label class=\"ds-field-label\" for=\"pharm-decline-reason\">Why it is declined<span class=\"ds-field-required\" aria-hidden=\"true\">*</span></label>\n");
            b.OpenElement(145, "textarea");
            b.AddAttribute(146, "id", "pharm-decline-reason");
            b.AddAttribute(147, "class", "ds-input");
            b.AddAttribute(148, "rows", "3");
            b.AddAttribute(149, "maxlength", "500");
            b.AddAttribute(150, "spellcheck", "true");
            b.AddAttribute(151, "lang", "en-NZ");
            b.AddAttribute(152, "aria-required", "true");
            b.AddAttribute(153, "readonly", _busy);
            // The value, the oninput binder and SetUpdatesAttributeName together bind the textarea
            // on each keystroke, so the confirm button's state follows the typing.
            b.AddAttribute(154, "value", BindConverter.FormatValue(_reason));
            b.AddAttribute(155, "oninput", EventCallback.Factory.CreateBinder(this, v => _reason = v, _reason));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(156, "\n\n");

        // Switching a person's account
        builder.OpenComponent<DsConfirm>(157);
        builder.AddComponentParameter(158, "Open", _switching is not null);
        builder.AddComponentParameter(159, "Title", SwitchTitle(_switching));
        // Danger styling applies only when the person is being switched off. The ?? false keeps
        // the closed dialog, with no person, non-danger.
        builder.AddComponentParameter(160, "Danger", _switching?.IsActive ?? false);
        builder.AddComponentParameter(161, "Body", SwitchBody(_switching));
        builder.AddComponentParameter(162, "ConfirmLabel", (_switching?.IsActive ?? false) ? "Switch off" : "Switch on");
        builder.AddComponentParameter(163, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(164, "OnConfirm", EventCallback.Factory.Create(this, SwitchAsync));
        builder.AddComponentParameter(165, "OnCancel", EventCallback.Factory.Create(this, () => { _switching = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(166, "\n\n");

        // The pharmacy form
        builder.OpenComponent<DsConfirm>(167);
        builder.AddComponentParameter(168, "Open", _formOpen);
        builder.AddComponentParameter(169, "Title", _editing is null ? "Add a pharmacy" : "Change " + _editing.Name);
        builder.AddComponentParameter(170, "Body", _editing is null
            ? "Only the name is needed. The email is needed before it can be given a login."
            : "The same words go to the old Pharmacy app while it still reads this pharmacy.");
        builder.AddComponentParameter(171, "ConfirmLabel", _busy ? "Saving" : _editing is null ? "Add pharmacy" : "Save");
        // The name is the only field required before saving. Other problems come back from the
        // server.
        builder.AddComponentParameter(172, "ConfirmDisabled", _busy || string.IsNullOrWhiteSpace(_fName));
        builder.AddComponentParameter(173, "OnConfirm", EventCallback.Factory.Create(this, SaveFormAsync));
        builder.AddComponentParameter(174, "OnCancel", EventCallback.Factory.Create(this, CloseForm));
        builder.AddAttribute(175, "ChildContent", (RenderFragment)(b =>
        {
            // An empty problem string shows no error box.
            if (_formProblem is { Length: > 0 } formProblem)
            {
                b.OpenComponent<DsStateInlineError>(176);
                b.AddComponentParameter(177, "Title", "That was not saved");
                b.AddComponentParameter(178, "Message", formProblem);
                b.CloseComponent();
            }

            b.OpenComponent<DsFormField>(179);
            b.AddComponentParameter(180, "Label", "Name");
            b.AddComponentParameter(181, "For", "pharm-name");
            b.AddComponentParameter(182, "Required", true);
            b.AddAttribute(183, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenComponent<DsInputText>(184);
                f.AddComponentParameter(185, "Id", "pharm-name");
                f.AddComponentParameter(186, "Value", _fName);
                f.AddComponentParameter(187, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _fName = v; _formProblem = null; }));
                f.CloseComponent();
            }));
            b.CloseComponent();
            b.AddMarkupContent(188, "\n");

            b.OpenComponent<DsFormField>(189);
            b.AddComponentParameter(190, "Label", "Email");
            b.AddComponentParameter(191, "For", "pharm-email");
            b.AddComponentParameter(192, "Hint", "Its login is made with this address.");
            b.AddAttribute(193, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenComponent<DsInputText>(194);
                f.AddComponentParameter(195, "Id", "pharm-email");
                f.AddComponentParameter(196, "Value", _fEmail);
                f.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _fEmail = v; _formProblem = null; }));
                f.CloseComponent();
            }));
            b.CloseComponent();
            b.AddMarkupContent(198, "\n");

            b.OpenComponent<DsFormField>(199);
            b.AddComponentParameter(200, "Label", "Phone");
            b.AddComponentParameter(201, "For", "pharm-phone");
            b.AddAttribute(202, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenComponent<DsInputText>(203);
                f.AddComponentParameter(204, "Id", "pharm-phone");
                f.AddComponentParameter(205, "Value", _fPhone);
                f.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _fPhone = v; _formProblem = null; }));
                f.CloseComponent();
            }));
            b.CloseComponent();
            b.AddMarkupContent(207, "\n");

            b.OpenComponent<DsFormField>(208);
            b.AddComponentParameter(209, "Label", "Address");
            b.AddComponentParameter(210, "For", "pharm-address");
            b.AddAttribute(211, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenComponent<DsInputText>(212);
                f.AddComponentParameter(213, "Id", "pharm-address");
                f.AddComponentParameter(214, "Value", _fAddress);
                f.AddComponentParameter(215, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _fAddress = v; _formProblem = null; }));
                f.CloseComponent();
            }));
            b.CloseComponent();
            b.AddMarkupContent(216, "\n");

            b.OpenElement(217, "div");
            b.AddAttribute(218, "class", "ds-field");
            b.OpenComponent<DsInputCheckbox>(219);
            b.AddComponentParameter(220, "Id", "pharm-test");
            b.AddComponentParameter(221, "Label", "Test pharmacy");
            b.AddComponentParameter(222, "Checked", _fIsTest);
            b.AddComponentParameter(223, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => { _fIsTest = v; _formProblem = null; }));
            b.CloseComponent();
            b.AddMarkupContent(224, "\n");
            b.AddMarkupContent(225, "<div class=\"ds-field-message\" data-tone=\"hint\">For trying the Pharmacy app, by the office or by a pharmacy. It can only be given test clients.</div>");
            b.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(226, "\n\n");

        // Giving a client to a pharmacy
        builder.OpenComponent<DsConfirm>(227);
        builder.AddComponentParameter(228, "Open", _assignOpen);
        builder.AddComponentParameter(229, "Title", "Give a client to a pharmacy");
        builder.AddComponentParameter(230, "Body", "The pharmacy sees them in the Pharmacy app straight away. A client has one pharmacy at a time.");
        builder.AddComponentParameter(231, "ConfirmLabel", _busy ? "Saving" : "Give to pharmacy");
        builder.AddComponentParameter(232, "ConfirmDisabled", _busy || _aPharmacy == 0 || _aClient == 0);
        builder.AddComponentParameter(233, "OnConfirm", EventCallback.Factory.Create(this, AssignAsync));
        builder.AddComponentParameter(234, "OnCancel", EventCallback.Factory.Create(this, CloseAssign));
        builder.AddAttribute(235, "ChildContent", (RenderFragment)(b =>
        {
            if (_formProblem is { Length: > 0 } assignProblem)
            {
                b.OpenComponent<DsStateInlineError>(236);
                b.AddComponentParameter(237, "Title", "That was not saved");
                b.AddComponentParameter(238, "Message", assignProblem);
                b.CloseComponent();
            }

            // With no centre loaded, the dialog body stops after any error.
            if (_centre is not { } ac) { return; }

            b.OpenComponent<DsFormField>(239);
            b.AddComponentParameter(240, "Label", "Pharmacy");
            b.AddComponentParameter(241, "For", "pharm-assign-pharmacy");
            b.AddComponentParameter(242, "Required", true);
            b.AddAttribute(243, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenElement(244, "select");
                f.AddAttribute(245, "id", "pharm-assign-pharmacy");
                f.AddAttribute(246, "class", "ds-input");
                f.AddAttribute(247, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChoosePharmacy(e.Value?.ToString())));
                f.OpenElement(248, "option");
                f.AddAttribute(249, "value", "0");
                f.AddAttribute(250, "selected", _aPharmacy == 0);
                f.AddContent(251, "Choose a pharmacy");
                f.CloseElement();
                // Only active pharmacies can be chosen. A test pharmacy gets a " (test)" suffix.
                foreach (var p in ac.Pharmacies.Where(x => x.IsActive))
                {
                    f.OpenElement(252, "option");
                    f.AddAttribute(253, "value", p.Id);
                    f.AddAttribute(254, "selected", _aPharmacy == p.Id);
                    f.AddContent(255, p.Name);
                    f.AddContent(256, p.IsTest ? " (test)" : "");
                    f.CloseElement();
                }
                f.CloseElement();
            }));
            b.CloseComponent();
            b.AddMarkupContent(257, "\n");

            b.OpenComponent<DsFormField>(258);
            b.AddComponentParameter(259, "Label", "Client");
            b.AddComponentParameter(260, "For", "pharm-assign-client");
            b.AddComponentParameter(261, "Required", true);
            // The hint, list label and empty text all follow AssignTestOnly, so they change as
            // soon as a test pharmacy is picked.
            b.AddComponentParameter(262, "Hint", AssignTestOnly
                ? "Test clients only. A test pharmacy can only be given a test client. Type part of a name to search."
                : "Clients with no pharmacy. Type part of a name to search.");
            b.AddAttribute(263, "ChildContent", (RenderFragment)(f =>
            {
                f.OpenComponent<PharmacyClientPicker>(264);
                f.AddComponentParameter(265, "Id", "pharm-assign-client");
                f.AddComponentParameter(266, "Candidates", AssignCandidates(ac));
                f.AddComponentParameter(267, "Value", _aClient);
                f.AddComponentParameter(268, "ValueChanged", EventCallback.Factory.Create<int>(this, v => { _aClient = v; _formProblem = null; }));
                f.AddComponentParameter(269, "ListLabel", AssignTestOnly ? "Test clients with no pharmacy" : "Clients with no pharmacy");
                f.AddComponentParameter(270, "NoneWords", AssignTestOnly ? "No test client is waiting for a pharmacy." : "No client is waiting for a pharmacy.");
                f.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(271, "\n\n");

        // Taking a client off a pharmacy
        builder.OpenComponent<DsConfirm>(272);
        builder.AddComponentParameter(273, "Open", _ending is not null);
        // The client and pharmacy names come from the pending row. While the dialog is closed they
        // are empty.
        builder.AddComponentParameter(274, "Title", $"Take {_ending?.ClientName} off {_ending?.PharmacyName}?");
        builder.AddComponentParameter(275, "Danger", true);
        builder.AddComponentParameter(276, "Body", _ending?.PharmacyName + " no longer sees them in the Pharmacy app. Their medicines and prescriptions are kept, and they can be given back to a pharmacy later.");
        builder.AddComponentParameter(277, "ConfirmLabel", _busy ? "Taking off" : "Take off");
        builder.AddComponentParameter(278, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(279, "OnConfirm", EventCallback.Factory.Create(this, EndAsync));
        builder.AddComponentParameter(280, "OnCancel", EventCallback.Factory.Create(this, () => { _ending = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(281, "\n\n");

        // Switching a login on
        builder.OpenComponent<DsConfirm>(282);
        builder.AddComponentParameter(283, "Open", _loginOn is not null);
        builder.AddComponentParameter(284, "Title", "Switch on " + _loginOn?.Name + "'s login?");
        builder.AddComponentParameter(285, "Body", LoginOnBody(_loginOn));
        // Without an email, confirming opens the edit form instead of calling the API. This label
        // says so before the office clicks.
        builder.AddComponentParameter(286, "ConfirmLabel", NoEmail(_loginOn) ? "Add an email address" : _busy ? "Switching on" : "Switch on");
        builder.AddComponentParameter(287, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(288, "OnConfirm", EventCallback.Factory.Create(this, LoginOnOrEditAsync));
        builder.AddComponentParameter(289, "OnCancel", EventCallback.Factory.Create(this, () => { _loginOn = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(290, "\n\n");

        // Switching a login off
        builder.OpenComponent<DsConfirm>(291);
        builder.AddComponentParameter(292, "Open", _loginOff is not null);
        builder.AddComponentParameter(293, "Title", "Switch off " + _loginOff?.Name + "'s login?");
        builder.AddComponentParameter(294, "Danger", true);
        builder.AddComponentParameter(295, "Body", "The pharmacy can no longer sign in to the Pharmacy app, and anyone signed in with it is signed out. Its people and what they recorded are kept.");
        builder.AddComponentParameter(296, "ConfirmLabel", _busy ? "Switching off" : "Switch off");
        builder.AddComponentParameter(297, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(298, "OnConfirm", EventCallback.Factory.Create(this, LoginOffAsync));
        builder.AddComponentParameter(299, "OnCancel", EventCallback.Factory.Create(this, () => { _loginOff = null; }));
        builder.CloseComponent();
        builder.AddMarkupContent(300, "\n\n");

        // A new password
        builder.OpenComponent<DsConfirm>(301);
        builder.AddComponentParameter(302, "Open", _newPassword is not null);
        builder.AddComponentParameter(303, "Title", "Give " + _newPassword?.Name + " a new password?");
        // This dialog only asks. NewPasswordAsync shows the new password in the panel above the
        // panes.
        builder.AddComponentParameter(304, "Body", "The old password stops working. The new one is shown once, so copy it before you leave this screen.");
        builder.AddComponentParameter(305, "ConfirmLabel", _busy ? "Setting" : "New password");
        builder.AddComponentParameter(306, "ConfirmDisabled", _busy);
        builder.AddComponentParameter(307, "OnConfirm", EventCallback.Factory.Create(this, NewPasswordAsync));
        builder.AddComponentParameter(308, "OnCancel", EventCallback.Factory.Create(this, () => { _newPassword = null; }));
        builder.CloseComponent();
    }
}
