using Raldalio.Core;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Application.DTOs.Users;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Mail;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Services;
/// <summary>
/// PersonalPreferences — a person's readings, kept for signing-in to any machine, with what they changed awake kept for trying again soon.
/// </summary>
public sealed class PersonalPreferences(IRaldalioApiClient api, ThemeState themes, GridViewStates? views = null)
{
    private readonly IRaldalioApiClient _api = api;
    private readonly ThemeState _themes = themes;
    // The grids' recallers (GridViewState) are handed along, so the people's personal grid readings settle the
    // grids once the people is knowing — LoadAsync hands each landed grid reading straight there.
    private readonly GridViewStates? _views = views;
    /// <summary>PersonalPreferences lists.teamtabs — team TableAreas in one shared view tabbed (every) or each tabbed apart (together)</summary>
    public const string TeamTabsReading = "lists.teamtabs";
    /// <summary>PersonalPreferences each — team TableAreas each tabbed apart (the routine)</summary>
    public const string TeamTabsEach  = "each";
    /// <summary>PersonalPreferences together — team TableAreas in one shared view tabbed</summary>
    public const string TeamTabsAll   = "together";
    /// <summary>PersonalPreferences look.colour — when 'more', the working git's own colours come through in the caption leads and what they hold</summary>
    public const string ColourReading = "look.colour";
    private const string QuietColour  = "quiet";
    /// <summary>PersonalPreferences look.cards — a plan's grid cards take on their own colours where their work's been given some — 'plain' holds the routine (the green)</summary>
    public const string CardsReading      = "look.cards";
    public const string ColouredCardsValue = "colour";
    private const string PlainCards       = "plain";
    /// <summary>PersonalPreferences reminders.popup — where the reminder toast comes up</summary>
    public const string ToastPlaceReading = "reminders.popup";
    /// <summary>PersonalPreferences threads.popup — where a new message's toast comes up</summary>
    public const string MessagePopupReading = "threads.popup";

    /// <summary>Every notification kind of yours turned off on this</summary>
    public IReadOnlyList<string> MutedNotificationKinds { get; private set; } = Array.Empty<string>();
    /// <summary>the reminders that count as overdue from when they were left</summary>
    public int ReminderStaleDays { get; private set; } = 14;
    /// <summary>A new appointment set in the time planner runs this many minutes what you've allowed — 120 (two hours) the routine; read first where somebody's been set a different length</summary>
    public int NewAppointmentMinutes { get; private set; } = 120;

    /// <summary>NewAppointmentLength what the time planner gives a new appointment — NewAppointmentMinutes what's been read</summary>
    public TimeSpan NewAppointmentLength => ClickLength.Of(NewAppointmentMinutes);
    /// <summary>ReminderToastPlace where the reminder toast comes up — bottom-centre the routine, four soft corners for where somebody fits</summary>
    public string ReminderToastPlace { get; private set; } = "bottom-centre";
    /// <summary>MessagePopupPlace where a new message's toast comes up — bottom-right the routine</summary>
    public string MessagePopupPlace { get; private set; } = "bottom-right";
    /// <summary>TeamTabsTogether team TableAreas tabbed together — one shared view comes up with a tab to each team kept what it had been first</summary>
    public bool TeamTabsTogether { get; private set; }

    /// <summary>CaptionNames your words for the areas and what they keep — Default the routine, file names and what they live in</summary>
    public CaptionNames CaptionNames { get; private set; } = CaptionNames.Default;

    public bool IsLoaded { get; private set; }
    public int? DefaultTeamId { get; private set; }
    /// <summary>Changed lets a page that keeps on through a change (the shell's nav, the team tabs) take up what's been read again</summary>
    public event Action? Changed;

