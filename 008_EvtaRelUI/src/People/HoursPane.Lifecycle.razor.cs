/*
 * Code-behind for the people-hours pane: it loads an hours read for the chosen span and dates,
 * caches it by read key and splits it into rows inside and outside the applied team scope.
 * LoadAsync fetches, or reuses a cached read; Apply does the scope split and reports the count;
 * Show then narrows both sides by the quick band. Navigation handlers only set _span, _date and
 * _to and go through GoAsync, so every move ends in LoadAsync. A Version change drops the caches
 * and reloads, while a scope change only re-runs Apply on the read already held. The rest renders
 * the tiles and works out the chart figures.
 */
using System.Linq.Expressions;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Teams;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.People
{
    public partial class HoursPane : ComponentBase, IDisposable
    {
        /// <summary>
        /// Builds one chart bar with four parts: plan is the whole, open carries the full rostered
        /// figure, rost is rostered minus open (never below zero), and work is worked. For example,
        /// whole 40, rostered 30, open 5 and worked 20 give parts 40, 30, 25 and 20, with the open
        /// hours also named in EndSub and in the spoken Says text.
        /// </summary>
        private static EvtaRel.UI.Components.DsChartBar SideBar(string label, string of,
            double whole, double rostered, double worked, double open) =>
            new(label, [new DsChartPart("plan", whole),
                new DsChartPart("open", rostered), new DsChartPart("rost",
                Math.Max(0, rostered - open)), new DsChartPart("work", worked)])
            { Sub = $"{PanelHours.H(whole)} {of}", End = PeopleHoursWords.Percent(rostered, whole),
                EndSub = open > 0 ? $"{PanelHours.H(open)} open" : "rostered",
                Says = $"{label}: {PanelHours.H(whole)} {of}, {PanelHours.H(rostered)} rostered" + (open > 0 ? $" ({PanelHours.H(open)} of it open in Cover)" : "")
                + $", {PanelHours.H(worked)} worked" };

        /// <summary>
        /// Sums four per-bucket series over the line rows plus the measured staff, returned in the
        /// order accrued, quoted, committed, due; each array has one entry per bucket of the read.
        /// </summary>
        private System.ValueTuple<double[], double[], double[], double[]> Parts(ApptPeopleHoursDto read)
        {
            int n = read.Buckets.Count;
            // Fills an array of bucket length n by calling h for each index; every row's
            // per-bucket list must hold at least n entries, or the index throws.
            double[] Grid(System.Func<int, double> h) { double[] g = new double[n]; for (int i = 0; i < n; i++) { g[i] = h(i); } return g; }
            var lines = LineCardRows;
            // Staff flagged GuaranteedShown are left out of the sums.
            var staff = StaffCardRows;
            // An empty result falls back to all.
            var measured = staff.Where(s => !s.GuaranteedShown).ToList();
            measured = measured.Count > 0 ? measured : staff;
            return (Grid(i => lines.Sum(r => r.ProviderAccruedHoursByBucket[i]) + measured.Sum(s => s.ProviderAccruedHoursByBucket[i])),
                Grid(i => lines.Sum(r => r.ProviderQuotedHoursByBucket[i]) + measured.Sum(s => s.ProviderQuotedHoursByBucket[i])),
                Grid(i => lines.Sum(r => r.ProviderCommittedHoursByBucket[i]) + measured.Sum(s => s.ProviderCommittedHoursByBucket[i])),
                Grid(i => lines.Sum(r => r.ProviderDueHoursByBucket[i]) + measured.Sum(s => s.ProviderDueHoursByBucket[i])));
        }

        /// <summary>
        /// A chart of weeks needs at least two buckets and at least one line or staff card row; a
        /// single bucket gives nothing to chart over time.
        /// </summary>
        private bool HasWeeks(ApptPeopleHoursDto read) => read.Buckets.Count > 1 && (LineCardRows.Count > 0 || StaffCardRows.Count > 0);

        /// <summary>
        /// A tile that can put its figure on the chart; without an on/off state it is a plain tile.
        /// </summary>
        private RenderFragment Switch(string label, string value, string note, string tone, bool? on, Action flip, string line) => __b =>
        {
            // A null on means the figure has no chart toggle, so the plain, non-clickable tile is
            // drawn instead.
            if (on is not { } shown)
            {
                __b.AddContent(0, Tile(label, value, note, tone, null, false));
                return;
            }
            // The sequence numbers here are fixed literals in source order, so Blazor's diffing
            // can match elements between renders; keep them unique and rising when editing.
            __b.OpenElement(1, "button");
            __b.AddAttribute(2, "type", "button");
            __b.AddAttribute(3, "class", "hrl-tile hrl-tile-sw");
            __b.AddAttribute(4, "data-tone", tone);
            // aria-pressed and the title both follow the current state, so the title always names
            // what a click will do next.
            __b.AddAttribute(5, "aria-pressed", shown ? "true" : "false");
            __b.AddAttribute(6, "title", shown ? $"Show {line} as one line" : $"Show {label.ToLowerInvariant()} on the {line} line");
            // The callback is bound to this component, so a click re-renders the pane once flip
            // has run.
            __b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, flip));
            __b.OpenElement(8, "span");
            __b.AddAttribute(9, "class", "hrl-tile-l");
            __b.AddContent(10, label);
            __b.CloseElement();
            __b.OpenElement(11, "b");
            __b.AddAttribute(12, "class", "hrl-tile-n");
            __b.AddContent(13, value);
            __b.CloseElement();
            __b.OpenElement(14, "span");
            __b.AddAttribute(15, "class", "hrl-tile-s");
            __b.AddContent(16, note);
            __b.CloseElement();
            __b.AddMarkupContent(17, "\r\n                ");
            __b.OpenElement(18, "span");
            __b.AddAttribute(19, "class", "hrl-tile-on");
            __b.AddContent(20, shown ? "Shown on the chart" : "Show on the chart");
            __b.CloseElement();
            __b.CloseElement();
        };

        /// <summary>A number tile; with an open action it is a button.</summary>
        private RenderFragment Tile(string label, string value, string note, string tone, Action? open, bool people = false) => __b =>
        {
            // A div when there is no open action, a button otherwise; type and onclick are only
            // added for the button.
            __b.OpenElement(0, open == null ? "div" : "button");
            if (open != null) __b.AddAttribute(1, "type", "button");
            __b.AddAttribute(2, "class", "hrl-tile");
            __b.AddAttribute(3, "data-tone", tone);
            // A null attribute value leaves data-people off the element entirely, so only people
            // tiles carry it.
            __b.AddAttribute(4, "data-people", people ? "1" : null);
            if (open != null) __b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, open));
            __b.OpenElement(6, "span");
            __b.AddAttribute(7, "class", "hrl-tile-l");
            __b.AddContent(8, label);
            __b.CloseElement();
            __b.OpenElement(9, "b");
            __b.AddAttribute(10, "class", "hrl-tile-n");
            __b.AddContent(11, value);
            __b.CloseElement();
            __b.OpenElement(12, "span");
            __b.AddAttribute(13, "class", "hrl-tile-s");
            __b.AddContent(14, note);
            __b.CloseElement();
            __b.CloseElement();
        };

        /// <summary>
        /// Returns null unless the hours round to above zero at one decimal, so 0.04 gives null;
        /// 12.46 gives "12 h" followed by the word.
        /// </summary>
        private static string? HoursNote(double hours, string word) => Math.Round(hours, 1) > 0 ? $"{Whole(hours)} {word}" : null;

        /// <summary>
        /// Math.Round here rounds halves to even, so 2.5 gives "2 h" and 3.5 gives "4 h"; N0 adds
        /// the culture's group separators.
        /// </summary>
        private static string Whole(double hours) => $"{Math.Round(hours):N0} h";

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            // The ??= keeps a single registration even if initialisation runs again; the freshness
            // source calls RefreshForPillAsync when it wants new data.
            _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
            // Recording the version first stops OnParametersSetAsync, which runs after this, from
            // seeing a change and loading a second time.
            _appliedVersion = Version;
            BuildColumns();
            await LoadAsync();
        }

        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            // Only a new Version forces a reload; every cache except the people-hours one is keyed
            // elsewhere, so all three are emptied together before loading.
            if (Version == _appliedVersion) return;
            _appliedVersion = Version;
            _reads.Clear();
            _availReads.Clear();
            _travReads.Clear();
            await LoadAsync();
        }

        protected override void OnParametersSet()
        {
            // A scope change needs no fetch: the read already holds every row, and Apply only
            // re-filters it.
            if (TeamScopeRules.Same(_appliedScope, Scope)) return;
            _appliedScope = Scope;
            // While loading or after a failure, Apply is skipped; the next successful load applies
            // the new _appliedScope itself.
            if (_loadFailure == null && _loading == null) Apply();
        }

        private async System.Threading.Tasks.Task RefreshForPillAsync()
        {
            // The availability cache is kept here; only the hours and travel reads are dropped
            // before the reload.
            _reads.Clear();
            _travReads.Clear();
            await LoadAsync();
            // InvokeAsync puts the re-render on the component's dispatcher, as this is called from
            // the freshness source rather than from a render event.
            await InvokeAsync(StateHasChanged);
        }

        private async System.Threading.Tasks.Task LoadAsync()
        {
            _loadFailure = null;
            var key = ReadKey;
            // A cached read for the same key is shown at once, with no loading state, and only the
            // background loads run.
            if (_reads.TryGetValue(key, out var cached))
            {
                _read = cached;
                Apply();
                // Not awaited, so the cached read is on screen before anything behind it finishes.
                LoadBehindAsync();
                return;
            }
            // Set and rendered before the fetch so the grids show the loading state while the
            // request runs.
            _loading = new GridLoading("Loading the hours", null);
            StateHasChanged();
            try
            {
                // Kept runs the fetch under a key built from "people.hours" and ReadKey; the first
                // callback stores and applies a read, the second only clears the loading state and
                // re-renders.
                await Kept.RunAsync<ApptPeopleHoursDto>(KeptScreens.Key("people.hours", key),
                    () => Api.GetPeopleHoursOverAsync(_span, _date, _to),
                    read =>
                    {
                        // Cached under the key read before the fetch, so a span or date change
                        // made meanwhile does not mislabel the entry.
                        _reads[key] = read;
                        _read = read;
                        _freshnessSource?.Loaded();
                        _loading = null;
                        Apply();
                    },
                    () =>
                    {
                        _loading = null;
                        StateHasChanged();
                    },
                    null);
                // Reached after RunAsync returns, whether a read arrived or not.
                LoadBehindAsync();
            }
            catch (Exception ex)
            {
                // On failure every row list is replaced with an empty one, so the grids and cards
                // show nothing from the previous read.
                _loadFailure = ex.ToUserMessage();
                _read = null;
                _lineRows = new List<ApptPeopleHoursLineDto>();
                _staffRows = new List<ApptPeopleHoursStaffDto>();
                _lineAway = new List<ApptPeopleHoursLineDto>();
                _staffAway = new List<ApptPeopleHoursStaffDto>();
                Show();
                // A null count tells the parent there is no figure to show while the load has
                // failed.
                await CountChanged.InvokeAsync(null);
            }
            finally
            {
                // Runs on every path, so a thrown fetch cannot leave the pane stuck in its loading
                // state.
                _loading = null;
            }
        }

        /// <summary>Splits the read into the rows inside the team scope and those outside it.</summary>
        private void Apply()
        {
            // Does nothing until a read has arrived.
            if (_read is not { } read) return;
            _lineRows = read.Lines.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
            _staffRows = read.Staff.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
            // Rows outside the scope are only gathered when a team scope is set; with no scope
            // both away lists are empty.
            bool scoped = _appliedScope.Count > 0;
            _lineAway = scoped ? read.Lines.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList() : new List<ApptPeopleHoursLineDto>();
            _staffAway = scoped ? read.Staff.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList() : new List<ApptPeopleHoursStaffDto>();
            // The column set depends on whether any staff row is GuaranteedShown, so columns are
            // rebuilt only when that flag flips.
            bool guaranteedShown = read.Staff.Any(r => r.GuaranteedShown);
            if (guaranteedShown != _guaranteedShown)
            {
                _guaranteedShown = guaranteedShown;
                BuildColumns();
            }
            Show();
            // The count is reported only when the read's period covers today: in-scope lines short
            // on both and staff under-rostered on both. It is not awaited.
            if (Holds(read, Today))
                _ = CountChanged.InvokeAsync(read.Lines.Count(r => r.Status == ClientHoursStatus.ShortRosteredBoth && TeamScopeRules.InScope(r.TeamIds, _appliedScope))
                    + read.Staff.Count(r => r.Status == StaffHoursStatus.UnderRosteredBoth && TeamScopeRules.InScope(r.TeamIds, _appliedScope)));
        }

        private void Show()
        {
            // The quick band only narrows the side being viewed; with _staff true the line lists
            // pass through unfiltered, and the other way round.
            _lineShown = _quick != null && !_staff ? _lineRows.Where(r => PeopleHoursWords.LineKey(r.Status) == _quick).ToList() : _lineRows;
            _staffShown = _quick != null && _staff ? _staffRows.Where(r => PeopleHoursWords.StaffKey(r.Status) == _quick).ToList() : _staffRows;
            _lineOutside = _quick != null && !_staff ? _lineAway.Where(r => PeopleHoursWords.LineKey(r.Status) == _quick).ToList() : _lineAway;
            _staffOutside = _quick != null && _staff ? _staffAway.Where(r => PeopleHoursWords.StaffKey(r.Status) == _quick).ToList() : _staffAway;
        }

        /// <summary>
        /// Within 15 points below the good mark is "warn"; with good at 90, a pct of 80 is "warn"
        /// and 74 is "bad".
        /// </summary>
        private static string RingTone(double pct, double good) => pct >= good ? "good" : pct >= good - 15 ? "warn" : "bad";
        /// <summary>
        /// Both ends are inclusive and compared by date only, so a read from Monday to Sunday holds
        /// both days.
        /// </summary>
        private static bool Holds(ApptPeopleHoursDto read, DateTime day) => read.PeriodFrom.Date <= day && day <= read.PeriodTo.Date;
        /// <summary>
        /// Today if the shown period contains it, otherwise the period's first day, so a span
        /// change stays near the period being viewed.
        /// </summary>
        private static DateTime AnchorOf(ApptPeopleHoursDto read) => Holds(read, Today) ? Today : read.PeriodFrom.Date;
        private async System.Threading.Tasks.Task PickSpanAsync(string value)
        {
            // The value comes from a select as the enum's number; anything that is not an integer
            // is ignored.
            if (!int.TryParse(value, out var spanId)) return;
            var span = (ApptPeopleHoursSpan)spanId;
            if (span == _span) return;
            // Custom does not load by itself; it opens the range dialog, and CustomAsync loads
            // once a range is chosen.
            if (span == ApptPeopleHoursSpan.Custom)
            {
                // Remembered so the dialog's closing X can put the span back - a backdrop
                // escape still keeps the span it was clicked into.
                _beforeCustom = _span;
                _customOpen = true;
                return;
            }
            // With no read yet, the new span is anchored on today.
            var anchor = _read is { } read ? AnchorOf(read) : Today;
            await GoAsync(span, anchor, null);
        }

        private void CustomOpenChanged(bool open)
        {
            _customOpen = open;
            // Once the dialog closes by any path the remembered span is dropped.
            if (!open) _beforeCustom = null;
        }

        private async System.Threading.Tasks.Task CustomAsync((DateTime From, DateTime To) range)
        {
            _customOpen = false;
            _beforeCustom = null;
            // Both ends are cut to dates, so any time of day in the picked range is ignored.
            await GoAsync(ApptPeopleHoursSpan.Custom, range.From.Date, range.To.Date);
        }
        private async System.Threading.Tasks.Task StepAsync(int step)
        {
            // Stepping needs a loaded period to measure from.
            if (_read is null) return;
            if (_span == ApptPeopleHoursSpan.Custom)
            {
                // A period of the same length.
                var len = (_read.PeriodTo.Date - _read.PeriodFrom.Date).Days + 1;
                // For 1 to 7 March the length is 7, so a step of 1 gives 8 to 14 March and a step
                // of -1 gives 22 to 28 February.
                await GoAsync(_span, _read.PeriodFrom.Date.AddDays(step * len), _read.PeriodTo.Date.AddDays(step * len));
            }
            else await GoAsync(_span, step < 0 ? _read.PeriodFrom.Date.AddDays(-1) : _read.PeriodTo.Date.AddDays(1), null);
        }

        /// <summary>A Custom put back to today keeps its length - from so many days ago to now.</summary>
        private async System.Threading.Tasks.Task TodayAsync()
        {
            if (_span == ApptPeopleHoursSpan.Custom && _read is not null)
            {
                // Days between the ends, one less than the length: for 1 to 7 March back is 6, so
                // on 20 March the new range is 14 to 20 March, still seven days.
                var back = (_read.PeriodTo.Date - _read.PeriodFrom.Date).Days;
                await GoAsync(_span, Today.AddDays(-back), Today);
            }
            else await GoAsync(_span, Today, null);
        }
        private async System.Threading.Tasks.Task PickDateAsync(DateTime day)
        {
            // The picker is closed before the load so it does not stay open while the read is
            // fetched.
            _pickOpen = false;
            await GoAsync(_span, day.Date, null);
        }

        private async System.Threading.Tasks.Task GoAsync(ApptPeopleHoursSpan span, DateTime date, DateTime? to)
        {
            (_span, _date, _to) = (span, date, to);
            // The three fields are set before LoadAsync, which reads ReadKey when it starts.
            await LoadAsync();
        }

        private void FiltersChanged(bool staff, GridFilterSet set)
        {
            // A set with the same signature is ignored, so a grid reporting the filters it already
            // has causes no extra render.
            if ((staff ? _staffFilters : _lineFilters).Signature == set.Signature) return;
            if (staff) _staffFilters = set; else _lineFilters = set;
            StateHasChanged();
        }

        /// <summary>
        /// The rows the filter line keeps. Every grid runs this from its own Apply; the
        /// cards have no grid to run, so they run it from here, with the SAME expression
        /// column - the panel and the grids talk about one set of rows, not two readings
        /// of it that agree only while someone remembers to keep them apart.
        /// </summary>
        private static List<T> CardRows<T>(List<T> rows, GridFilterSet set, IReadOnlyList<GridColumn<T>> columns)
        {
            // The Where calls below are deferred and chain, so each pick narrows what the earlier
            // picks kept.
            IEnumerable<T> kept = rows;
            foreach (var (key, picks) in set.Picks)
            {
                // Status picks and empty picks do not filter the cards here.
                if (key == "status" || picks.Count == 0) continue;
                var column = columns.FirstOrDefault(c => c.Key == key);
                // A key with no matching column is skipped and its pick has no effect.
                if (column is null) continue;
                var allowed = picks.ToHashSet(StringComparer.Ordinal);
                // A key in LeftOut turns the pick around: its listed values are dropped rather
                // than kept. With picks A and B on a column, only rows showing A or B stay; once
                // left out, every row except those stays.
                bool keep = !set.LeftOut.Contains(key);
                // The value is compared ordinally, so case and accents must match the column's
                // text exactly.
                kept = kept.Where(r => allowed.Contains(column.Value(r)) == keep);
            }
            // When nothing filtered, the caller gets the same list instance it passed in, not a
            // copy.
            return kept as List<T> ?? kept.ToList();
        }

        private void PickView(string key)
        {
            // Picking the current view does nothing, so the band and lists stay as they are.
            if (key == View) return;
            _overview = key == OverviewKey;
            _matches = key == MatchesKey; _availability = key == AvailabilityKey; _travel = key == TravelKey;
            // The overview leaves _staff as it was, so coming back from it returns to the side
            // last viewed.
            if (!_overview)
                _staff = key == StaffKey || key == AvailabilityKey || key == TravelKey;
            // Band keys differ between the line and staff sides, so the band is cleared on every
            // view change.
            _quick = null;
            Show();
            // Not awaited; the parent is told the list changed while this handler returns.
            _ = ListChanged.InvokeAsync();
        }
        private void PickBand(string key)
        {
            // The All key clears the band; any other key becomes the band that Show filters on.
            _quick = key == AllKey ? null : key;
            Show();
        }
        /// <summary>Beyond today's own week a row opens on the first day of the period shown.</summary>
        private DateTime? OpenOn(bool staff) => _read is { } read && !Holds(read, Today) ? read.PeriodFrom : null;
        /// <summary>
        /// Both openers pass the row's id with OpenOn, which is null when there is no read or the
        /// period shown holds today, and the period's first day otherwise.
        /// </summary>
        private Task OpenLine(ApptPeopleHoursLineDto row) => OpenRequested.InvokeAsync((row.ClientId, OpenOn(false)));
        private Task OpenStaff(ApptPeopleHoursStaffDto row) => OpenRequested.InvokeAsync((row.PersonId, OpenOn(true)));

        /// <summary>The open list as CSV, or null when there is nothing to download.</summary>
        public Raldalio.Client.Export.CsvExport? BuildExport() => _staff
            ? _staffGrid is { } && _staffShown.Count > 0 ? _staffGrid.BuildExport("Staff hours", null) : null
            : _lineGrid is { } && _lineShown.Count > 0 ? _lineGrid.BuildExport("Client hours", null) : null;
    }
}
