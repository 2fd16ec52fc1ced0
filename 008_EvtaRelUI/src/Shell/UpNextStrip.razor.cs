using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Session;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>
/// "Up next" — the headline slot.
///
/// It lists the operator's pinned tasks as the task cards they would be anywhere
/// else: in pin order, each the same shape, each a button opening what it shows.
/// What is asked of an item is not decided here at all:
/// <see cref="UpNextRules.IsActionable"/> asks the same <c>ReadyToday</c> a
/// launcher asks, so Up next and Tasks can never disagree about one run.
///
/// It draws nothing while there is nothing to show — a seeded tour pins none,
/// and guiding the home page never rests on anything in here.
/// </summary>
public class UpNextStrip : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private ToDoListCount ToDoListCount { get; set; } = null!;
    [Inject] private UpNextPins Pins { get; set; } = null!;

    /// <summary>The page's freshness tracker, taken as a parameter and not by
    /// injection: the shell's tracker reaches every feature page through
    /// <c>PageFreshnessAttribute</c>, but Home is a spine file the task does not
    /// touch, so injecting there would give this one view no timer and no Refresh.
    /// The parameter is independent of the attribute and works from any page,
    /// so Home hands it the tracker it already creates. Optional with
    /// no features registered it changes nothing.</summary>
    [Parameter] public FreshnessTracker? Freshness { get; set; }

    private static readonly TimeSpan NavigationStale = TimeSpan.FromMinutes(1);

    private FreshnessSource? _freshnessSource;
    private IReadOnlyList<UpNextItem> _items = Array.Empty<UpNextItem>();
    private DateTime _readAt = DateTime.MinValue;
    private bool _ticking;
    private string? _failure;

    /// <summary>Set while a drop of dangling pins is in flight, and kept set when
    /// that drop left them in place, so the read its restore triggers does not
    /// start the same drop again.</summary>
    private bool _dropBlocked;

    /// <summary>An answer can be older than the screen: each read takes a number
    /// and steps aside for a later one (lesson B.3). Two badge events or a fast
    /// navigation start two reads in quick succession, and the one that began
    /// first can finish second — that older answer is never shown.</summary>
    private int _version;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no items the whole strip, the To do list button included, renders nothing.
        if (_items.Count == 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "upn");
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-label", "Up next");
        builder.AddMarkupContent(4, "<span class=\"upn-label\" aria-hidden=\"true\">Up next</span>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "upn-items");
        builder.AddAttribute(7, "role", "list");
        for (var i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            builder.OpenElement(8, "span");
            // The position class is 1-based in pin order: upn-1, upn-2 and so on.
            builder.AddAttribute(9, "class", "upn-item upn-" + (i + 1));
            builder.AddAttribute(10, "role", "listitem");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "upn-open");
            builder.AddAttribute(14, "title", item.Title);
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(item)));
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "upn-kind");
            builder.AddContent(18, item.Kind);
            builder.CloseElement();
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "upn-name");
            builder.AddContent(22, item.Name);
            builder.CloseElement();
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "upn-when");
            // A null value leaves the attribute off, so data-urgent exists only on urgent items.
            builder.AddAttribute(26, "data-urgent", item.Urgent ? "true" : null);
            builder.AddContent(27, item.When);
            builder.CloseElement();
            builder.CloseElement();

            if (item.CanTick)
            {
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "class", "upn-tick");
                builder.AddAttribute(31, "title", "Mark done — " + item.Name);
                builder.AddAttribute(32, "aria-label", "Mark done: " + item.Name);
                builder.AddAttribute(33, "disabled", _ticking);
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TickAsync(item)));
                builder.OpenComponent<DsStrokeIcon>(35);
                builder.AddComponentParameter(36, "Kind", "check");
                builder.AddComponentParameter(37, "Size", "12px");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        if (_failure is { } failure)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "upn-failure");
            builder.AddAttribute(40, "role", "status");
            builder.AddAttribute(41, "title", failure);
            builder.AddContent(42, "Not marked done");
            builder.CloseElement();
        }

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "upn-to-do-list");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenToDoList));
        builder.AddMarkupContent(47, "Open To do list");
        builder.AddMarkupContent(48, "<span aria-hidden=\"true\">›</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Pins, count and navigation all lead to the same read; the version counter in ReadAsync
        // makes sure only the latest one reaches the screen.
        Pins.Changed += OnSourceChanged;
        ToDoListCount.Changed += OnSourceChanged;
        Nav.LocationChanged += OnLocationChanged;

        if (_freshnessSource is null && Freshness is not null)
            _freshnessSource = Freshness.Register(() => InvokeAsync(ReadAsync));

        await ReadAsync();
    }

    public void Dispose()
    {
        Pins.Changed -= OnSourceChanged;
        ToDoListCount.Changed -= OnSourceChanged;
        Nav.LocationChanged -= OnLocationChanged;
        _freshnessSource?.Dispose();
    }

    private void OnSourceChanged() =>
        _ = InvokeAsync(ReadAsync);

    /// <summary>
    /// The badge's event fires only when the count's <i>value</i> changes, and
    /// the schedule's job-launch flash changes the list, not the count
    /// — so a screen already open onto it would wait for the five-minute poll.
    /// An operator standing on Home while someone launches the job behind them
    /// is exactly the case this guards.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // A navigation triggers a re-read only when the last applied read is at least a minute
        // old; a read that never applied leaves _readAt at MinValue, so the next navigation always
        // reads.
        if (DateTime.UtcNow - _readAt >= NavigationStale)
            _ = InvokeAsync(ReadAsync);
    }

    /// <summary>
    /// A pin whose source line has left the list (tracking changed, the schedule
    /// renamed it) is dropped here, after the read — effective pins round trip,
    /// so a saved set never carries one forward.
    /// </summary>
    private async Task ReadAsync()
    {
        // unchecked lets the counter wrap on overflow; only equality with the current value
        // matters.
        var version = unchecked(++_version);
        var pins = Pins.Keys;

        // A pin may not be readable — a browser context with no protected
        // storage, say (Pins.Available). That is not an empty list, and it must
        // not run the shell's dangling-pin cleanup: there is no saved set to
        // write back.
        if (!Pins.Available)
        {
            _freshnessSource?.Loaded();
            _items = Array.Empty<UpNextItem>();
            StateHasChanged();
            return;
        }

        if (pins.Count == 0)
        {
            // Nothing pinned is an empty slot, and an empty slot is a read that
            // succeeded — say so, or the page's Refresh
            // never settles and the freshness chip sticks on "Last updated".
            _freshnessSource?.Loaded();
            _items = Array.Empty<UpNextItem>();
            StateHasChanged();
            return;
        }

        // Each list is read only when a pin from it needs resolving — a pin of
        // one kind never pays for the other list's round trip.
        IReadOnlyList<ToDoListRow>? toDoList = null;
        if (pins.Any(p => !UpNextRules.IsTaskPin(p)))
        {
            try
            {
                // The shell's own read, when it is this fresh, is the whole
                // cost — Up next asks for no server answer the shell holds.
                var shared = ToDoListCount.Latest;
                // The shared list is reused only while it is under a minute old; anything older is
                // fetched again.
                toDoList = shared is not null && DateTime.UtcNow - ToDoListCount.LatestAt < NavigationStale
                    ? shared
                    : ToDoListRows.All(await Api.GetManagerToDoListAsync(), DateTime.Today);
            }
            catch { /* left for a later read; unresolved pins are not dropped */ }
        }

        // The dashboard is only read for task pins. It is the board's answer
        // about the task.
        IReadOnlyList<AdminRunRow>? schedule = null;
        if (pins.Any(UpNextRules.IsTaskPin))
        {
            try { schedule = AdminDashboardFigures.Runs(await Api.GetAdminDashboardAsync()); }
            catch { /* left for a later read; unresolved pins are not dropped */ }
        }

        // A read completes whether or not its answer is still wanted — and a
        // newer one may already be on screen. This is checked only at apply-time:
        // `_version` is never reset, so the version this read took is the
        // highest in flight ever returned. A superseded read steps aside rather
        // than writing its older list over the newer rows or over the shell's own
        // drop of a dangling pin.
        if (version != _version) return;

        _readAt = DateTime.UtcNow;

        // The tracking list is complete whenever its pins are; the dashboard
        // only when a task pin is. Either needed and missing is a failed read.
        if (toDoList is not null || pins.All(UpNextRules.IsTaskPin))
        {
            if (schedule is not null || !pins.Any(UpNextRules.IsTaskPin))
                _freshnessSource?.Loaded();
        }

        // After a failed read the matching list stays null; the catch comments treat those pins as
        // not to be dropped.
        var (resolved, unresolved) = UpNextRules.Resolve(pins, toDoList, schedule);
        _items = resolved;
        StateHasChanged();

        // Dangling pins are dropped only after the new items are on screen, and only by a read
        // that is still current.
        if (unresolved.Count > 0 && !_dropBlocked)
        {
            _dropBlocked = true;
            await Pins.DropAsync(Api, unresolved);
            _dropBlocked = unresolved.Any(k => Pins.Keys.Contains(k));
        }
    }

    private void Open(UpNextItem item) => Nav.NavigateTo(item.Route);

    private void OpenToDoList() => Nav.NavigateTo("/to-do-list");

    /// <summary>
    /// A run task is completed from here: <c>MarkRunDone</c> settles
    /// the execution row and — for a RECURRING task — advances the cadence (the
    /// gap-free <c>next_run</c>), so the card leaves
    /// Up next's actionable set without leaving the page. No immediate
    /// relaunch: the advanced cycle holds its own <c>ReadyToday</c> lease,
    /// and Up next never owns <c>RunScheduledTask.aspx</c> — that
    /// is the Tasks schedule's action. An ondemand task needs no cycle: its
    /// marker is the undone execution row itself.
    /// </summary>
    private async Task TickAsync(UpNextItem item)
    {
        // The card disables to its ticked state before the round trip resolves,
        // so a second click through a stale render is refused here as well;
        // `_items` is replaced wholesale by every re-read below.
        if (_ticking || item.TaskKey is null || item.CycleKey is null)
            return;

        _ticking = true;
        // A new attempt clears the previous failure message before the round trip starts.
        _failure = null;

        try
        {
            await Api.MarkRunDoneAsync(item.TaskKey, item.CycleKey);
            // On success the strip is read again, so a completed card leaves once the read
            // applies.
            await ReadAsync();
        }
        catch (Exception ex)
        {
            // The card keeps its state and the reason is said beneath the
            // strip — once, not on every resolution.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _ticking = false;
        }
    }
}