    // look's words, each what ThemeState said first.
    private static readonly (string Stored, string Scale)[] ScaleWords =
    [
        ("Small", "090"), ("Medium", "100"), ("Large", "115"), ("ExtraLarge", "130"),
    ];
    /// <summary>
    /// Matching ignores case, so "large" and "Large" both give "115".
    /// </summary>
    private static string ScaleFor(string stored) => ScaleWords.FirstOrDefault(w => string.Equals(w.Stored, stored, StringComparison.OrdinalIgnoreCase)).Scale;
    /// <summary>
    /// An unknown scale finds the default tuple, whose Stored is null, so it saves as "Medium"; for
    /// example "115" saves "Large" and "999" saves "Medium".
    /// </summary>
    private static string StoredFor(string scale) => ScaleWords.FirstOrDefault(w => w.Scale == scale).Stored ?? "Medium";

    /// <summary>ApplyLookAsync an account's look on this kept for the browser — only what the account's actually kept gets turned on, an account that's not kept one's look stays what is (a theme that went, or a look somebody's got knowing)</summary>
    public async Task ApplyLookAsync(string? theme, string? accent, string? fontScale, string? fontFamily)
    {
        // applied straight on the page, but also remembered with the browser — so the very next page to load,
        // before the person's signed in again, comes up in the look they were left in.
        try
        {
            if (theme is not null && _themes.Themes.Contains(theme, StringComparer.Ordinal))
                await _themes.ApplyThemeAsync(theme);
            // An empty, null or unknown accent falls back to DefaultAccent, so a stale accent
            // never lingers past a load.
            await _themes.ApplyAccentAsync(!string.IsNullOrEmpty(accent) && _themes.Accents.Contains(accent, StringComparer.Ordinal) ? accent : _themes.DefaultAccent);
            // ScaleFor yields null for a null or unknown size, since the tuple default's Scale is
            // null; then the current size stays as it is.
            var scale = ScaleFor(fontScale!);
            if (scale is not null)
                await _themes.ApplyScaleAsync(scale);
            // An unknown or null typeface resets to "SegoeUI" rather than keeping the current one,
            // unlike theme and size.
            await _themes.ApplyTypefaceAsync(fontFamily is not null && _themes.Typefaces.Contains(fontFamily, StringComparer.Ordinal) ? fontFamily : "SegoeUI");
            // Runs only if every apply above succeeded; any throw skips remembering, and the catch
            // swallows it.
            await _themes.RememberOnThisMachineAsync();
        }
        catch
        {
            // off the page (pre-renderer) or its engagement's cut down — keeps the working look, remembered where it was.
        }
    }

