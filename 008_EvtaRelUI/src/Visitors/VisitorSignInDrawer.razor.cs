/*
 * Renders a drawer form through which reception signs a visitor in, building the markup by hand in
 * the render tree. On start it settles the office, registers the form with the editor registry so
 * unsaved work can be reported, and starts reading who can be visited at that office. Picking
 * another office clears the picked host and reads the hosts again, and a reply for an office no
 * longer picked is dropped. Saving checks the form's problems first, then calls the API and hands
 * the new entry to OnSignedIn, or keeps a failure message for the drawer's foot.
 */
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// Signs in a visitor the kiosk could not sign in. The visit is recorded as signed in by
/// reception.
/// </summary>
public class VisitorSignInDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Holds every value typed or picked; its Problems() list drives both the field markers and the
    /// foot message, and ToRequest() builds the API request from it.
    /// </summary>
    private readonly VisitorSignInForm _form = new();
    /// <summary>
    /// Null when no office is picked, while hosts are being read, or after a failed read; an empty
    /// list means the office has nobody who can be visited.
    /// </summary>
    private List<VisitorHostDto>? _hosts;
    /// <summary>
    /// Set only by a failed host read for the office that is still picked; it replaces the host
    /// select.
    /// </summary>
    private string? _hostsProblem;
    /// <summary>
    /// The last save failure, cleared at the start of each save attempt.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while the API call runs; it turns away repeat saves, shows the busy label, and stops
    /// the registry from reporting the form as unsaved work.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// False until the first save attempt, so an untouched form shows no problems; after that the
    /// markers follow each edit.
    /// </summary>
    private bool _tried;
    /// <summary>
    /// Registration with the editor registry, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// The office the drawer opens at, when it is an active one. Otherwise falls back to the
    /// only active office, and to none when there are several.
    /// </summary>
    [Parameter] public int? OfficeId { get; set; }

    /// <summary>The offices to choose from. Only active ones are offered.</summary>
    [Parameter, EditorRequired] public List<VisitorOfficeDto> Offices { get; set; } = [];

    /// <summary>
    /// The drawer always renders with Open set to true, so closing is left to the parent handling
    /// this callback.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Carries the new entry back.</summary>
    [Parameter] public EventCallback<VisitorLogEntryDto> OnSignedIn { get; set; }

    /// <summary>
    /// Its Closed value is handed to the editor registry; without a cascading lifetime the default
    /// value is passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Sequence numbers 0 to 88 stay fixed per source position across both build methods, because
    /// the render diff relies on them. New elements need new numbers, and loop bodies reuse the
    /// same numbers on each pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(3, "Kicker", "Visitors");
        builder.AddComponentParameter(4, "Title", "Sign someone in");
        builder.AddComponentParameter(5, "Subtitle",
            "For someone the kiosk could not sign in. They are recorded as signed in by reception.");
        builder.AddComponentParameter(6, "SaveLabel", "Sign in");
        builder.AddComponentParameter(7, "Busy", _saving);
        builder.AddComponentParameter(8, "BusyLabel", "Signing in…");
        builder.AddComponentParameter(9, "OnSave", EventCallback.Factory.Create(this, SignInAsync));
        // Read again on every render, so after a failed attempt the foot changes as the user
        // edits.
        builder.AddComponentParameter(10, "Failure", FootProblem);
        // The fields are passed as a RenderFragment so they render inside the drawer's body.
        builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildFields);
        builder.CloseComponent();
    }

    private void BuildFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "label");
        builder.AddAttribute(13, "class", "dfield");
        // Markers match by exact text, so this string must stay the same as the one Problems()
        // returns, or the marker never shows.
        builder.AddAttribute(14, "data-bad", Shows("Pick the office they are at.") ? "1" : null);
        builder.AddMarkupContent(15, "<span class=\"dlab\"><span>Office</span></span> ");
        builder.OpenElement(16, "select");
        builder.AddAttribute(17, "value", _form.OfficeId?.ToString() ?? "");
        builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickOffice));
        builder.OpenElement(19, "option");
        // Empty value, so choosing this placeholder parses to no office in PickOffice.
        builder.AddAttribute(20, "value");
        builder.AddContent(21, "Pick the office");
        builder.CloseElement();
        // Inactive offices are left out even if one is the picked office.
        foreach (var office in Offices.Where(o => o.IsActive))
        {
            builder.OpenElement(22, "option");
            builder.AddAttribute(23, "value", office.Id);
            builder.AddContent(24, office.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, " ");

        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "dfield");
        builder.AddAttribute(28, "data-bad", Shows("Type the visitor's full name.") ? "1" : null);
        builder.AddMarkupContent(29, "<span class=\"dlab\"><span>Their full name</span></span> ");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "id", "vi-in-name");
        builder.AddAttribute(32, "maxlength", "200");
        builder.AddAttribute(33, "autocomplete", "off");
        builder.AddAttribute(34, "value", _form.FullName);
        builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _form.FullName = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(36, " ");

        builder.OpenElement(37, "label");
        builder.AddAttribute(38, "class", "dfield");
        builder.AddMarkupContent(39, "<span class=\"dlab\"><span>Company</span><span>Optional</span></span> ");
        builder.OpenElement(40, "input");
        builder.AddAttribute(41, "maxlength", "200");
        builder.AddAttribute(42, "autocomplete", "off");
        builder.AddAttribute(43, "value", _form.Company);
        builder.AddAttribute(44, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _form.Company = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, " ");

        builder.OpenElement(46, "label");
        builder.AddAttribute(47, "class", "dfield");
        builder.AddMarkupContent(48,
            "<span class=\"dlab\"><span>Mobile number</span><span>Optional. Shown on the roll call</span></span> ");
        builder.OpenElement(49, "input");
        builder.AddAttribute(50, "type", "tel");
        builder.AddAttribute(51, "maxlength", 30);
        builder.AddAttribute(52, "autocomplete", "off");
        builder.AddAttribute(53, "value", _form.Mobile);
        builder.AddAttribute(54, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _form.Mobile = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, " ");

        builder.OpenElement(56, "label");
        builder.AddAttribute(57, "class", "dfield");
        builder.AddAttribute(58, "data-bad", Shows("Pick the person they are here to see.") ? "1" : null);
        builder.AddMarkupContent(59, "<span class=\"dlab\"><span>Here to see</span></span>");
        // The branches follow the host read in order: no office, still reading, read failed, empty
        // result, then the list.
        if (_form.OfficeId is null)
        {
            builder.AddMarkupContent(60, "<span class=\"dhint\">Pick the office first.</span>");
        }
        else if (_hosts is null && _hostsProblem is null)
        {
            builder.AddMarkupContent(61,
                "<span class=\"dhint\" role=\"status\">Reading who can be visited here…</span>");
        }
        else if (_hostsProblem is string hostsProblem)
        {
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "class", "dbad");
            builder.AddAttribute(64, "role", "alert");
            builder.AddContent(65, hostsProblem);
            builder.CloseElement();
        }
        else if (_hosts is { Count: 0 })
        {
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "dhint");
            builder.AddAttribute(68, "role", "status");
            builder.AddContent(69, "Nobody can be visited at this office yet. Set who can in the Offices tab.");
            builder.CloseElement();
        }
        else if (_hosts is List<VisitorHostDto> hosts)
        {
            builder.OpenElement(70, "select");
            builder.AddAttribute(71, "value", _form.Host?.Id.ToString() ?? "");
            builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickHost));
            builder.OpenElement(73, "option");
            builder.AddAttribute(74, "value");
            builder.AddContent(75, "Pick the person");
            builder.CloseElement();
            foreach (var host in hosts)
            {
                builder.OpenElement(76, "option");
                builder.AddAttribute(77, "value", host.Id);
                // The whole list is passed so the option text can take the other hosts into
                // account.
                builder.AddContent(78, VisitorRules.HostOption(host, hosts));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Shown below whichever branch rendered, whenever CannotTellLine returns text for the
        // picked host.
        if (_form.Host is VisitorHostDto picked && VisitorSignInForm.CannotTellLine(picked) is string cannotTell)
        {
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "dnote");
            builder.AddAttribute(81, "data-tone", "warn");
            builder.AddAttribute(82, "role", "note");
            builder.AddContent(83, cannotTell);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(84, " ");

        builder.OpenComponent<DsInputCheckbox>(85);
        builder.AddComponentParameter(86, "Label", "They need help to leave the building in an emergency");
        builder.AddComponentParameter(87, "Checked", _form.NeedsHelp);
        builder.AddComponentParameter(88, "CheckedChanged",
            EventCallback.Factory.Create<bool>(this, v => _form.NeedsHelp = v));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        var active = Offices.Where(o => o.IsActive).ToList();
        // Example: OfficeId 7 with offices 3 and 7 active gives 7; OfficeId 9 with only office 3
        // active gives 3; no OfficeId with 3 and 7 active gives none, so the user must pick one.
        _form.OfficeId = OfficeId is int given && active.Any(o => o.Id == given)
            ? given
            : active.Count == 1 ? active[0].Id : null;
        // The lambda names the work only while the form has been started and no save is running,
        // and yields null otherwise.
        _tracked = Editors.Track(() => _form.Started && !_saving ? "Sign a visitor in" : null,
            Lifetime?.Closed ?? default);
        // Not awaited; LoadHostsAsync catches its own API failures and requests a render when
        // done.
        _ = LoadHostsAsync();
    }

    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Returns false before the first save attempt, whatever the form holds.
    /// </summary>
    private bool Shows(string problem) => _tried && _form.Problems().Contains(problem);

    /// <summary>
    /// The form's problems once a save has been tried, otherwise the last save failure.
    /// </summary>
    private string? FootProblem
    {
        get
        {
            if (_tried)
            {
                var problems = _form.Problems();
                // Problems are joined with spaces into one line; with none, the getter falls
                // through to the last save failure.
                if (problems != null && problems.Count > 0) return string.Join(" ", problems);
            }
            return _problem;
        }
    }

    /// <summary>
    /// Picking an office changes who can be visited, so the picked host is cleared and the
    /// hosts for the new office are read.
    /// </summary>
    private void PickOffice(ChangeEventArgs e)
    {
        // A non-numeric value, such as the empty placeholder, leaves no office picked, and the
        // load then returns without reading.
        _form.OfficeId = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        // Cleared before the read starts, because a host picked at the old office does not belong
        // to the new one.
        _form.Host = null;
        _ = LoadHostsAsync();
    }

    /// <summary>
    /// Reads who can be visited at the picked office. A reply for an office that is no
    /// longer picked is dropped.
    /// </summary>
    private async Task LoadHostsAsync()
    {
        // Clearing first puts the host field into its reading state on the next render.
        _hosts = null;
        _hostsProblem = null;
        // With no office there is nothing to read, and no render is requested here.
        if (_form.OfficeId is not int officeId) return;
        try
        {
            var hosts = await VisitorLogApi.GetVisitorHostsAsync(Api, officeId);
            // Example: office 3 is picked, then 5 before the reply for 3 arrives; when it lands
            // OfficeId is 5, so that list is dropped and the reply for 5 fills the field.
            if (_form.OfficeId == officeId) _hosts = hosts;
        }
        catch (Exception ex)
        {
            if (_form.OfficeId == officeId)
                _hostsProblem = "Who can be visited here could not be read. " + ex.ToClause();
        }
        // InvokeAsync is used because the code after the await may not run on the renderer's
        // context; a render is requested even when the reply was dropped.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// An id not in the loaded list, or the placeholder, leaves no host picked.
    /// </summary>
    private void PickHost(ChangeEventArgs e) => _form.Host =
        int.TryParse(e.Value?.ToString(), out var id)
            ? _hosts?.FirstOrDefault(h => h.Id == id)
            : null;

    private async Task SignInAsync()
    {
        // A second click while a save runs is ignored.
        if (_saving) return;
        _tried = true;
        _problem = null;
        // Problems stop the save before any call, and because _tried is now set they show at the
        // fields and in the foot.
        if (_form.Problems().Count > 0) return;

        _saving = true;
        try
        {
            var entry = await VisitorLogApi.VisitorSignInByStaffAsync(Api, _form.ToRequest());
            // The parent receives the entry while _saving is still true.
            await OnSignedIn.InvokeAsync(entry);
        }
        catch (Exception ex)
        {
            // When the request may have reached the server, a retry could sign the visitor in
            // twice, so the message asks the user to check the list first.
            _problem = ex.MayHaveLanded()
                ? $"The answer did not come back, so {_form.FullName.Trim()} may already be signed "
                + "in. Look on the list before trying again."
                : $"{_form.FullName.Trim()} was not signed in. " + ex.ToClause();
        }
        finally
        {
            // Cleared after success and after failure, so the drawer always leaves its busy state.
            _saving = false;
        }
    }

    /// <summary>
    /// Only passes the drawer's close request on to the parent.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();
}
