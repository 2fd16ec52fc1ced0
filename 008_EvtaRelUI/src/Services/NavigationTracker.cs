using System.Linq;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Services;

/// <summary>
/// Holds what the signed-in person is being shown right now, so the client can tell
/// the server when that stops being true — without having to ask that the reading
/// actually happen.
///
/// Fires every time the screen changes, signed in or not: the recorder ignores it
/// until sign-in, and that is what catches a page visited before it.
/// </summary>
public sealed class NavigationTracker
{
    private readonly IRaldalioApiClient _api;
    private readonly TimeProvider _clock;
    private readonly IConnectionState? _connection;
    private readonly ScreenLoadTimer? _loads;
    private readonly ResponsivenessMeter? _lags;
    private readonly FrictionMeter? _friction;
    private string? _screen;
    private DateTimeOffset _since;
    private string? _tabbedPath;
    private string? _landingTab;

    public NavigationTracker(
        IRaldalioApiClient api,
        AuthFlow? auth = null,
        TimeProvider? clock = null,
        IConnectionState? connection = null,
        ScreenLoadTimer? loads = null,
        ResponsivenessMeter? lags = null,
        FrictionMeter? friction = null)
    {
        _api = api;
        // A given clock lets stay times be tested without real time passing.
        _clock = clock ?? TimeProvider.System;
        _connection = connection;
        _loads = loads;
        _lags = lags;
        _friction = friction;
        if (auth is not null)
        {
            // Signing out drops the current screen, so the next arrival reports no previous screen
            // or stay.
            auth.Cleared += Reset;
        }
    }

    public event Action? ScreenChanged;

    /// <summary>The screen currently being shown, or <see langword="null"/> before one has opened.</summary>
    public string? CurrentScreen => _screen;

    /// <summary>
    /// The tab the current screen is showing, or <see langword="null"/> for a screen without one.
    ///
    /// Two places work out what to do when a person goes somewhere: one will not change
    /// where they are if they are asking for where they already mean to be,
    /// and a link deciding what a button next to it will now be asking for. They
    /// were both reading the address bar, and reading the tab out of it has three
    /// ways of being wrong — the address sometimes has a trailing part that names
    /// the tab instead, only one tab ever names anything on it, and the address
    /// only names it when it has already caught up to the tab that has just been
    /// shown. Keeping it here means it is said once, in the one place that knows.
    /// </summary>
    public string? ShownTab { get; private set; }

    /// <summary>
    /// Whether the screen being shown is the person's own record.
    ///
    /// The bar above an open record keeps which record it reads in the address
    /// bar, so it has to know whether that is the signed-in person before offering
    /// to go back to theirs. Saying it here means every screen agrees what
    /// "own" means, instead of each one re-reading the address bar and reaching a
    /// different answer.
    /// </summary>
    public bool OnOwnRecord { get; private set; }

    /// <summary>
    /// The record a screen is showing, when it is showing one opened from elsewhere,
    /// or <see langword="null"/> when it is not.
    ///
    /// A screen opened as a handover — looking at some <b>other</b> person, from
    /// Relationships or a roster — carries who it was asked about in the address
    /// bar — "people/4163" — and a tab like any other. A tab bar that can show that
    /// record's tabs as well as the viewer's own has to know it is on one, which the
    /// screen name alone cannot say: the screen is the same list whichever record it
    /// shows. Remembering it from the address bar here means no caller has to say so,
    /// and a screen that does not use the mixin — the profile sheet, reachable from a
    /// search — can switch the bar off without damaging the screen it was opened over.
    /// </summary>
    public int? RecordOpen { get; private set; }