    /// <summary>LoadAsync hand an account's colours and readings along on agreeing to use it</summary>
    public async Task LoadAsync()
    {
        UserPreferencesDto p;
        try
        {
            p = await _api.GetUserPreferencesAsync();
        }
        catch
        {
            // no preferences to read (not signed in, or the body unreachable) defaults left standing.
            IsLoaded = true;
            Changed?.Invoke();
            return;
        }
        // The look is applied before the readings fetch, so if that fetch fails the account's
        // theme, accent, size and typeface still show.
        await ApplyLookAsync(p.Theme, p.AccentName, p.FontScale, p.FontFamily);
        // Only the first selected team counts as the default; an empty list clears it to null.
        DefaultTeamId = p.SelectedTeamIds.Count > 0 ? p.SelectedTeamIds[0] : null;
        MutedNotificationKinds = NotificationKinds.Clean(p.MutedNotificationKinds);
        ReminderStaleDays = ReminderRules.StaleDays(p.ReminderStaleDays);
        // the in-page look — more colour's route, a card's readings, the sky behind, the bars at a place's
        // edges, a reminder's toast and how it sits — fetched once, keeping the look that's showing until then.
        try
        {
            var readings = await _api.GetViewReadingsAsync();
            if (_views is not null)
            {
                // Every reading, not only grid ones, goes to the grid states; they are pushed
                // before the look is applied so grids settle with the person's values.
                foreach (var (k, v) in readings)
                    _views.SetReading(k, v);
            }
            await _themes.ApplyMoreColourAsync(readings.TryGetValue(ColourReading, out var colour) && colour == "more");
            _themes.ApplyColouredCards(readings.TryGetValue(CardsReading, out var cards) && cards == ColouredCardsValue);
            // Absent keys fall back to "none", "none" and "light", so a missing reading resets the
            // backdrop rather than keeping the current one.
            await _themes.ApplyBackdropAsync(readings.GetValueOrDefault("look.backdrop") ?? "none", readings.GetValueOrDefault("look.tint") ?? "none", readings.GetValueOrDefault("look.lines") ?? "light");
            // An absent scroll colour falls back to "quiet", the same word SetMoreColourAsync
            // stores for colour off.
            await _themes.ApplyScrollbarsAsync(readings.GetValueOrDefault("look.scrollsize") ?? "standard", ScrollbarLook.AlwaysShown(readings.GetValueOrDefault("look.scrollshow")), readings.GetValueOrDefault("look.scrollcolour") ?? QuietColour);
            ReminderToastPlace = ReminderWords.ToastPlaceKey(readings.GetValueOrDefault(ToastPlaceReading));
            MessagePopupPlace = MailWords.PopupPlaceKey(readings.GetValueOrDefault(MessagePopupReading));
            NewAppointmentMinutes = ClickLength.Minutes(readings.GetValueOrDefault("roster.newlength"));
            CaptionNames = CaptionNames.Read(readings.GetValueOrDefault("look.captionnames"));
            // Only the exact word "together" turns this on; "each", an absent key or any other
            // value leaves it off.
            TeamTabsTogether = readings.GetValueOrDefault(TeamTabsReading) == TeamTabsAll;
            await _themes.RememberOnThisMachineAsync(); // kept with the browser, before they're signed in again
        }
        catch
        {
            // no readings to read (not signed in, or the body unreachable) — the look's what was applied above.
        }
        // Set even when both fetches failed, so callers waiting on IsLoaded go ahead with
        // defaults; Changed fires after the flag so handlers see it set.
        IsLoaded = true;
        Changed?.Invoke();
    }

    /// <summary>ForgetPerson put the person down on coming off this machine — the readings that were a person's are the routine again, where the next person gets on</summary>
    public void ForgetPerson()
    {
        // Resets to the same values the properties start with; keep both in step. The look on the
        // page is left as it is.
        IsLoaded = false;
        DefaultTeamId = null;
        MutedNotificationKinds = Array.Empty<string>();
        ReminderStaleDays = 14;
        NewAppointmentMinutes = 120;
        ReminderToastPlace = "bottom-centre";
        MessagePopupPlace = "bottom-right";
        CaptionNames = CaptionNames.Default;
        TeamTabsTogether = false;
    }

    /// <summary>SetThemeAsync the look comes up as it's said, and the account's kept saying so — any accent left for the theme's own goes with it</summary>
    public async Task SetThemeAsync(string theme)
    {
        await _themes.ApplyThemeAsync(theme);
        // The accent is read after the theme applies, so it reflects whether the new theme takes
        // an accent; otherwise the default is saved.
        var takenAccent = _themes.CurrentThemeTakesAccent ? _themes.CurrentAccent : _themes.DefaultAccent;
        await SaveAsync(new UpdateUserPreferencesRequest { Theme = theme, AccentName = AccentValue(takenAccent) });
    }

    /// <summary>SetAccentAsync</summary>
    public async Task SetAccentAsync(string accent)
    {
        await _themes.ApplyAccentAsync(accent);
        // only the colour holds this — the theme's own is what it is.
        await SaveAsync(new UpdateUserPreferencesRequest { AccentName = AccentValue(accent) });
    }

    /// <summary>SetScaleAsync</summary>
    public async Task SetScaleAsync(string scale)
    {
        await _themes.ApplyScaleAsync(scale);
        await SaveAsync(new UpdateUserPreferencesRequest { FontScale = StoredFor(scale) });
    }

