using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.ClientReviews;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Screens;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core;

namespace Raldalio.Client;

/// <summary>
/// A screen's answer, held so the same endpoint's answer is not fetched once per reader.
/// </summary>
/// <remarks>
/// <para>The server assembles a screen once; one endpoint answers for several readers, under
/// <see cref="Under"/> the part each one reads. The people list's one endpoint answers for three
/// readers, the tree, the chips and the title beside the records: a block that reads from one
/// reader settles while another is still loading, so all read the same assembly.</para>
/// <para>Every read raises the same user's error <c>RaldalioApiClient.ReadPartAsync</c> raises, and a part
/// the screen's answer does not hold is an error of its own. The answer is one screen's, for that
/// screen's facts: keyed on them, it is valid while they hold.</para>
/// </remarks>
public sealed class ScreenBundle
{
    /// <summary>
    /// Every reader shares one client and one dictionary. Under only copies references, so all
    /// views read the same assembled answer.
    /// </summary>
    private readonly RaldalioApiClient _client;
    private readonly IReadOnlyDictionary<string, ScreenPartDto> _parts;
    /// <summary>
    /// The prefix is joined to the key by plain concatenation. Under("users") gives "users" +
    /// "tree" = "userstree", so a prefix must end with whatever separator the part keys use, for
    /// example "users/".
    /// </summary>
    private readonly string _prefix;

    internal ScreenBundle(
        RaldalioApiClient client,
        IReadOnlyDictionary<string, ScreenPartDto> parts,
        string prefix)
    {
        _client = client;
        _parts = parts;
        _prefix = prefix;
    }

    /// <summary>Whether the screen offered this part: <c>Has("user")</c>, never <c>Has("users/user")</c>.</summary>
    public bool Has(string key) => _parts.ContainsKey(_prefix + key);

    /// <summary>The route the part reads, for a caller storing one answer per route
    /// (<see cref="HasDashboardFor"/>).</summary>
    public string? RouteOf(string key) => _parts.TryGetValue(_prefix + key, out var part) ? part.Route : null;

    /// <summary>A child view's local keys under the screen's, <c>Under("users")</c> for the people
    /// list, whose panes read <c>Has("tree")</c> rather than <c>Has("users/tree")</c>.</summary>
    public ScreenBundle Under(string prefix) => new(_client, _parts, _prefix + prefix);

    /// <summary>
    /// An unknown part throws instead of returning a default, so a screen that reads a part it was
    /// never offered fails loudly. Use Has to probe for a part first.
    /// </summary>
    private ScreenPartDto Part(string key) =>
        _parts.TryGetValue(_prefix + key, out var part)
            ? part
            : throw new InvalidOperationException($"The screen's answer has no part '{_prefix + key}'. Ask {nameof(Has)} first.");

    /// <summary>
    /// The users, facets and groups readers each take a key because the people list reads several
    /// parts of the same type. The other readers use fixed keys.
    /// </summary>
    public Task<PagedResult<UserListDto>> UsersAsync(string key) =>
        _client.ReadPartAsync<PagedResult<UserListDto>>(Part(key), "Unable to load users. Please try again.");

    public Task<UserFacetsDto> FacetsAsync(string key) =>
        _client.ReadPartAsync<UserFacetsDto>(Part(key), "Unable to load users. Please try again.");

    public Task<List<UserGroupCountDto>> GroupsAsync(string key) =>
        _client.ReadPartAsync<List<UserGroupCountDto>>(Part(key), "Unable to load users. Please try again.");

    /// <summary>
    /// The user part goes through its own reader, not ReadPartAsync, so its error handling is
    /// whatever ReadUserPartAsync defines.
    /// </summary>
    public Task<UserDetailDto> UserAsync() => _client.ReadUserPartAsync(Part("user"));

    public Task<ProfileRecordAccessDto> RecordAccessAsync() =>
        _client.ReadPartAsync<ProfileRecordAccessDto>(Part("record-access"), "Failed to read record access");

    public Task<List<MeetingPlaceDto>> PlacesAsync() =>
        _client.ReadPartAsync<List<MeetingPlaceDto>>(Part("places"), "Failed to retrieve meeting places");