    /// <summary>
    /// A person is on a screen. Sent to the service so the server keeps open the
    /// one page visit that went with the screen being left.
    ///
    /// Only a <i>new screen</i> is reported. The same screen arriving again is the
    /// app reading the address the person already went to — the departments use
    /// query parameters to choose a tab, which the app's browser interception
    /// treats as a fresh navigation even though nothing has really changed — and
    /// reporting that would stop the recorder ignoring it, showing up as a page
    /// view saying how the person had arrived.
    /// </summary>
    public Task ArrivedAsync(string relativeUri)
    {
        var path = PathOf(relativeUri).TrimStart('/');
        OnOwnRecord = path.Equals("me", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("me/", StringComparison.OrdinalIgnoreCase);
        // Only an address of exactly two parts, "people" and a whole number, opens a record;
        // "people/4163/notes" gives null.
        RecordOpen = path.Split('/') is ["people", var id] && int.TryParse(id, out var record) ? record : null;
        // A page that has already been opened through one of its own tabs is
        // what was asked for, dressed up by the app as the address changing —
        // the check and the tab arriving are one thing, so seeing both would tell
        // the API a visit began that nobody ever made, and the time spent choosing
        // a tab would be counted as the time spent on the page. Writing the same
        // address again without a tab of its own is not a new visit.
        if (_tabbedPath is not null && !HasTab(relativeUri)
            && string.Equals(PathOf(relativeUri), _tabbedPath, StringComparison.OrdinalIgnoreCase))
        {
            return Task.CompletedTask;
        }
        _tabbedPath = null;
        _landingTab = null;
        ShownTab = null;
        // Tab memory is cleared before arriving, so a new page never inherits the last page's
        // landing tab.
        return ArriveAsync(relativeUri);
    }

    /// <summary>
    /// A screen has been rebuilt <i>and</i> is showing, but the person has not gone
    /// anywhere new, so <paramref name="relativeUri"/> is the page they are already
    /// counted as being on.
    ///
    /// Unlike <see cref="ArriveAsync"/> this tells the server nothing: no visit is
    /// reported, only the current screen is updated. <see cref="CallFlightHandler"/>
    /// reads the current screen off the request, so every error from then on is
    /// attributed to this page.
    /// </summary>
    public void ShownWithoutReading(string relativeUri)
    {
        var path = PathOf(relativeUri).TrimStart('/');
        OnOwnRecord = path.Equals("me", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("me/", StringComparison.OrdinalIgnoreCase);
        RecordOpen = path.Split('/') is ["people", var id] && int.TryParse(id, out var record) ? record : null;
        // The tabs are part of every address a screen writes, but an address can
        // also reset a screen without naming one — arriving with nothing chosen
        // must not carry anyone's tab away, or the bar covering a person's own
        // record would forget it was someone else's.
        _tabbedPath = null;
        _landingTab = null;
        ShownTab = null;
        var screen = ScreenNames.FromRelativeUri(relativeUri);
        // The same screen again raises no change, so listeners do not redraw for a rebuild.
        if (string.Equals(screen, _screen, StringComparison.Ordinal))
        {
            return;
        }
        _screen = screen;
        ScreenChanged?.Invoke();
    }

    /// <summary>
    /// The tab a screen is showing, as the tabs are switched rather than by coming
    /// from somewhere: it is asked where it <i>means</i> to be, and only writes the
    /// address bar to say so afterwards.
    ///
    /// The tab the page landed on is reported at the route itself; any other tab is
    /// reported at the route with the tab in its query. A different page entirely
    /// closes its visit and opens a new one, as leaving always would.
    /// </summary>
    public Task TabShownAsync(string route, string from, string to)
    {
        // Naming the tab a screen is already showing changes nothing anywhere,
        // so reporting it would count clicking the tab already open as getting there.
        if (string.Equals(from, to, StringComparison.Ordinal))
        {
            // Returns before ShownTab changes, so an equal from and to leaves everything as it
            // was.
            return Task.CompletedTask;
        }
        if (!string.Equals(ShownTab, to, StringComparison.Ordinal))
        {
            ShownTab = to;
            ScreenChanged?.Invoke();
        }

        // Before any screen has arrived there is no visit to attach a tab to, so only the shown
        // tab is kept.
        if (_screen is null)
        {
            return Task.CompletedTask;
        }
        var path = PathOf(route);
        // A page counts itself as settled once the tab it was opened on has
        // written over whatever the link carried in — otherwise the address that
        // put the person here would keep answering for the page forever.
        if (!string.Equals(path, _tabbedPath, StringComparison.OrdinalIgnoreCase))
        {
            _tabbedPath = path;
            // The landing tab is remembered once per path, so later switches back to it report the
            // bare route.
            _landingTab = string.Equals(ScreenNames.FromRelativeUri(route), _screen, StringComparison.Ordinal)
                // Whatever was on the address got the page here. Nothing when that was
                // a different page entirely — then any tab from there on is one of its
                // own, which is the whole of what this is trying to tell them apart.
                ? from
                : null;
        }
        // The landing tab reports "people/4163"; any other reports, for example,
        // "people/4163?tab=notes", with the tab escaped.
        return ArriveAsync(
            string.Equals(to, _landingTab, StringComparison.Ordinal) ? route
                : route + "?tab=" + Uri.EscapeDataString(to));
    }

    public static void TabShown(IServiceProvider services, string route, string from, string to) =>
        (services.GetService(typeof(NavigationTracker)) as NavigationTracker)?.TabShownAsync(route, from, to);

    /// <summary>
    /// A tab shown on the screen already showing one, reached from somewhere else entirely —
    /// a handover sitting on a record, or the signed-in person's own record, which is the
    /// same page rather than another one. Only the shown tab changes; nothing is reported.
    /// </summary>
    public void TabOpenedOn(string tab)
    {
        if (string.Equals(ShownTab, tab, StringComparison.Ordinal))
        {
            return;
        }
        ShownTab = tab;
        ScreenChanged?.Invoke();
    }

    public static void TabOpenedOn(IServiceProvider services, string tab) =>
        (services.GetService(typeof(NavigationTracker)) as NavigationTracker)?.TabOpenedOn(tab);

    private static string PathOf(string relativeUri)
    {
        // A null address is treated as empty; only the part before the first '?' counts as the
        // path.
        var path = (relativeUri ?? string.Empty).TrimStart('/');
        var at = path.IndexOf('?');
        return at < 0 ? path : path[..at];
    }

    /// <summary>
    /// Whether an address names a different screen once its query is taken off —
    /// that is, whether the query carries a tab the screen name depends on.
    /// </summary>
    private static bool HasTab(string relativeUri) =>
        ScreenNames.FromRelativeUri(relativeUri) !=
        ScreenNames.FromRelativeUri(PathOf(relativeUri));

    private async Task ArriveAsync(string relativeUri)
    {
        var screen = ScreenNames.FromRelativeUri(relativeUri);
        // Same screen means no report and no stay reset, so time keeps counting from the first
        // arrival.
        if (string.Equals(screen, _screen, StringComparison.Ordinal))
        {
            return;
        }

        var previous = _screen;
        var now = _clock.GetUtcNow();
        // The first screen after sign-in has no previous one, so no stay time is sent.
        int? elapsed = previous is null ? null : Elapsed(_since, now);

        // Screen and start time change before anything is reported, so an offline or failed report
        // still moves the screen on.
        _screen = screen;
        _since = now;
        ScreenChanged?.Invoke();
        _lags?.Arrived(screen);
        _friction?.Arrived(screen);

        // Offline the moves still happen - the address changes, the screen swaps
        // its cached copy in - but there is nowhere for them to be reported, and
        // waiting for a connection that is not there would hold the whole navigation
        // up: this runs inside the call the link made, so the screen changing waits
        // for it.
        if (_connection?.PausesPolls ?? false)
        {
            // The screen is not showing what was being measured any more, so a
            // measurement still running would be of somewhere nobody is.
            _loads?.Cancel();
            return;
        }
        // Opening a screen must not wait on the load timer.
        if (_loads is not null)
        {
            _loads.Arrived(screen);
        }
        // Sends the new screen, the one left, and how long was spent there, in milliseconds or
        // null.
        await _api.TrackNavigationAsync(screen, previous, elapsed);
    }

    /// <summary>Drop the current screen, e.g. when the person leaves for a sign-in page that is not tracked.</summary>
    public void Reset()
    {
        _screen = null;
        // A default start time is never read while no screen is current.
        _since = default;
        _tabbedPath = null;
        _landingTab = null;
        _loads?.SignedOut();
        _lags?.SignedOut();
        _friction?.SignedOut();
    }

    /// <summary>
    /// How long existed between two points, or <see langword="null"/> when it cannot be
    /// believed. Public rather than private because the decision I want to be able to
    /// test is the decision, not the way it is wired up.
    /// </summary>
    public static int? Elapsed(DateTimeOffset from, DateTimeOffset to)
    {
        // The span between the two points, for example ten seconds gives 10000.
        var span = (to - from).TotalMilliseconds;

        // No smaller than zero, no bigger than twelve hours.
        if (double.IsNaN(span) || span < 0 || span > MaxStayMs)
        {
            // Negative spans, from a clock set back, and stays over twelve hours are not believed
            // and are sent as null.
            return null;
        }
        // Twelve hours fits in an int, so the cast never overflows; fractions of a millisecond are
        // dropped.
        return (int)span;
    }

    /// <summary>Twelve hours, in milliseconds.</summary>
    public const double MaxStayMs = 43_200_000;
}