    /// <summary>SetTypefaceAsync</summary>
    public async Task SetTypefaceAsync(string typeface)
    {
        await _themes.ApplyTypefaceAsync(typeface);
        await SaveAsync(new UpdateUserPreferencesRequest { FontFamily = typeface });
    }

    /// <summary>SetDefaultTeamAsync null for no team at all — shown first in the body and used for any work laid down</summary>
    public async Task SetDefaultTeamAsync(int? teamId)
    {
        DefaultTeamId = teamId;
        // SelectedTeamIds is what the default's read off — the first team id in it.
        await SaveAsync(new UpdateUserPreferencesRequest
        {
            SelectedTeamIds = teamId is int id ? new List<int> { id } : new List<int>(),
        });
    }

    /// <summary>Toggling a kind on is coming back off the muted list; toggling it off is going on it</summary>
    public async Task SetNotificationKindAsync(string kind, bool on)
    {
        // Removing first then adding keeps the kind at most once, whether it was already muted or
        // not.
        var muted = MutedNotificationKinds.Where(k => k != kind).ToList();
        if (!on)
            muted.Add(kind);
        MutedNotificationKinds = NotificationKinds.Clean(muted);
        await SaveAsync(new UpdateUserPreferencesRequest { MutedNotificationKinds = MutedNotificationKinds.ToList() });
    }

    /// <summary>What counts a reminder overdue from when it was left — SetReminderStaleDaysAsync kept</summary>
    public async Task SetReminderStaleDaysAsync(int days)
    {
        // The value is passed through StaleDays before both storing and saving, so the saved
        // number is the adjusted one.
        ReminderStaleDays = ReminderRules.StaleDays(days);
        await SaveAsync(new UpdateUserPreferencesRequest { ReminderStaleDays = ReminderStaleDays });
    }

    /// <summary>SetReadingAsync a reading another way reads — more colour's route, a card's colour, the backdrop behind the page, the thickness of the bars at its edges, a reminder's toast</summary>
    public async Task SetReadingAsync(string key, string value)
    {
        // Grids are told before the server call, so they change even if that call throws.
        _views?.SetReading(key, value); // the grids settle on telling straight what's kept
        await _api.SetViewReadingAsync(key, value);
    }

    /// <summary>SetMoreColourAsync turned on, what the working git's colours hold comes up in what the page's about; off, the route reads Quiet and there's nothing more comes up</summary>
    public async Task SetMoreColourAsync(bool on)
    {
        await _themes.ApplyMoreColourAsync(on);
        try
        {
            // finally makes sure the browser copy and Changed still run when the server save
            // throws; the exception still reaches the caller.
            await SetReadingAsync(ColourReading, on ? "more" : QuietColour);
        }
        finally
        {
            await _themes.RememberOnThisMachineAsync();
            Changed?.Invoke();
        }
    }

    /// <summary>SetBackdropAsync</summary>
    public async Task SetBackdropAsync(string pattern, string tint, string lines)
    {
        // what's said is saved only where it moved off what it was.
        var was = _themes.Backdrop; var wasTint = _themes.Tint; var wasLines = _themes.Lines;
        await _themes.ApplyBackdropAsync(pattern, tint, lines);
        try
        {
            // Each reading saves on its own; if one throws, the later ones aren't sent but finally
            // still runs.
            if (_themes.Backdrop != was) await SetReadingAsync("look.backdrop", _themes.Backdrop);
            if (_themes.Tint != wasTint) await SetReadingAsync("look.tint", _themes.Tint);
            if (_themes.Lines != wasLines) await SetReadingAsync("look.lines", _themes.Lines);
        }
        finally
        {
            await _themes.RememberOnThisMachineAsync();
            Changed?.Invoke();
        }
    }

