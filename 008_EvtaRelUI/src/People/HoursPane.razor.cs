using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.People
{
    /// <summary>
    /// Staff Hours — the roster's selection with its own scheduled-hours family.
    /// </summary>
    public partial class HoursPane : ComponentBase, IDisposable
    {
        // Request-the-night sheet: the orchestration is reused, but the initiator
        // is named in the wording rather than a staff-first construction.
        private bool _requestOpen;
        /// <summary>
        /// Tracks an in-flight cover request for the sheet. The message and failure below carry its
        /// outcome.
        /// </summary>
        private bool _requestBusy;
        private string? _requestMessage;
        private string? _requestFailure;

        // Availability — where the spare capacity sits relative to need.
        private DsDataGrid<ApptHoursAvailabilityRowDto>? _availGrid;

        // The guaranteed-care fetch narrows to the day's rostered band.
        private bool _requestNarrowed;

        // The kept load — wire cache discipline (two-clock freshness).
        private KeptLoad? _kept;
        private FreshnessSource? _freshnessSource;

        // The line grid — the unit/client variants.
        private DsDataGrid<ApptPeopleHoursLineDto>? _lineGrid;

        // The staff variant — named person slots with day flags.
        private DsDataGrid<ApptPeopleHoursStaffDto>? _staffGrid;

        // The full read — the whole family rides one read; a pick filters it here
        // (dashboards pattern: wire once, pick filters). Null until the first read.
        private ApptPeopleHoursDto? _read;
        private bool _guaranteedShown;
        /// <summary>
        /// Set when the full read fails. _read stays null until a read succeeds, so views must
        /// handle both being unset.
        /// </summary>
        private string? _loadFailure;

        // The lens: the toolbar toggle decides who the view is about. Default Client.
        private bool _staff;

        // Today-anchored by default.
        private DateTime? _to;

        // Popover for the native time input (.rz-pane-hours-pick chip).
        private bool _pickOpen;

        // The custom span opens its own inputs overlay; the remembered span goes back when the
        // custom span is abandoned.
        private bool _customOpen;
        /// <summary>
        /// Null while no custom span is open. Whatever it holds is put back when the custom span is
        /// abandoned.
        /// </summary>
        private ApptPeopleHoursSpan? _beforeCustom;

        /// <summary>
        /// The quick select starts on AllKey. A const may be used here even though it is declared
        /// below the field.
        /// </summary>
        private string _quick = AllKey;
        private const string AllKey = "_all";
        private bool _matches;

        // The Hours Preview page's markers: Overview (the count card), Staff (the load's
        // people), Clients (the client hours), Matches (the decision).
        private const string OverviewKey = "overview";
        private const string StaffKey = "staff";
        private const string ClientsKey = "clients";
        private const string MatchesKey = "matches";

        // The Availability + Travel markers ship with the grids themselves.
        private const string AvailabilityKey = "availability";
        private const string TravelKey = "travel";
        private bool _travel;
        private ApptHoursTravelDto? _trav;
        /// <summary>
        /// Kept apart from _loadFailure, so a travel failure does not hide the main read.
        /// </summary>
        private string? _travFailure;
        private const string SpareKey = "spare";
        private const string TightKey = "tight";
        private const string RightKey = "right";
        private const string ExplainedKey = "explained";

        // The staff grid's own pivot: by person or by shift.
        private const string ByPersonKey = "person", ByShiftKey = "shift";
        private bool _byShift;
        private bool _availability;
        private ApptHoursAvailabilityDto? _avail;
        /// <summary>
        /// Kept apart from _loadFailure, so an availability failure does not hide the main read.
        /// </summary>
        private string? _availFailure;
        private string? _lunchProblem;

        /// <summary>
        /// Starts at zero before anything is applied.
        /// </summary>
        private int _appliedVersion;
        /// <summary>
        /// Several marker keys share one declaration. Each value must stay distinct from the
        /// others.
        /// </summary>
        private const string SetKey = "set", AcceptKey = "accept", UnsetKey = "unset", LunchKey = "lunch";

        // Callouts — the "I need people who…" quick selects.
        private const string AskedKey = "asked", MatchedKey = "match", UnmatchedKey = "nomatch";

        private const int FurthestShown = 5;

        // Page shell — the wide screen.
        private bool _splitClient, _splitStaff;
    }
}
