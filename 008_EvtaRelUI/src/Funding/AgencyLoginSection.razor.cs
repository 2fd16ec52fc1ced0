/*
 * Shows and edits one agency's shared login as a Blazor component. It fetches the login record for
 * AgencyId through the API client and keeps a working set of ticked site ids. It renders three
 * sections (the login, the houses it reaches, who signed in) and a confirm dialog for switching
 * off. Every change goes through RunAsync, which marks the component busy, calls the API, reloads
 * the record and keeps any password just given. Loads start when AgencyId changes, on retry after
 * a failed load, and when the cascaded freshness tracker asks. A reply that arrives after AgencyId
 * has changed is thrown away.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The agency's own shared login: the switch, its state, the houses it reaches, who has signed
/// in with it, and the last password that was given.
/// </summary>
public class AgencyLoginSection : ComponentBase, IDisposable
{
    /// <summary>
    /// A change of value makes OnParametersSetAsync clear the shown password and the last action
    /// problem, then load again.
    /// </summary>
    [Parameter, EditorRequired] public int AgencyId { get; set; }

    /// <summary>
    /// The host's tracker. When it asks for fresh data the login is loaded again, so the agency's
    /// details and who has signed in are brought up to date.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Handle returned by registering with the tracker; it stays null when no tracker cascades. It
    /// is told Loaded after each applied successful load and is disposed with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null until the first successful load and again after a failed one; while null, the render
    /// shows only the load error or nothing at all.
    /// </summary>
    private AgencyLoginDto? _login;

    /// <summary>
    /// Working copy of the ticked site ids, rebuilt from the server's Reaches flags on each applied
    /// load, so any reload drops unsaved ticks, including a freshness refresh.
    /// </summary>
    private HashSet<int> _sites = new();
    /// <summary>
    /// Starts at -1 so the first parameter set loads for any AgencyId other than -1.
    /// </summary>
    private int _loadedFor = -1;

    /// <summary>The last password that was given, shown this once. Does not outlive the section.</summary>
    private AgencyLoginGivenDto? _given;
    /// <summary>
    /// Set by any toggle, even one that puts a box back as it was, and cleared on each applied
    /// load; it alone decides whether Save is shown.
    /// </summary>
    private bool _sitesChanged;
    /// <summary>
    /// True while RunAsync is in flight; it disables every action button and every site checkbox.
    /// </summary>
    private bool _busy;
    private bool _confirmOff;
    /// <summary>
    /// Problem from a change, shown inside the login section; a load problem instead replaces the
    /// whole component with an error and a retry.
    /// </summary>
    private string? _problem;
    private string? _loadProblem;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var login = _login;
        // With no record, a load error gets a retry button; with no error either, the first load
        // is still pending and nothing renders.
        if (login is null)
        {
            var loadProblem = _loadProblem;
            if (loadProblem is not null)
            {
                builder.OpenComponent<DsStateInlineError>(118);
                builder.AddComponentParameter(119, "Title", "The agency login could not be loaded");
                builder.AddComponentParameter(120, "Message", loadProblem);
                builder.CloseComponent();
                builder.OpenElement(121, "button");
                builder.AddAttribute(122, "type", "button");
                builder.AddAttribute(123, "class", "fp-slink");
                // The retry calls LoadAsync directly; on success _loadProblem is cleared and the
                // re-render after the click shows the full sections.
                builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                builder.AddContent(125, "Try again ›");
                builder.CloseElement();
            }
            return;
        }

        // The login itself.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fp-sec");
        builder.AddAttribute(2, "aria-label", "Agency login");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fp-sh");
        builder.AddMarkupContent(5, "<span class=\"fp-st\">Agency login</span>\r\n            ");
        builder.OpenComponent<DsChip>(6);
        builder.AddComponentParameter(7, "Label", login.IsOn ? "On" : "Off");
        builder.AddComponentParameter(8, "Tone", login.IsOn ? "good" : "warn");
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n            <span class=\"fp-sp\"></span>");
        // A new password is offered only while the login is on and the record says it may be set.
        if (login.CanSetPassword && login.IsOn)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "fp-slink");
            builder.AddAttribute(13, "disabled", _busy);
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewPasswordAsync));
            builder.AddMarkupContent(15, "New password ›");
            builder.CloseElement();
        }
        if (login.CanChange)
        {
            if (login.IsOn)
            {
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "fp-slink");
                builder.AddAttribute(19, "disabled", _busy);
                // This button makes no API call; it only opens the DsConfirm rendered at the end,
                // whose confirm runs SwitchOffAsync.
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmOff = true; }));
                builder.AddMarkupContent(21, "Switch off ›");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "class", "fp-slink");
                builder.AddAttribute(25, "disabled", _busy);
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchOnAsync));
                builder.AddMarkupContent(27, "Switch on ›");
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.AddMarkupContent(28, "\r\n\r\n        ");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "fp-k");
        builder.AddContent(31, "One shared login for everybody this agency sends. It works on the site terminal only, and asks who is signing in every time.");
        builder.CloseElement();

        var username = login.Username;
        if (!string.IsNullOrEmpty(username))
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "fp-drow");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fp-drow-body");
            builder.AddMarkupContent(36, "<span class=\"fp-k\">Signs in as</span>");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "fp-v");
            builder.AddContent(39, username);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The email hint shows only while the login is off and the agency has no email.
        if (!login.HasEmail && !login.IsOn)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "fp-none");
            builder.AddContent(42, "Add the agency's email address first. A login needs one.");
            builder.CloseElement();
        }

        if (!login.HasOutsidePosition)
        {
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "fp-none");
            builder.AddContent(45, "No position is set as the agency login in Admin › Positions › Outside logins, so it has the agency's own permissions.");
            builder.CloseElement();
        }

        var given = _given;
        // The password shows only while _given holds a non-empty one; it is cleared on agency
        // change and after switching off, and RunAsync carries it across its reload.
        if (given is not null && !string.IsNullOrEmpty(given.Password))
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "fp-drow");
            builder.AddAttribute(48, "role", "status");
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "fp-drow-body");
            builder.AddMarkupContent(51, "<span class=\"fp-k\">Password, shown this once</span>\r\n                    ");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "fp-v");
            builder.AddContent(54, given.Password);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        var problem = _problem;
        if (problem is not null)
        {
            builder.OpenComponent<DsStateInlineError>(55);
            builder.AddComponentParameter(56, "Title", "That was not saved");
            builder.AddComponentParameter(57, "Message", problem);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The houses it reaches.
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "fp-sec");
        builder.AddAttribute(60, "aria-label", "Houses the agency login reaches");

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "fp-sh");
        builder.AddMarkupContent(63, "<span class=\"fp-st\">Houses it reaches</span>\r\n            ");
        builder.OpenComponent<DsChip>(64);
        // The count comes from the server's Reaches flags, not from the working ticks. With 3
        // sites reaching and a fourth ticked, it still shows 3 until Save succeeds and the reload
        // brings 4.
        builder.AddComponentParameter(65, "Label", login.Sites.Count(s => s.Reaches).ToString("N0"));
        builder.CloseComponent();
        // Save appears only after a toggle and only when changes are allowed.
        if (login.CanChange && _sitesChanged)
        {
            builder.AddMarkupContent(66, "<span class=\"fp-sp\"></span>\r\n                ");
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "class", "fp-slink");
            builder.AddAttribute(70, "disabled", _busy);
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSitesAsync));
            builder.AddMarkupContent(72, "Save ›");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (login.Sites.Count == 0)
        {
            builder.AddMarkupContent(73, "<span class=\"fp-none\">There are no sites yet.</span>");
        }

        foreach (var site in login.Sites)
        {
            builder.OpenComponent<DsInputCheckbox>(74);
            builder.AddComponentParameter(75, "Label", site.Name);
            // The tick state reads from _sites, so unsaved ticks stay visible across re-renders
            // until the next load.
            builder.AddComponentParameter(76, "Checked", _sites.Contains(site.SiteId));
            builder.AddComponentParameter(77, "Disabled", !login.CanChange || _busy);
            builder.AddComponentParameter(78, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, (bool on) => ToggleSite(site.SiteId, on)));
            builder.CloseComponent();
        }

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "fp-foot");
        builder.AddMarkupContent(81, "<span aria-hidden=\"true\">↗</span>");
        builder.OpenElement(82, "span");
        builder.AddContent(83, "The login reaches only the houses of the sites ticked here, never by team.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Who signed in with it.
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "fp-sec");
        builder.AddAttribute(86, "aria-label", "Who signed in");

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "fp-sh");
        builder.AddMarkupContent(89, "<span class=\"fp-st\">Who signed in</span>");
        builder.OpenComponent<DsChip>(90);
        builder.AddComponentParameter(91, "Label", login.SignIns.Count.ToString("N0"));
        builder.AddComponentParameter(92, "Kind", "count");
        builder.CloseComponent();
        builder.CloseElement();

        if (login.SignIns.Count == 0)
        {
            builder.AddMarkupContent(93, "<span class=\"fp-none\">Nobody has signed in with it yet.</span>");
        }

        foreach (var row in login.SignIns)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "fp-drow");
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "fp-drow-body");
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "fp-v");
            builder.AddContent(100, row.Name);
            builder.CloseElement();
            builder.AddMarkupContent(101, "\r\n                    ");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "fp-k");
            builder.AddContent(104, AgencyLoginWords.When(row));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "fp-foot");
        builder.AddMarkupContent(107, "<span aria-hidden=\"true\">↗</span>");
        builder.OpenElement(108, "span");
        builder.AddContent(109, "The name is typed at sign-in and is not checked. It goes on their notes and in the audit.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(110);
        builder.AddComponentParameter(111, "Open", _confirmOff);
        builder.AddComponentParameter(112, "Title", "Switch the agency login off?");
        builder.AddComponentParameter(113, "Body", "Nobody can sign in with it, and anybody signed in with it now is signed out.");
        builder.AddComponentParameter(114, "ConfirmLabel", "Switch off");
        builder.AddComponentParameter(115, "Danger", true);
        // SwitchOffAsync closes the dialog itself before calling the API.
        builder.AddComponentParameter(116, "OnConfirm", EventCallback.Factory.Create(this, SwitchOffAsync));
        builder.AddComponentParameter(117, "OnCancel", EventCallback.Factory.Create(this, () => { _confirmOff = false; }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // With no cascaded tracker nothing is registered, and the data is refreshed only by an
        // agency change, a retry or an action.
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this outside a UI event, so no re-render follows by itself;
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // Re-renders of the parent with the same agency set parameters again; this guard stops
        // them from fetching again.
        if (AgencyId == _loadedFor) return;
        _loadedFor = AgencyId;
        // Per-agency state is cleared before the fetch, so a password given for the previous
        // agency is never shown against the new one.
        _given = null;
        _problem = null;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // A reply for an agency this section has since left is dropped.
        var agency = AgencyId;
        try
        {
            var login = await Api.GetAgencyLoginAsync(agency);
            // AgencyId may have changed while the call was awaited; the early return also skips
            // the site rebuild below, so the current agency's ticks stay untouched.
            if (agency != AgencyId) return;
            _login = login;
            _loadProblem = null;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (agency != AgencyId) return;
            // Clearing the record on failure switches the view to the load error with its retry
            // button.
            _login = null;
            _loadProblem = ex.ToUserMessage();
        }

        // Rebuild example: sites A (reaches), B (not) and C (reaches) give {A, C}. After a failed
        // load _login is null and the set is empty.
        _sites = _login?.Sites.Where(s => s.Reaches).Select(s => s.SiteId).ToHashSet()
            ?? new HashSet<int>();
        _sitesChanged = false;
    }

    private void ToggleSite(int siteId, bool on)
    {
        // Adding an id already present or removing one that is absent leaves the set unchanged,
        // but the change flag is still raised.
        if (on) _sites.Add(siteId);
        else _sites.Remove(siteId);
        _sitesChanged = true;
    }

    private Task SwitchOnAsync() => RunAsync(async () =>
    {
        // The server returns the newly given password here; RunAsync keeps it on show through its
        // reload.
        _given = await Api.SwitchAgencyLoginOnAsync(AgencyId);
    });

    private Task NewPasswordAsync() => RunAsync(async () =>
    {
        _given = await Api.NewAgencyLoginPasswordAsync(AgencyId);
    });

    private async Task SwitchOffAsync()
    {
        // Closing the dialog first keeps it from staying open during the request, and it stays
        // closed if the request fails.
        _confirmOff = false;
        await RunAsync(async () =>
        {
            await Api.SwitchAgencyLoginOffAsync(AgencyId);
            // Cleared after the call so RunAsync captures null and the old password is not put
            // back after switching off.
            _given = null;
        });
    }

    private Task SaveSitesAsync() => RunAsync(
        () => Api.SetAgencyLoginSitesAsync(AgencyId,
            new SetAgencySitesRequest { SiteIds = _sites.ToList() }));

    private async Task RunAsync(Func<Task> act)
    {
        _busy = true;
        // The previous action problem is cleared so only the outcome of this action is shown.
        _problem = null;
        try
        {
            await act();
            var given = _given;
            await LoadAsync();
            // The password given by the step above stays on show after the reload.
            _given = given;
        }
        catch (Exception ex)
        {
            // LoadAsync catches its own failures, so this catches only failures of the action
            // itself. If the action succeeds but the reload fails, the load error view is shown
            // instead.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and failure alike, so the controls are enabled again; the re-render
            // after the event handler shows the final state.
            _busy = false;
        }
    }
}
