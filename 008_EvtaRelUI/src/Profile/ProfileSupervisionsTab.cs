/*
 * Shows one person's supervisions in a data grid on their profile, and reloads them when the
 * person changes or when the cascaded freshness tracker calls back. OnParametersSetAsync registers
 * with the tracker once and calls LoadAsync only for a PersonId it has not loaded yet. LoadAsync
 * fetches the viewer's permissions and the person's supervisions through KeptLoad, and its
 * callbacks fill _rows, _own and _failure, which BuildRenderTree hands to the grid. A load that
 * finishes after PersonId has moved on is dropped. Clicking a row or its menu item navigates to
 * that supervision's page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The profile's **Supervisions** tab: the person's supervisions in one grid. The person comes from the
/// parameters; **Own** is set when the signed-in user is that person. Open a line to read the session.
/// </summary>
public class ProfileSupervisionsTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts empty so the grid has a list before the first load; each load replaces it wholesale,
    /// and a thrown failure resets it to empty.
    /// </summary>
    List<ApptPersonSupervisionDto> _rows = [];
    /// <summary>
    /// Non-null from the start so the first render shows the loading state; LoadAsync sets a new
    /// one and clears it to null when it ends.
    /// </summary>
    GridLoading _loading = new("Loading the supervisions");
    KeptLoad _kept;
    /// <summary>
    /// Null when no FreshnessTracker is cascaded; otherwise set once and disposed in Dispose.
    /// </summary>
    FreshnessSource _freshnessSource;
    /// <summary>
    /// Null means no error, which also makes FailureContent null.
    /// </summary>
    string _failure;
    /// <summary>
    /// Starts at 0, so the first parameter set with, say, PersonId 42 loads, while a PersonId of 0
    /// matches and loads nothing.
    /// </summary>
    int _loadedFor;
    /// <summary>
    /// True when the signed-in user's id equals the person's; picks the wording of the grid note
    /// and the empty texts.
    /// </summary>
    bool _own;
    [Inject] NavigationManager Nav { get; set; }
    [Inject] IRaldalioApiClient Api { get; set; }
    [Inject] IServiceProvider Provider { get; set; }
    /// <summary>
    /// Resolved from the service provider on first use, then cached in _kept.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public int PersonId { get; set; }

    /// <summary>
    /// Used in the note and empty texts when no first name is passed.
    /// </summary>
    [Parameter] public string PersonFirst { get; set; } = "this person";

    [CascadingParameter] public FreshnessTracker Freshness { get; set; }

    static readonly GridSort _initialSort = new("when", true);

    /// <summary>
    /// Only with, role, how and status are filterable and groupable; status shows the first item of
    /// SupervisionList.Status, notes displays a summary but sorts by the raw text, and the last
    /// column carries the record id.
    /// </summary>
    readonly IReadOnlyList<GridColumn<ApptPersonSupervisionDto>> _columns =
    [
        new GridColumn<ApptPersonSupervisionDto>
        {
            // RangeValue packs the start day into one number so the range filter compares whole
            // days, ignoring time: day 7 of month 3 of year Y gives Y*10000 + 307.
            Key = "when",
            FilterSection = "When",
            Label = "When",
            Width = "170px",
            Noun = "when it was",
            Value = SupervisionList.Day,
            Sub = SupervisionList.Span,
            SortValue = r => r.Start,
            SortLabels = ("oldest first", "newest first"),
            FilterKind = GridFilterKind.Range,
            RangeValue = r => r.Start.Year * 10000m + r.Start.Month * 100 + r.Start.Day,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "with",
            FilterSection = "Who",
            Label = "With",
            Width = "minmax(160px,1fr)",
            Filter = true,
            Groupable = true,
            Noun = "person",
            Value = r => r.OtherName,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "role",
            FilterSection = "Who",
            Label = "Role",
            Width = "120px",
            Filter = true,
            Groupable = true,
            Noun = "role",
            Value = SupervisionList.Role,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "how",
            FilterSection = "What",
            Label = "How",
            Width = "110px",
            Tone = "muted",
            Filter = true,
            Groupable = true,
            Noun = "how",
            Value = SupervisionList.How,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "status",
            FilterSection = "Status",
            Label = "Status",
            Width = "130px",
            Filter = true,
            Groupable = true,
            Noun = "status",
            Value = r => SupervisionList.Status(r).Item1,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "clients",
            Label = "Clients claimed",
            Width = "minmax(180px,1.4fr)",
            Noun = "clients",
            Value = SupervisionList.Clients,
        },
        new GridColumn<ApptPersonSupervisionDto>
        {
            Key = "notes",
            Label = "Notes",
            Width = "90px",
            Tone = "muted",
            Noun = "notes",
            Value = r => SupervisionList.Notes(r.Notes),
            SortValue = r => r.Notes,
        },
        GridColumn<ApptPersonSupervisionDto>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// The grid's note and empty texts depend on _own, so they change wording after a load sets it;
    /// grid state is kept under the profile.supervisions key.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "prof-hist");
        __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>>(2);
        __builder.AddComponentParameter(3, "StateKey", "profile.supervisions");
        __builder.AddComponentParameter(4, "Columns", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>>>(_columns));
        __builder.AddComponentParameter(5, "Rows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>>((System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>)(_rows)));
        // Rows are keyed by r.Key, the same key Open uses to build the supervision's page.
        __builder.AddComponentParameter(6, "RowKey", (Func<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto, object>)((r) => r.Key));
        __builder.AddComponentParameter(7, "PopOut", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(8, "OnRowClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto>(this, Open)));
        __builder.AddComponentParameter(9, "RowMenu", (Func<global::Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionDto, System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridMenuItem>>)(r => RowMenuOf(r)));
        __builder.AddComponentParameter(10, "SearchPlaceholder", (string)("Search supervisions"));
        __builder.AddComponentParameter(11, "InitialSort", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialSort));
        __builder.AddComponentParameter(12, "Loading", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_loading));
        __builder.AddComponentParameter(13, "Failure", (Microsoft.AspNetCore.Components.RenderFragment)(FailureContent));
        __builder.AddComponentParameter(14, "CountNoun", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(new GridCountNoun("supervision", "supervisions")));
        __builder.AddComponentParameter(15, "Note", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SupervisionList.Note(_own, PersonFirst)));
        __builder.AddComponentParameter(16, "EmptyTitle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SupervisionList.EmptyTitle(_own)));
        __builder.AddComponentParameter(17, "EmptyNote", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SupervisionList.EmptyNote(_own, PersonFirst)));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// With a failure, shows an inline error whose Try again button reruns LoadAsync.
    /// </summary>
    RenderFragment FailureContent => _failure is null ? null : __builder => {
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsStateInlineError>(18);
        __builder.AddComponentParameter(19, "Title", "The supervisions did not load");
        __builder.AddComponentParameter(20, "Message", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_failure));
        __builder.AddAttribute(21, "ChildContent", (RenderFragment)(__builder2 => {
            __builder2.OpenElement(22, "button");
            __builder2.AddAttribute(23, "class", "pctl");
            __builder2.AddAttribute(24, "type", "button");
            // An EventCallback created with this re-renders the component after LoadAsync
            // completes.
            __builder2.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
            __builder2.AddContent(26, "Try again");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    };

    protected override async Task OnParametersSetAsync() {
        // Register once; from then on the freshness cycle reloads this tab and repaints.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Re-renders of the parent set parameters again; without this check each one would
        // refetch.
        if (_loadedFor == PersonId) {
            return;
        }
        // Recorded before awaiting, so a parameter set arriving mid-load for the same person does
        // not start a second load.
        _loadedFor = PersonId;
        await LoadAsync();
    }

    /// <summary>
    /// Called by the freshness tracker outside this component's own events, so the repaint goes
    /// through InvokeAsync.
    /// </summary>
    async Task RefreshForPillAsync() {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shared by row clicks and the row menu item.
    /// </summary>
    void Open(ApptPersonSupervisionDto r)
        => Nav.NavigateTo(SupervisionView.PageOf(r.Key));

    /// <summary>The row's menu: open the supervision.</summary>
    IReadOnlyList<GridMenuItem> RowMenuOf(ApptPersonSupervisionDto r)
        => [new GridMenuItem("Open the supervision", () => Open(r))];

    async Task LoadAsync() {
        // A fresh loading state each run makes the grid show loading again on retry and refresh.
        _loading = new GridLoading("Loading the supervisions");
        // Captured so the callbacks can tell whether PersonId changed while the requests were in
        // flight.
        int person = PersonId;
        // Clears the old error so a retry starts without it.
        _failure = null;
        try {
            // Both Api calls (the viewer's permissions and the person's supervisions) run together as one
            // kept request for this person.
            await Kept.RunAsync(KeptKeys.Person(PersonId) + "supervisions", async () => {
                // Both requests start before either is awaited; after Task.WhenAll, awaiting each
                // task only reads its result.
                var meTask = Api.GetCurrentUserPermissionsAsync();
                var supervisionsTask = Api.GetPersonSupervisionsAsync(person);
                await Task.WhenAll(meTask, supervisionsTask);
                UserPermissionsDto me = await meTask;
                // Own when the viewer's UserId equals the person being shown.
                bool own = me.UserId == person;
                ApptPersonSupervisionsDto answer = await supervisionsTask;
                return new SupervisionsRead(own, answer);
            }, read => {
                // A result for a person no longer shown is dropped, so it cannot overwrite the
                // current person's rows.
                if (person != PersonId) {
                    return;
                }
                _own = read.Own;
                _rows = read.Answer.Rows;
                // The answer can carry rows and a Problem message together; both are kept.
                _failure = read.Answer.Problem;
                // Tells the freshness tracker this tab finished a load.
                _freshnessSource?.Loaded();
            }, () => {
                // Clears the loading state and repaints once the kept request settles.
                _loading = null;
                StateHasChanged();
            });
        } catch (Exception ex) {
            // A failure for a person no longer shown is ignored as well.
            if (person != PersonId) {
                return;
            }
            _rows = [];
            // An ApiException shows its own message; any other exception shows a generic
            // connection message.
            _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        } finally {
            // Runs on success and failure alike, so the grid never stays in the loading state
            // after this method returns.
            _loading = null;
        }
    }

    /// <summary>
    /// Unregisters from the freshness tracker so it stops calling RefreshForPillAsync on a removed
    /// tab.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>What a render needs from one round of supervisions.</summary>
    sealed record SupervisionsRead(bool Own, ApptPersonSupervisionsDto Answer);
}
