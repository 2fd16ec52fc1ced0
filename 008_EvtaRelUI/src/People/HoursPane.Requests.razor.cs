/*
 * Supplies the hours pane's derived view data and its times-request dialog. Read-only properties
 * build titles, footer text, tile segments and row lists on every access. They start from the
 * loaded hours, travel and availability results, narrowed by the open tile key _quick and the
 * applied team scope. The request flow runs OpenRequest to snapshot who is listed, then
 * SendRequestAsync posts the chosen people and, on success, clears _availReads and reloads
 * availability. AcceptAnswerAsync closes one person's request the same way. Failures become user
 * messages in _requestFailure or _lunchProblem rather than escaping as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Segment = EvtaRel.UI.Components.DsSegmentScope.Segment;

namespace EvtaRel.UI.People;

public partial class HoursPane
{
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    [Parameter] public EventCallback<(int PersonId, DateTime? Due)> OpenRequested { get; set; }
    [Parameter] public EventCallback ListChanged { get; set; }
    [Parameter] public RenderFragment? TeamMenu { get; set; }
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>NZ today.</summary>
    static DateTime Today => NzClock.Today;
    /// <summary>What a cache entry is filed under: its span and dates.</summary>
    string ReadKey => $"{(int)_span}:{_date:yyyy-MM-dd}:{_to:yyyy-MM-dd}";

    /// <summary>
    /// Null when nothing failed, so the slot renders nothing; the sequence numbers are fixed
    /// constants, kept apart from those in TravelFailureContent.
    /// </summary>
    RenderFragment? FailureContent => _loadFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(289);
        builder.AddComponentParameter(290, "Title", (object)"The hours did not load");
        builder.AddComponentParameter(291, "Message", (object)_loadFailure);
        builder.CloseComponent();
    };

    string EmptyTitle
    {
        get
        {
            var key = _quick;
            // The tile key picks a noun from the staff or line table; a tile with no entry falls
            // through to the general title.
            if (key is not null && (_staff ? StaffEmpty : LineEmpty).TryGetValue(key, out var noun))
            {
                return "No " + noun + " in this scope";
            }
            return _staff ? "No staff in this scope" : "No client service lines with hours in this scope";
        }
    }

    string Footer
    {
        get
        {
            var read = _read;
            if (read is null)
            {
                // There is nothing to describe before a read exists, so the footer yields null
                // despite its string type.
                return null!;
            }
            if (_travel)
            {
                // The boolean passed to Over is true in the travel and availability modes, false
                // for matches, and follows _staff otherwise.
                var how = PeopleHoursWords.Over(read, true, Today) + _quick switch
                {
                    SpareKey => " · Spare time",
                    TightKey => " · Too tight",
                    RightKey => " · All right",
                    _ => ""
                };
                return how;
            }
            if (_availability)
            {
                // A failed accept from AcceptAnswerAsync shows here, appended after the scope
                // words.
                var how = PeopleHoursWords.Over(read, true, Today) + (_lunchProblem is null ? "" : " · " + _lunchProblem);
                return how;
            }
            if (_matches)
            {
                var how = PeopleHoursWords.Over(read, false, Today) + _quick switch
                {
                    MatchedKey => " · With a match",
                    UnmatchedKey => " · No match",
                    _ => ""
                };
                return how;
            }
            // When _quick matches no band key, FirstOrDefault gives null and only the scope words
            // are shown.
            var band = (_staff ? StaffBands : LineBands).FirstOrDefault(b => b.Key == _quick);
            return PeopleHoursWords.Over(read, _staff, Today) + (band is null ? "" : " · " + band.Word);
        }
    }

    RenderFragment? TravelFailureContent => _travFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(292);
        builder.AddComponentParameter(293, "Title", (object)"The travel did not load");
        builder.AddComponentParameter(294, "Message", (object)_travFailure);
        builder.CloseComponent();
    };

    /// <summary>The rows within the team scope.</summary>
    List<ApptHoursTravelRowDto> TravelRows =>
        _trav?.Rows.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList()
            ?? new List<ApptHoursTravelRowDto>();
    static bool AllRight(ApptHoursTravelRowDto r) => r.SpareCount == 0 && r.TightCount == 0;

    /// <summary>The per person rows the shown tile keeps.</summary>
    List<ApptHoursTravelRowDto> TravelShown => _quick switch
    {
        SpareKey => TravelRows.Where(r => r.SpareCount > 0).ToList(),
        TightKey => TravelRows.Where(r => r.TightCount > 0).ToList(),
        RightKey => TravelRows.Where(AllRight).ToList(),
        ExplainedKey => TravelRows.Where(r => r.ExplainedCount > 0).ToList(),
        _ => TravelRows,
    };

    /// <summary>Everyone, then the problems first.</summary>
    List<Segment> TravelSegments
    {
        get
        {
            // Taken once into a local so the team-scope filter runs a single time for all five
            // counts.
            var rows = TravelRows;
            // A row can count under several tiles: one with SpareCount 1 and TightCount 2 counts
            // under Spare time and Too tight but not All right, so the tile counts need not add up
            // to All.
            return
            [
                new(AllKey, "All", rows.Count, null, null, null, null),
                new(SpareKey, "Spare time", rows.Count(r => r.SpareCount > 0), null, null, null, "warn"),
                new(TightKey, "Too tight", rows.Count(r => r.TightCount > 0), null, null, null, "bad"),
                new(RightKey, "All right", rows.Count(AllRight), null, null, null, "good"),
                new(ExplainedKey, "Explained", rows.Count(r => r.ExplainedCount > 0), null, null, null, null),
            ];
        }
    }

    string TravelEmptyTitle
    {
        get
        {
            if (_trav is { TooLong: true } tl)
            {
                // Integer division, so a MaxDays of 60 reads as 8 weeks.
                return $"Travel is worked out for {tl.MaxDays / 7} weeks or less";
            }
            return _quick switch
            {
                SpareKey => "Nobody has spare time between shifts in this scope",
                ExplainedKey => "Nobody has a gap with a reason in this scope",
                TightKey => "Nobody has a gap too tight for the travel in this scope",
                RightKey => "Nobody with every gap right in this scope",
                _ => "No drives between shifts in this scope",
            };
        }
    }

    [Parameter] public EventCallback<string> OnShift { get; set; }

    /// <summary>By person, or one row per gap.</summary>
    IReadOnlyList<Segment> TravelBySegments =>
    [
        new(ByPersonKey, "By person", TravelRows.Count, null, null, null, null),
        new(ByShiftKey, "By shift", TravelRows.Sum(r => r.Gaps.Count), null, null, null, null),
    ];

    /// <summary>The gaps the shown rows keep under the open tile.</summary>
    List<TravelGap> GapsShown =>
        TravelShown
            .SelectMany(r => r.Gaps
                .Where(g => GapIn(g, _quick))
                .Select(g => new TravelGap(r, g)))
            .ToList();

    string GapsEmptyTitle
    {
        get
        {
            if (_trav is { TooLong: true } tl)
            {
                return $"Travel is worked out for {tl.MaxDays / 7} weeks or less";
            }
            return _quick switch
            {
                SpareKey => "No gap with spare time in this scope",
                ExplainedKey => "No gap has a reason in this scope",
                TightKey => "No gap too tight for the travel in this scope",
                _ => "No gap is too long or too tight in this scope",
            };
        }
    }

    /// <summary>Whether a gap is under the open tile.</summary>
    static bool GapIn(ApptSpareDto g, string tile) => tile switch
    {
        SpareKey => g.Fit == TravelFit.Spare && !g.Explained,
        TightKey => g.Fit == TravelFit.Tight,
        ExplainedKey => g.Explained,
        _ => true,
    };

    /// <summary>
    /// Sorted by name ignoring case; a person without times set shows that note instead of a
    /// position.
    /// </summary>
    IReadOnlyList<TickItem> RequestItems =>
        AvailRows
            .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .Select(r => new TickItem(r.PersonId, r.Name, r.TimesSet ? r.Position : "Times not set", false, null))
            .ToList();

    public void OpenRequest()
    {
        _requestFailure = null;
        // Only the availability grid outside the overview narrows the list, to the grid's shown
        // rows; without a grid it falls back to every row.
        _requestList = _availability && !_overview ? _availGrid?.ShownRows().ToList() ?? AvailRows : AvailRows;
        _requestNarrowed = _requestList.Count < AvailRows.Count;
        // Defaults to asking those without times when any are listed, otherwise everyone listed.
        _requestWho = _requestList.Any(r => !r.TimesSet) ? UnsetKey : "all";
        // A narrowed list starts with its people ticked, so switching to Choose people keeps the
        // same set.
        _requestTicked = _requestNarrowed ? _requestList.Select(r => r.PersonId).ToHashSet() : new HashSet<int>();
        _requestOpen = true;
        // Asks for a render, since a call from outside this component's own event handlers would
        // not trigger one.
        StateHasChanged();
    }

    public bool CanRequest => _avail is { CanRequest: true };
    void CloseRequest() => _requestOpen = false;

    List<ApptHoursAvailabilityRowDto> RequestPeople =>
        _requestWho switch
        {
            "pick" => AvailRows.Where(r => _requestTicked.Contains(r.PersonId)).ToList(),
            "all" => _requestList,
            _ => _requestList.Where(r => !r.TimesSet).ToList(),
        };

    IReadOnlyList<EvtaRel.UI.Components.DsSegmentScope.Segment> RequestWho =>
    [
        new(UnsetKey, "Times not set", _requestList.Count(r => !r.TimesSet), null, null, null, null),
        new("all", "Everyone shown", _requestList.Count, null, null, null, null),
        new("pick", "Choose people", _requestWho == "pick"
            ? _requestTicked.Count(id => AvailRows.Any(r => r.PersonId == id)) : null, null, null, null, null),
    ];

    string RequestWhoWords
    {
        get
        {
            var n = RequestPeople.Count;
            return n == 0
                ? _requestWho == "pick" ? "Tick the staff to ask."
                    : _requestNarrowed ? "Nobody to ask in the list as it is shown." : "Nobody to ask in this scope."
                : n <= 6 ? string.Join(", ", RequestPeople.Select(r => r.Name))
                    : string.Join(", ", RequestPeople.Take(5).Select(r => r.Name)) + $" and {n - 5} more";
        }
    }

    void SetRequestDue(string value)
    {
        if (DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d))
        {
            // Input that does not parse as yyyy-MM-dd is ignored and the earlier due date stays.
            _requestDue = d;
        }
    }

    async Task SendRequestAsync()
    {
        _requestBusy = true;
        _requestFailure = null;
        try
        {
            var failure = (await Api.SendTimesRequestsAsync(new ApptTimesRequestSend
            {
                PersonIds = RequestPeople.Select(r => r.PersonId).ToList(),
                Due = _requestDue,
                Message = _requestMessage,
            })).Problem;
            // A problem reported by the API keeps the dialog open with the message shown.
            if (failure is not null)
            {
                _requestFailure = failure;
                return;
            }
            _requestOpen = false;
            _requestMessage = null;
            // The cached availability reads are cleared before reloading, so the reload fetches
            // the updated state.
            _availReads.Clear();
            await LoadAvailAsync();
        }
        catch (Exception ex)
        {
            _requestFailure = ex.ToUserMessage();
        }
        finally
        {
            // Cleared in finally so the busy state ends on success, on a reported problem and on
            // an exception alike.
            _requestBusy = false;
        }
    }

    async Task AcceptAnswerAsync(ApptHoursAvailabilityRowDto r)
    {
        // A row with no open request has nothing to close.
        if (r.RequestId is not { } id)
        {
            return;
        }
        _lunchProblem = null;
        try
        {
            var failure = (await Api.CloseTimesRequestAsync(id, true)).Problem;
            if (failure is not null)
            {
                _lunchProblem = failure;
                return;
            }
        }
        catch (Exception ex)
        {
            _lunchProblem = ex.ToUserMessage();
            return;
        }
        // Reached only when closing succeeded; any failure returned above without reloading.
        _availReads.Clear();
        await LoadAvailAsync();
    }

    /// <summary>
    /// Built once from Provider on first use and then reused.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
}