    /// <summary>SetScrollbarsAsync</summary>
    public async Task SetScrollbarsAsync(string size, bool always, string colour)
    {
        // what's said is saved only where it moved off what it was.
        var was = _themes.ScrollSize; var wasAlways = _themes.ScrollAlways; var wasColour = _themes.ScrollColour;
        await _themes.ApplyScrollbarsAsync(size, always, colour);
        try
        {
            if (_themes.ScrollSize != was) await SetReadingAsync("look.scrollsize", _themes.ScrollSize);
            // Stored as "always" or "hover"; LoadAsync reads it back through
            // ScrollbarLook.AlwaysShown.
            if (_themes.ScrollAlways != wasAlways) await SetReadingAsync("look.scrollshow", _themes.ScrollAlways ? "always" : "hover");
            if (_themes.ScrollColour != wasColour) await SetReadingAsync("look.scrollcolour", _themes.ScrollColour);
        }
        finally
        {
            await _themes.RememberOnThisMachineAsync();
            Changed?.Invoke();
        }
    }

    /// <summary>SetColouredCardsAsync turned on, a plan's grid cards take on their own colours where their work's been given some; off, the routine green</summary>
    public async Task SetColouredCardsAsync(bool on)
    {
        // Unlike the other setters this never calls RememberOnThisMachineAsync, so the card colour
        // isn't put in the browser copy here.
        _themes.ApplyColouredCards(on);
        try
        {
            await SetReadingAsync(CardsReading, on ? ColouredCardsValue : PlainCards);
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>SetReminderToastPlaceAsync bottom-centre, or one of four soft corners</summary>
    public async Task SetReminderToastPlaceAsync(string place)
    {
        ReminderToastPlace = ReminderWords.ToastPlaceKey(place);
        try
        {
            await SetReadingAsync(ToastPlaceReading, ReminderToastPlace);
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>SetMessagePopupPlaceAsync where a new message's toast comes up — bottom-right, bottom-left or bottom-centre</summary>
    public async Task SetMessagePopupPlaceAsync(string place)
    {
        MessagePopupPlace = MailWords.PopupPlaceKey(place);
        try
        {
            await SetReadingAsync(MessagePopupReading, MessagePopupPlace);
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>SetNewAppointmentMinutesAsync a new appointment runs this many minutes what's been allowed, kept for the next one set</summary>
    public async Task SetNewAppointmentMinutesAsync(int minutes)
    {
        NewAppointmentMinutes = ClickLength.Minutes(minutes);
        try
        {
            // The minutes are adjusted by ClickLength.Minutes before storing, so the saved string
            // matches the adjusted value.
            await SetReadingAsync("roster.newlength", ClickLength.Stored(NewAppointmentMinutes));
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>SetTeamTabsTogetherAsync team TableAreas tabbed together in one shared view, each area tabbed apart where they aren't</summary>
    public async Task SetTeamTabsTogetherAsync(bool together)
    {
        TeamTabsTogether = together;
        try
        {
            await SetReadingAsync(TeamTabsReading, together ? TeamTabsAll : TeamTabsEach);
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>SetCaptionNamesAsync what the areas are called by and their files and what's in them</summary>
    public async Task SetCaptionNamesAsync(CaptionNames names)
    {
        CaptionNames = names;
        try
        {
            await SetReadingAsync("look.captionnames", names.Stored);
        }
        finally { Changed?.Invoke(); }
    }

    /// <summary>
    /// An empty AccentName means the theme's own accent, so a theme change carries no stale accent
    /// name.
    /// </summary>
    private string AccentValue(string accent) => accent == _themes.DefaultAccent ? string.Empty : accent; // the theme's own accent is kept as empty rather than being named

    private async Task SaveAsync(UpdateUserPreferencesRequest request)
    {
        try
        {
            await _api.UpdateUserPreferencesAsync(request);
        }
        finally
        {
            // Runs even when the update throws, so the browser copy and listeners follow the look
            // already applied on the page.
            await _themes.RememberOnThisMachineAsync(); // the look's the browser's own
            Changed?.Invoke();
        }
    }
}