    /// <summary>
    /// Optional where the route allows it, so a screen answer built for a screen whose viewer
    /// cannot work these still reads; a row that fails then is the server's error to raise when
    /// that page is read on its own.
    /// </summary>
    public Task<List<StaffReviewListDto>> StaffReviewsAsync() =>
        _client.ReadOptionalListPartAsync<StaffReviewListDto>(Part("staff-reviews"));

    /// <summary>
    /// This reader is optional in the same way as StaffReviewsAsync.
    /// </summary>
    public Task<List<ClientReviewListDto>> ClientReviewsAsync() =>
        _client.ReadOptionalListPartAsync<ClientReviewListDto>(Part("client-reviews"));

    public Task<List<ServiceLineListDto>> ServiceLinesAsync() =>
        _client.ReadPartAsync<List<ServiceLineListDto>>(Part("service-lines"), "Failed to retrieve service lines");

    public Task<ClientDashboardDto> DashboardAsync() =>
        _client.ReadPartAsync<ClientDashboardDto>(Part("dashboard"), "Failed to retrieve the dashboard");

    /// <summary>Whether this screen's answer holds the dashboard for these figures, so a route never
    /// read while the screen's own answer sits in hand is fetched again.</summary>
    public bool HasDashboardFor(int clientId, double? authorisedHours) =>
        RouteOf("dashboard") is { } route && route == DashboardRoute(clientId, authorisedHours);

    /// <summary>
    /// The route must match the server's string exactly, because HasDashboardFor compares the
    /// strings directly. Hours use the invariant culture, so 7.5 gives "?authorisedHours=7.5" in
    /// every locale. A null value leaves out the query entirely, and 7 and 7.0 both format as "7".
    /// </summary>
    public static string DashboardRoute(int clientId, double? authorisedHours) =>
        FormattableString.Invariant($"api/clients/{clientId}/plan/dashboard")
        + (authorisedHours is { } hours ? "?authorisedHours=" + hours.ToString(CultureInfo.InvariantCulture) : string.Empty);

    public Task<ClientPlanReadDto> PlanAsync() =>
        _client.ReadPartAsync<ClientPlanReadDto>(Part("plan"), "Failed to retrieve the plan");

    public Task<List<ManagerToDoListRowDto>> ToDoListAsync() =>
        _client.ReadPartAsync<List<ManagerToDoListRowDto>>(Part("to-do-list"), "Failed to load the To do list");

    public Task<List<FormOwedDto>> FormsOwedAsync() =>
        _client.ReadPartAsync<List<FormOwedDto>>(Part("forms-owed"), "Failed to read what is waiting on you");

    /// <summary>
    /// Pins have their own reader and return a read-only list of strings, not a DTO.
    /// </summary>
    public Task<IReadOnlyList<string>> PinsAsync() => _client.ReadPinsPartAsync(Part("pins"));

    /// <summary>
    /// A bare int is read from the part, so the count arrives as a plain JSON number.
    /// </summary>
    public Task<int> FeedbackNewAsync() =>
        _client.ReadPartAsync<int>(Part("feedback-new"), "The new answers to your feedback were not counted");

    public Task<ApptCentreDto> RosterCentreAsync() =>
        _client.ReadPartAsync<ApptCentreDto>(Part("roster-centre"), "The roster did not load");

    public Task<FormsViewerDto> FormsViewerAsync() =>
        _client.ReadPartAsync<FormsViewerDto>(Part("forms-viewer"), "Failed to read the Forms centre");

    public Task<List<FormListRowDto>> FormsListAsync() =>
        _client.ReadPartAsync<List<FormListRowDto>>(Part("forms-list"), "Failed to read the forms");

    public Task<HousesCentreDto> HousesCentreAsync() =>
        _client.ReadPartAsync<HousesCentreDto>(Part("houses-centre"), "Failed to read the houses");

    public Task<CommsCentreDto> CommsCentreAsync() =>
        _client.ReadPartAsync<CommsCentreDto>(Part("comms-centre"), "Failed to read Communications");

    public Task<GovCentreDto> GovernanceAsync() =>
        _client.ReadPartAsync<GovCentreDto>(Part("governance"), "Failed to read Governance");
}
