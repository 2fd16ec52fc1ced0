/*
 * Builds the client's own team page: after checking sign-in and that the account is a client, it
 * loads the client's profile through the kept-answer store, then reads the manager and the roster
 * at the same time and renders one card from them. The render path picks an error, a loading
 * placeholder or the team card from shared fields that the load methods fill. A cascading
 * freshness tracker, when present, can call the refresh path, which repeats the whole load and
 * re-renders. The permission check has to finish first, because every later read and the cache key
 * use the client id it sets.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>My team for the client, who sits outside the Manage shell. One
/// person page: who manages them, who supports them, and how to reach both.</summary>
[Route("/myteam")]
[Layout(typeof(AppLayout))]
public class MyTeamCentre : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    /// <summary>The root provider, which outlives the shell swap.</summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>The tracker this centre's reads register with for refreshes.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The root provider's store of the answers already read.</summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// Created lazily on the first read of Kept from the root provider, so the store is shared
    /// beyond this component's lifetime.
    /// </summary>
    private KeptLoad? _kept;
    /// <summary>
    /// The registration returned by the tracker; it stays null when no tracker cascades in, and
    /// then refreshes never reach this page.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Set from the permission answer before LoadAsync runs; it keys both the cached profile and
    /// the roster request.
    /// </summary>
    private int _clientId;

    /// <summary>
    /// While this is null and no failure is set, the page shows the loading placeholder.
    /// </summary>
    private ProfileModel? _model;
    private YourManager.Manager? _manager;

    /// <summary>Whether the manager has been read, so their card can say it is absent
    /// rather than hold still waiting for an answer the centre already has.</summary>
    private bool _managerRead;

    /// <summary>The roster that answers who is rostered with them.</summary>
    private IReadOnlyList<ApptShiftCardDto>? _shifts;

    /// <summary>Why there is no roster to read, in plain words; null when there was
    /// one, or when it was refused (a refused roster has its own sentence).</summary>
    private string? _rosterWords;

    /// <summary>Whether the roster was refused, so the team card can say so rather
    /// than list nobody.</summary>
    private bool _rosterRefused;

    /// <summary>
    /// When set, it takes precedence over the other two views.
    /// </summary>
    private string? _failure;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "teams");
        builder.AddComponentParameter(4, "Title", "My team");
        builder.AddComponentParameter(5, "Meta", "Your manager and your support workers");
        // The header receives BuildActions as a fragment, so the manager buttons reflect _manager
        // each time the header renders.
        builder.AddComponentParameter(6, "Actions", (RenderFragment)BuildActions);
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "centre-body");
        if (_failure is not null)
        {
            builder.OpenComponent<DsStateInlineError>(9);
            builder.AddComponentParameter(10, "Title", "Your team did not load");
            builder.AddComponentParameter(11, "Message", _failure);
            builder.CloseComponent();
        }
        else if (_model is null)
        {
            builder.OpenComponent<DsStateLoading>(12);
            builder.AddComponentParameter(13, "Lines", 4);
            builder.AddComponentParameter(14, "Label", "Reading your team");
            builder.CloseComponent();
        }
        else
        {
            // The region gives BuildTeam its own sequence numbers, so its numbering, which starts
            // again at 0, does not clash with this method's.
            builder.OpenRegion(15);
            BuildTeam(builder, _model);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>The header's ways to reach the manager.</summary>
    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "mt-actions");
        // Until a manager has been read, only the empty wrapper span renders.
        if (_manager is { } manager)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "mt-mgr");
            builder.AddContent(4, "Your manager, ");
            builder.AddContent(5, manager.Name);
            builder.CloseElement();

            if (manager.Phone is { } phone)
            {
                builder.OpenElement(6, "a");
                builder.AddAttribute(7, "class", "ds-btn-primary");
                // TelNumber strips formatting for the link target, while the visible text keeps
                // the number as written.
                builder.AddAttribute(8, "href", "tel:" + TelNumber(phone));
                builder.AddAttribute(9, "aria-label", "Ring " + manager.Name + " on " + phone);
                builder.OpenComponent<DsStrokeIcon>(10);
                builder.AddComponentParameter(11, "Kind", "phone");
                builder.AddComponentParameter(12, "Size", "14px");
                builder.CloseComponent();
                builder.AddContent(13, "Ring ");
                builder.AddContent(14, phone);
                builder.CloseElement();
            }

            if (manager.Email is { } email)
            {
                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "class", "ds-btn-outline");
                builder.AddAttribute(17, "href", "mailto:" + email);
                builder.AddAttribute(18, "aria-label", "Email " + manager.Name);
                builder.OpenComponent<DsStrokeIcon>(19);
                builder.AddComponentParameter(20, "Kind", "email");
                builder.AddComponentParameter(21, "Size", "14px");
                builder.CloseComponent();
                builder.AddContent(22, "Email");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>The card of who supports them: the manager first, then everyone
    /// rostered with them, then what to say about the roster and reaching them.</summary>
    private void BuildTeam(RenderTreeBuilder builder, ProfileModel model)
    {
        // Missing dashboard staff or roster become empty inputs, so the team list is still built
        // when either read failed.
        var team = MyTeamWords.Team(
            model.Dashboard?.SupportStaff ?? new List<SupportStaffDto>(),
            _shifts ?? Array.Empty<ApptShiftCardDto>(),
            NzClock.Now,
            model.User.SupervisorId);
        // Chooses the wording of both notes below, which depends on whether the manager can be
        // rung.
        var managerHasPhone = _manager?.Phone is not null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dbtab mt-wrap");
        builder.AddAttribute(2, "data-solo", "1");
        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "db-card");

        builder.OpenComponent<DsCardHead>(5);
        builder.AddComponentParameter(6, "Title", "Who supports me");
        builder.AddComponentParameter(7, "Size", "body");
        builder.AddComponentParameter(8, "Rule", true);
        builder.AddComponentParameter(9, "Class", "mt-head");
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "db-body");

        if (_manager is { } manager)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pp");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "pav");
            builder.AddContent(16, Initials(manager.Name));
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "pt");
            builder.OpenElement(19, "b");
            builder.AddContent(20, manager.Name);
            builder.CloseElement();
            builder.OpenElement(21, "span");
            builder.AddContent(22, ProfileFormat.JoinMeta(new[] { "Your manager", manager.Role }));
            builder.CloseElement();
            builder.CloseElement();
            if (manager.Phone is { } phone)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "pn");
                builder.AddContent(25, phone);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Also shown when the roster was refused or could not be read; the note below then says
        // why.
        if (team.Count == 0)
        {
            builder.AddMarkupContent(26,
                "<span class=\"pempty\">No support worker has been rostered with you in the last six weeks.</span>");
        }

        foreach (var row in team)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "pp");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "pav");
            builder.AddContent(31, Initials(row.Name));
            builder.CloseElement();
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "pt");
            builder.OpenElement(34, "b");
            builder.AddContent(35, row.Name);
            builder.CloseElement();
            builder.OpenElement(36, "span");
            builder.AddContent(37, row.Line);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "mt-next");
            builder.AddMarkupContent(40, "<b>Next shift</b>");
            builder.OpenElement(41, "span");
            // Tells "roster never read" (_shifts null) apart from "read, but nothing booked for
            // this person".
            builder.AddContent(42, row.NextShift ?? (_shifts is null ? "Not known" : "None booked"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Only one roster note shows, and refusal comes first; LoadRosterAsync never sets both
        // fields in its refused and not-deployed branches.
        if (_rosterRefused)
        {
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "db-note");
            builder.AddContent(45, MyTeamWords.RosterRefused(managerHasPhone));
            builder.CloseElement();
        }
        else if (_rosterWords is { } words)
        {
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "db-note");
            builder.AddContent(48, words);
            builder.CloseElement();
        }

        // Shown once the manager read has finished, even when it found nobody.
        if (_managerRead)
        {
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "db-note");
            builder.AddContent(51, MyTeamWords.HowToReach(managerHasPhone));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account nothing is loaded; the visitor is sent home.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", forceLoad: false); return; }
        try
        {
            var permission = await Api.GetCurrentUserPermissionsAsync();
            // Non-clients are sent to the people page, and replace keeps this address out of the
            // browser history.
            if (!permission.IsClient) { Nav.NavigateTo("/people", forceLoad: false, replace: true); return; }
            _clientId = permission.UserId;
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); return; }

        // The ??= means the page registers with the tracker only once.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        await LoadAsync();
    }

    /// <summary>
    /// Ends the tracker registration so refreshes stop calling into a disposed component.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The tracker may call this outside the renderer's context, hence the render is requested
    /// through InvokeAsync.
    /// </summary>
    private async Task RefreshAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // A retry clears an earlier failure, so the loading view or the team can show again.
        _failure = null;
        try
        {
            // The key joins the person key with a "my-team" suffix; the callback assigns _model,
            // and StateHasChanged is passed to the store.
            await Kept.RunAsync(
                KeptKeys.Person(_clientId) + "my-team",
                () => ProfileModel.LoadAsync(Api, _clientId, null, null),
                read => _model = read,
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // A refresh that fails keeps a profile already held on screen; the error view appears
            // only when there is nothing to show.
            if (_model is null) _failure = ex.ToUserMessage();
            return;
        }

        // If the store produced no profile, the manager and roster reads are skipped and the page
        // stays on the placeholder.
        if (_model is null) return;
        StateHasChanged();

        // Both reads write separate fields, so they can run together; Loaded is reported only
        // after both have finished.
        await Task.WhenAll(LoadManagerAsync(_model), LoadRosterAsync());
        _freshnessSource?.Loaded();
    }

    private async Task LoadManagerAsync(ProfileModel model)
    {
        // The manager already held is passed along with the profile's user.
        _manager = await YourManager.ReadAsync(Api, model.User, _manager);
        // Set even when the read returns no manager, so the reach note still appears.
        _managerRead = true;
    }

    /// <summary>The roster between them; nobody rostered in the window is an empty
    /// list here, not an error.</summary>
    private async Task LoadRosterAsync()
    {
        // The date span comes from MyTeamWords and is based on today's New Zealand date.
        var (from, until) = MyTeamWords.RosterSpan(NzClock.Today);
        try
        {
            // Scoped to this client alone, and read as that client.
            var roster = await Api.GetRosterAsync(
                from, until, ApptRosterScope.Clients, people: new[] { _clientId }, asClientId: _clientId);
            _shifts = roster.Shifts;
            _rosterWords = null;
            _rosterRefused = false;
        }
        catch (ApiException api) when (api.StatusCode == System.Net.HttpStatusCode.NotFound && api is not ConnectivityException)
        {
            // The host has not deployed the read this surface uses yet.
            _shifts = null;
            // A 404 that did not come from the connectivity layer gets its own sentence and is not
            // treated as a refusal.
            _rosterWords = "Your roster is not on this app yet.";
            _rosterRefused = false;
        }
        catch (ApiException api) when (api.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
        {
            // Shifts are not in this account's scopes.
            _shifts = null;
            _rosterWords = null;
            // Unauthorized and Forbidden clear any held shifts and show the refused note instead.
            _rosterRefused = true;
        }
        catch (Exception ex)
        {
            // A held roster is not overwritten by a transient read failure.
            if (_shifts is null) { _rosterWords = ex.ToUserMessage(); _rosterRefused = false; }
        }
    }

    /// <summary>
    /// Keeps the digits, plus a '+' only when it is the first character; for example "+1 (23) 45-6"
    /// becomes "+123456", and a '+' found later is dropped.
    /// </summary>
    private static string TelNumber(string phone) =>
        new string(phone.Where((c, i) => char.IsDigit(c) || (c == '+' && i == 0)).ToArray());

    private static string Initials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // One word gives its first letter, and several give the first letters of the first and
        // last words, so "mary ann smith" gives "MS"; a blank name gives "?".
        return parts.Length switch
        {
            0 => "?",
            1 => parts[0][..1].ToUpperInvariant(),
            _ => (parts[0][..1] + parts[^1][..1]).ToUpperInvariant(),
        };
    }
}
