using System.Globalization;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Mail;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using Raldalio.Client.Modules;
using Raldalio.Client.Teams;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Shell;
using Raldalio.Core.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Your own preferences: how the app looks and reads, the top bar, where team lists start, the roster, notifications,
/// reminders, chart colours and tours. Most of them are saved against your account rather than against a computer.
/// </summary>
public partial class PreferencesPane : ComponentBase, IDisposable
{
    private bool _readAdministrator;
    private bool _readClient;

    /// <summary>What went wrong saving an appearance choice, or null.</summary>
    private string? _appearanceFailure;

    /// <summary>What went wrong saving a text size or typeface, or null.</summary>
    private string? _readingFailure;

    /// <summary>What went wrong saving a scrollbar choice, or null.</summary>
    private string? _scrollbarFailure;

    /// <summary>What went wrong saving a team default, or null.</summary>
    private string? _teamFailure;

    private string? _notificationFailure;

    /// <summary>How many teams you lead, worked out once with the rest of what you are shown.</summary>
    private int _ledTeams;

    /// <summary>Whether your home centre runs appointments, worked out once with the rest of what you are shown.</summary>
    private bool _appointmentsOn;

    /// <summary>Which of your organisation's email alerts are on, read when this page opens. Null when it could not be read.</summary>
    private MyAlertSwitchesDto? _organisation;

    /// <summary>Whether you hold a permission, read from what the server sends with your account.</summary>
    private Func<string, bool>? _holds;

    /// <summary>The section page the areas sit on, so a heading can be brought into view.</summary>
    private DsSectionPage? _page;

    private string? _coloursFailure;
    private string? _reminderFailure;
    private string? _captionFailure;
    private string? _rosterFailure;

    private List<SettingOption> _themeOptions = new();
    private List<SettingOption> _accentOptions = new();
    private List<SettingOption> _scaleOptions = new();
    private List<SettingOption> _typefaceOptions = new();
    private List<TeamChoice> _teams = new();
    private IReadOnlySet<string> _centres = new HashSet<string>();

    /// <summary>The notification groups shown to staff, each with the kinds it holds.</summary>
    private static readonly IReadOnlyList<(string Id, string Label, string[] Kinds)> LeaderGroups = new[]
    {
        ("set-n-teams", "Your teams", new[] { "staffAdded", "formFiled", "formDecided", "formWaiting", "coverAsked", "coverOffered", "coverDecided", "shiftChanged" }),
        ("set-n-medicines", "Medicines", new[] { "medicineNotGiven" }),
        ("set-n-reception", "At reception", new[] { "visitorArrived", "visitorStillIn" }),
        ("set-n-pharmacies", "Pharmacies", new[] { "pharmacyRequest" }),
        ("set-n-threads", "", new[] { "mailMessage" }),
        ("set-n-sent", "What you sent", new[] { "feedbackAnswered" }),
        ("set-n-people", "People in your teams", new[] { "birthday", "detailsChanged", "serviceChanged", "exitCompleted", "planSentToNasc", "journalStraightOn", "earlyFinish", "missedCheckIn", "cannotCome", "runningLate" }),
    };

    /// <summary>The notification groups shown to clients.</summary>
    private static readonly IReadOnlyList<(string Id, string Label, string[] Kinds)> ClientGroups = new[]
    {
        ("set-n-support", "About your support", new[] { "appointmentChanged", "claimReviewed", "planChanged", "feedbackAnswered" }),
        ("set-n-threads", "", new[] { "mailMessage" }),
    };

    /// <summary>What picking a different team does, one choice apiece.</summary>
    private static readonly (bool Together, string Name, string Why)[] TeamTabsOptions =
    {
        (false, "Only that list changes", "Each tab keeps its own team"),
        (true, "Every tab on the page changes", "The team you pick follows you across the tabs"),
    };

    [Inject]
    private AuthFlow Auth { get; set; } = default!;

    [Inject]
    private MailUnread Unread { get; set; } = default!;

    [Inject]
    private ViewAsState ViewAs { get; set; } = default!;

    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    [Inject]
    private ChartColours Colours { get; set; } = default!;

    [Inject]
    private PersonalPreferences Prefs { get; set; } = default!;

    [Inject]
    private ThemeState Themes { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    private async Task ChooseTeamTabsAsync(bool together)
    {
        if (together == Prefs.TeamTabsTogether)
        {
            return;
        }

        _teamFailure = null;
        try
        {
            await Prefs.SetTeamTabsTogetherAsync(together);
        }
        catch
        {
            _teamFailure = "That could not be saved, so the team button works as it did before.";
        }
    }

    /// <summary>The id of the threads group's heading.</summary>
    private const string ThreadsGroupId = "set-n-threads";

    private async Task ChooseTeamAsync(ChangeEventArgs e)
    {
        int? team = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        _teamFailure = null;
        try
        {
            await Prefs.SetDefaultTeamAsync(team);
        }
        catch
        {
            _teamFailure = "That could not be saved, so lists will start where they did before.";
        }
    }

    /// <summary>Whether tours are kept from starting by themselves on this computer.</summary>
    private bool _toursOff;

    /// <summary>How many tours have been seen on this computer.</summary>
    private int _toursSeen;

    private string? _toursSaid;

    private IJSObjectReference? _tours;

    /// <summary>Reads whether tours are kept from starting by themselves on this computer, and how many have been seen.</summary>
    private async Task ReadToursAsync()
    {
        try
        {
            // The module is imported once and kept; the three tour calls share it, and Dispose
            // releases it.
            _tours ??= await Js.InvokeAsync<IJSObjectReference>("import",
                "./_content/EvtaRel.UI/tour.js");
            _toursOff = await _tours.InvokeAsync<bool>("needsTurningBack", TourPerson);
            _toursSeen = await _tours.InvokeAsync<int>("seenCount", TourPerson);
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException
            or JSDisconnectedException)
        {
        }
    }

    private async Task ChooseToursAsync(bool start)
    {
        try
        {
            _tours ??= await Js.InvokeAsync<IJSObjectReference>("import",
                "./_content/EvtaRel.UI/tour.js");
            // The script stores "off", so the switch's value is inverted on the way in and on the
            // way back.
            await _tours.InvokeVoidAsync("setOff", !start, TourPerson);
            // Set only after the script call returns, so a failure leaves the switch showing what
            // is really stored.
            _toursOff = !start;
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException
            or JSDisconnectedException)
        {
        }
    }

    private async Task ShowToursAgainAsync()
    {
        try
        {
            _tours ??= await Js.InvokeAsync<IJSObjectReference>("import",
                "./_content/EvtaRel.UI/tour.js");
            // The count returned decides between the singular and plural wording: 1 gives "It is
            // back", anything else "They are back".
            var put = await _tours.InvokeAsync<int>("clearSeen", TourPerson);
            // Zeroing the count hides the "Show them again" button until tours are seen again.
            _toursSeen = 0;
            _toursSaid = put == 1 ? "It is back, and starts again the next time you open its screen."
                : "They are back. Each one starts again the next time you open its screen.";
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException
            or JSDisconnectedException)
        {
        }
    }

    private string AppearanceNow =>
        !Themes.CurrentThemeTakesAccent ? SettingsWords.ThemeName(Themes.CurrentTheme)
        : SettingsWords.ThemeName(Themes.CurrentTheme) + " · " + AccentName(Themes.CurrentAccent)
            + (Themes.MoreColour ? " · More colour" : "");

    private string AccentName(string accent) =>
        accent == Themes.DefaultAccent ? "Your provider's" : accent;

    /// <summary>
    /// This pane's registration with the freshness tracker, taken back when the pane is disposed.
    /// Null when there is no tracker.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>Where the team list reports that it has loaded, and from where it is asked to load again.</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    protected override void OnInitialized()
    {
        Themes.Changed += OnThemeChanged;
        ViewAs.Changed += OnViewAsChanged;
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
    }

    public void Dispose()
    {
        Themes.Changed -= OnThemeChanged;
        ViewAs.Changed -= OnViewAsChanged;
        _freshnessSource?.Dispose();
        // Dispose is synchronous, so the module is released without waiting, and the continuation
        // swallows any failure, such as a lost circuit, so it never surfaces as an unobserved task
        // exception.
        _tours?.DisposeAsync().AsTask().ContinueWith(_ => { }, TaskScheduler.Default);
    }

    private void OnThemeChanged() => InvokeAsync(StateHasChanged);

    private void OnViewAsChanged()
    {
        // Everything read for the previous identity is cleared before re-reading, so a failed read
        // shows nothing rather than what applied to the person viewed before.
        InvokeAsync(async () => { _readAdministrator = false; _readClient = false; _centres = new HashSet<string>(); _ledTeams = 0; _appointmentsOn = false; _organisation = null; await ReadWhatAppliesAsync(); await BuildTeamsAsync(); StateHasChanged(); });
    }

    private async Task RefreshForPillAsync()
    {
        await BuildTeamsAsync();
        // The tracker may call from outside the renderer's context, so the render is marshalled
        // back through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // Built here without swatches so the theme buttons render at once; the swatch colours can
        // only be read after the first render, when the lists are rebuilt.
        BuildThemes(null);
        BuildScales();
        BuildTypefaces();
        await ReadWhatAppliesAsync();
        await BuildTeamsAsync();
    }

    /// <summary>Reads what decides which areas and notifications apply to you: your position, the centres you reach, the teams
    /// you lead and your organisation's email alerts.</summary>
    private async Task ReadWhatAppliesAsync()
    {
        try
        {
            var me = await Api.GetCurrentUserPermissionsAsync();
            _readAdministrator = me.IsAdministrator;
            _readClient = me.IsClient;
            _centres = ShellRailRules.CentresFor(_readAdministrator, me.RoleRank, me.HasPermission, me.DecidesAccessRequests,
                me.RoleName, me.ReachesHouse, me.AppointmentsOn, me.IsClient, false, false,
                ModuleSurfaces.SetOf(me), me.DemoOn);
            _appointmentsOn = me.AppointmentsOn;
            // Administrators are treated as holding every permission.
            _holds = k => me.IsAdministrator || me.HasPermission(k);
            if (!me.IsClient)
            {
                // Clients lead no teams, so the call is skipped and the count stays 0.
                _ledTeams = await LedTeamsAsync();
            }

            // Read last, so a failure earlier leaves this null as well.
            _organisation = await Api.GetMyAlertSwitchesAsync();
        }
        catch
        {
            // Nothing is shown until it is known, so a guess should not be shown either.
        }
    }

    private async Task<int> LedTeamsAsync()
    {
        try
        {
            // A null list counts as no teams, and a failure as 0 rather than abandoning what has
            // already been read.
            return (await Api.GetMyLedTeamsAsync())?.Count ?? 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>Which area of the pane to bring into view, if any.</summary>
    [Parameter]
    public string? Reveal { get; set; }

    /// <summary>The visit carried with the reveal, so asking for the same area again comes back as a request and really goes.</summary>
    [Parameter]
    public int RevealVisit { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Swatches and the tour script need the browser, which is only reachable once the page has
        // rendered, so this runs only after the first render.
        if (!firstRender)
        {
            return;
        }

        await BuildColourOptionsAsync();
        await ReadToursAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Reads the colours the options show on them and builds both lists from one reading. The theme's own colours sit on
    /// the swatch, so the picker shows each theme as it really looks, even for the high-contrast themes.
    /// </summary>
    private async Task BuildColourOptionsAsync()
    {
        var swatches = await Themes.ReadSwatchesAsync();
        BuildThemes(swatches);
        BuildAccents(swatches);
    }

    private void BuildThemes(ThemeState.Swatches? swatches)
    {
        // Without swatches every option carries a null swatch, which the markup leaves out.
        _themeOptions = Themes.Themes
            .OrderBy(SettingsWords.ThemeOrder)
            .Select(t => new SettingOption(t, SettingsWords.ThemeName(t), SettingsWords.ThemeWhy(t),
                swatches is not null && swatches.Themes.TryGetValue(t, out var swatch) ? swatch : null))
            .ToList();
    }

    private void BuildAccents(ThemeState.Swatches? swatches)
    {
        // An accent is a choice within a theme that takes one, so the high-contrast themes come without them.
        _accentOptions = !Themes.CurrentThemeTakesAccent ? new List<SettingOption>()
            : Themes.Accents
                .Select(a => new SettingOption(a, AccentName(a),
                    a == Themes.DefaultAccent ? "Your provider's brand colour" : string.Empty,
                    swatches!.Accents.TryGetValue(a, out var swatch) ? swatch : null))
                .ToList();
    }

    private void BuildScales()
    {
        _scaleOptions = Themes.Scales
            .Select(s => new SettingOption(s, SettingsWords.ScaleName(s), SettingsWords.ScaleWhy(s), null))
            .ToList();
    }

    private void BuildTypefaces()
    {
        _typefaceOptions = Themes.Typefaces
            .Select(t => new SettingOption(t, SettingsWords.TypefaceName(t), SettingsWords.TypefaceWhy(t), null))
            .ToList();
    }

    /// <summary>
    /// The default face carries an empty mark, so no data-typeface rule overrides it; every other
    /// key is lowercased to match its mark.
    /// </summary>
    private string TypefaceMark(string key) => key == "SegoeUI" ? string.Empty : key.ToLowerInvariant();

    /// <summary>The choices for where team lists start: your team, everyone you can see, then each team by name.
    /// Empty when the teams could not be read.</summary>
    private async Task BuildTeamsAsync()
    {
        var choices = new List<TeamChoice> { new(null, "My team"), new(0, "Everyone I can see") };
        try
        {
            var menu = new TeamScopeState();
            await menu.LoadAsync(Api);
            if (menu.Note is { } note)
            {
                // A note from the loader counts as failure, so the list is emptied rather than
                // showing a partial one.
                throw new InvalidOperationException(note);
            }

            // Reported only once the teams are really read, so the freshness pill never shows a
            // failed load as fresh.
            _freshnessSource?.Loaded();
            choices.AddRange(menu.Teams
                .Where(t => t.Key != "my")
                .OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(t => new TeamChoice(int.Parse(t.Key, CultureInfo.InvariantCulture), t.Name)));
            // Assigned only on success, so a failure never leaves a half-built list behind.
            _teams = choices;
        }
        catch
        {
            // An empty list hides the team picker and, through SettingsCardRules, may hide the
            // Defaults section.
            _teams = new List<TeamChoice>();
        }
    }

    private Task ChooseThemeAsync(SettingOption option)
    {
        if (option.Key == Themes.CurrentTheme)
        {
            return Task.CompletedTask;
        }

        // Only a theme change rebuilds the accents, since whether a theme takes one, and the
        // accent swatches, depend on it.
        return ApplyAsync(() => Prefs.SetThemeAsync(option.Key), option.Name, f => _appearanceFailure = f, true);
    }

    private Task ChooseAccentAsync(SettingOption option)
    {
        if (option.Key == Themes.CurrentAccent)
        {
            return Task.CompletedTask;
        }

        return ApplyAsync(() => Prefs.SetAccentAsync(option.Key), option.Name, f => _appearanceFailure = f, false);
    }

    private Task ChooseMoreColourAsync(bool on) =>
        ApplyAsync(() => Prefs.SetMoreColourAsync(on), on ? "More colour" : "The quieter look",
            f => _appearanceFailure = f, false);

    private Task ChooseBackdropAsync(ChangeEventArgs e) =>
        ChooseBackdropAsync(e.Value?.ToString() ?? "none", Themes.Tint, Themes.Lines,
            BackdropLook.PatternName(BackdropLook.Pattern(e.Value?.ToString())));

    private Task ChooseBackdropTintAsync(ChangeEventArgs e) =>
        ChooseBackdropAsync(Themes.Backdrop, e.Value?.ToString() ?? "none", Themes.Lines,
            BackdropLook.TintName(BackdropLook.Tint(e.Value?.ToString())) + " tint");

    private Task ChooseBackdropLinesAsync(ChangeEventArgs e) =>
        ChooseBackdropAsync(Themes.Backdrop, Themes.Tint, e.Value?.ToString() ?? "light",
            BackdropLook.LinesName(BackdropLook.LineStrength(e.Value?.ToString())) + " pattern");

    private Task ChooseBackdropAsync(string pattern, string tint, string lines, string said) =>
        ApplyAsync(() => Prefs.SetBackdropAsync(pattern, tint, lines), said, f => _appearanceFailure = f, false);

    private Task ChooseColouredCardsAsync(bool on) =>
        ApplyAsync(() => Prefs.SetColouredCardsAsync(on), on ? "Coloured roster cards" : "Plain roster cards",
            f => _appearanceFailure = f, false);

    private Task ChooseScaleAsync(SettingOption option)
    {
        if (option.Key == Themes.CurrentScale)
        {
            return Task.CompletedTask;
        }

        return ApplyAsync(() => Prefs.SetScaleAsync(option.Key), option.Name, f => _readingFailure = f, false);
    }

    private Task ChooseTypefaceAsync(SettingOption option)
    {
        if (option.Key == Themes.CurrentTypeface)
        {
            return Task.CompletedTask;
        }

        return ApplyAsync(() => Prefs.SetTypefaceAsync(option.Key), option.Name, f => _readingFailure = f, false);
    }

    private Task ChooseScrollSizeAsync(string size, string name) =>
        size == Themes.ScrollSize
            ? Task.CompletedTask
            : ChooseScrollbarsAsync(size, Themes.ScrollAlways, Themes.ScrollColour, "The " + name.ToLowerInvariant() + " scrollbar");

    private Task ChooseScrollShowAsync(bool always) =>
        ChooseScrollbarsAsync(Themes.ScrollSize, always, Themes.ScrollColour,
            always ? "The scrollbar shown all the time" : "The scrollbar shown when pointed at");

    private Task ChooseScrollColourAsync(string colour, string name) =>
        colour == Themes.ScrollColour
            ? Task.CompletedTask
            : ChooseScrollbarsAsync(Themes.ScrollSize, Themes.ScrollAlways, colour,
                colour == "accent" ? "The scrollbar in your accent" : "The " + name.ToLowerInvariant() + " scrollbar");

    private Task ChooseScrollbarsAsync(string size, bool always, string colour, string said) =>
        ApplyAsync(() => Prefs.SetScrollbarsAsync(size, always, colour), said, f => _scrollbarFailure = f, false);

    /// <summary>Saves a look that is already showing, says so when it could not be saved, and rebuilds the accents when the
    /// theme has changed under them.</summary>
    private async Task ApplyAsync(Func<Task> apply, string what, Action<string?> report, bool rebuildAccents)
    {
        // Clears the previous failure first, so a success after a failure removes the message.
        report(null);
        try
        {
            await apply();
        }
        catch
        {
            // The look was already applied before saving, so the message says it is showing but
            // will revert at next sign-in.
            report(what + " is showing now, but could not be saved — it will be back to what it was when you next sign in.");
        }
        finally
        {
            // Done in finally so the accents follow the theme that is showing even when saving
            // failed.
            if (rebuildAccents)
            {
                BuildAccents(await Themes.ReadSwatchesAsync());
            }

            StateHasChanged();
        }
    }

    private async Task ChooseReminderStaleAsync(ChangeEventArgs e)
    {
        _reminderFailure = null;
        // A value that does not parse is ignored and nothing is saved.
        if (!int.TryParse(e.Value?.ToString(), out var days))
        {
            return;
        }

        try
        {
            await Prefs.SetReminderStaleDaysAsync(days);
        }
        catch
        {
            _reminderFailure = SettingsWords.ReminderStaleName(days) + " is in use here, but could not be saved. It will be back to what it was when you next sign in.";
        }
    }

    /// <summary>
    /// The top-bar buttons that can show a name, in the order the bar carries them. The threads button is among them only
    /// while unread messages are counted.
    /// </summary>
    private IEnumerable<(string Key, char Glyph, string Name)> TopBarButtons =>
        CaptionNames.Buttons.Where(b => b.Item1 != "threads" || Unread.Counted);

    private IEnumerable<string> TopBarKeys => TopBarButtons.Select(b => b.Key);

    private async Task ChooseCaptionNamesAsync(CaptionNames names)
    {
        _captionFailure = null;
        try
        {
            await Prefs.SetCaptionNamesAsync(names);
        }
        catch
        {
            _captionFailure = "The top bar shows your choice here, but it could not be saved. It will be back to what it was when you next sign in.";
        }
    }

    private async Task ChooseReminderPlaceAsync(ChangeEventArgs e)
    {
        _reminderFailure = null;
        var place = ReminderWords.ToastPlaceKey(e.Value?.ToString());
        try
        {
            await Prefs.SetReminderToastPlaceAsync(place);
        }
        catch
        {
            _reminderFailure = ReminderWords.ToastPlaceName(place) + " is in use here, but could not be saved. It will be back to what it was when you next sign in.";
        }
    }

    private async Task ChooseMessagePlaceAsync(ChangeEventArgs e)
    {
        _notificationFailure = null;
        var place = MailWords.PopupPlaceKey(e.Value?.ToString());
        try
        {
            await Prefs.SetMessagePopupPlaceAsync(place);
        }
        catch
        {
            _notificationFailure = MailWords.PopupPlaceNotSaved(MailWords.PopupPlaceName(place));
        }
    }

    private async Task ChooseClickLengthAsync(ChangeEventArgs e)
    {
        _rosterFailure = null;
        if (!int.TryParse(e.Value?.ToString(), out var minutes))
        {
            return;
        }

        try
        {
            await Prefs.SetNewAppointmentMinutesAsync(minutes);
        }
        catch
        {
            _rosterFailure = Raldalio.Client.Appointments.ClickLength.Name(minutes) + " is in use here, but could not be saved. It will be back to what it was when you next sign in.";
        }
    }

    private async Task TurnNotificationsBackOnAsync(IReadOnlyList<string> off)
    {
        _notificationFailure = null;
        try
        {
            foreach (var kind in off)
            {
                // Switched back one at a time; a failure part way leaves the earlier kinds on and
                // the rest off.
                await Prefs.SetNotificationKindAsync(kind, true);
            }
        }
        catch
        {
            _notificationFailure = "They could not be turned back on. Try again when Raldalio answers.";
        }
    }

    private async Task ChooseNotificationAsync(string kind, bool on)
    {
        _notificationFailure = null;
        try
        {
            await Prefs.SetNotificationKindAsync(kind, on);
        }
        catch
        {
            _notificationFailure = SettingsWords.NotificationName(kind) + " is " + (on ? "on" : "off") + " here, but could not be saved — it will be back to what it was when you next sign in.";
        }
    }

    private async Task ResetColoursAsync()
    {
        _coloursFailure = null;
        try
        {
            await Colours.ResetAllAsync();
        }
        catch (Exception e)
        {
            // The reset already shows locally, so the message says only the saving failed,
            // followed by the reason from the exception.
            _coloursFailure = "The colours are back for now, but that was not saved: "
                + Raldalio.Client.ExceptionUserMessageExtensions.ToUserMessage(e);
        }
    }

    /// <summary>A group of notification kinds under a heading of its own, with the message pop-up place when it holds messages.</summary>
    private sealed record NotificationGroupItem(string Id, string Label, IReadOnlyList<string> Kinds, bool Popup = false);
}
