/*
 * Implements the session, version and user-directory calls of the API client, each sending one
 * HTTP request through the shared _httpClient. Session validation and the version methods catch
 * exceptions and turn failure into false or null, logging through Serilog in most of their catch
 * blocks. The user methods let transport errors reach the caller and hand each response, with a
 * message string, to UnwrapApiResponseAsync or DecodeUserByIdAsync. User filters are written into
 * a System.Web query collection, where single-valued filters are set by key and list filters
 * become repeated keys; UsersQuery feeds both the list and the export, while the group-count,
 * facet and statistics calls build their own collections with the same key names. The
 * authenticated methods build requests with CreateAuthenticatedRequest, but the three version
 * lookups call GetAsync directly with no per-request headers.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Polly;
using Polly.Extensions.Http;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Enums;
using Serilog;

namespace Raldalio.Client;

/// <summary>
/// HTTP client for the Raldalio API.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Validates the current session.
    /// </summary>
    public async Task<bool> ValidateSessionAsync(Guid sessionId)
    {
        // Any failure, including an exception thrown while the request is being created, counts as
        // an invalid session rather than propagating to the caller.
        try
        {
            // The session is checked by sending an authenticated GET; the body of the reply is
            // never read.
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/auth/validate");
            var response = await _httpClient.SendAsync(request);
            // Only the status code decides the result: any 2xx gives true, while a 401, 404 or 5xx
            // reply gives false.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            // Exceptions such as a timeout or a lost connection also yield false, so callers
            // cannot tell an unreachable server from a rejected session.
            return false;
        }
    }

    // ==================== Version Check Methods ====================

    /// <summary>
    /// Checks if updates are available for the client.
    /// Does not require authentication.
    /// </summary>
    /// <param name="currentVersion">The current version of the running client.</param>
    /// <param name="tenantId">Optional tenant ID for tenant-specific updates.</param>
    /// <returns>Version info if update is available, null otherwise.</returns>
    public async Task<VersionInfoDto?> CheckVersionAsync(string currentVersion, int? tenantId = null)
    {
        try
        {
            // EscapeDataString percent-encodes the version so spaces or '+' in it stay inside one
            // query value; for example "1.2.0 beta" is sent as 1.2.0%20beta.
            var query = $"api/version/check?currentVersion={Uri.EscapeDataString(currentVersion)}";
            if (tenantId.HasValue)
            {
                // tenantId is an int, so it needs no escaping; when it is null the parameter is
                // left off and the query carries only currentVersion.
                query += $"&tenantId={tenantId.Value}";
            }

            // Sent without CreateAuthenticatedRequest, so the check can run before sign-in,
            // carrying only what _httpClient itself attaches.
            var response = await _httpClient.GetAsync(query);

            if (response.IsSuccessStatusCode)
            {
                // The body is read as an ApiResponse envelope and only its Data is returned, so an
                // envelope with null Data, or a JSON null body, also yields null; malformed JSON
                // throws and is caught below.
                var result = await response.Content.ReadFromJsonAsync<ApiResponse<VersionInfoDto>>(_jsonOptions);
                return result?.Data;
            }
            else
            {
                // A non-success status is logged as a warning and returns null, the same value as
                // an empty Data, so callers see no difference between the two.
                Log.Warning("Version check failed with status {StatusCode}", response.StatusCode);
                return null;
            }
        }
        catch (Exception ex)
        {
            // Network and deserialization errors are logged with the exception and swallowed; the
            // caller only ever sees null.
            Log.Error(ex, "Error checking version");
            return null;
        }
    }

    /// <summary>
    /// Gets the minimum required version.
    /// </summary>
    public async Task<string?> GetMinimumVersionAsync()
    {
        try
        {
            // Like the other version lookups, this GET goes out without per-request
            // authentication.
            var response = await _httpClient.GetAsync("api/version/minimum");

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<ApiResponse<string>>(_jsonOptions);
                return result?.Data;
            }

            // Non-success statuses return null without any log entry, unlike CheckVersionAsync,
            // which logs a warning.
            return null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error getting minimum version");
            return null;
        }
    }

    /// <summary>
    /// Gets the release notes for a specific version.
    /// </summary>
    public async Task<string?> GetReleaseNotesAsync(string version)
    {
        try
        {
            // The version is escaped as a single path segment, so a '/' inside it is sent as %2F
            // instead of adding another level to the route.
            var response = await _httpClient.GetAsync($"api/version/release-notes/{Uri.EscapeDataString(version)}");

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<ApiResponse<string>>(_jsonOptions);
                return result?.Data;
            }

            // An unknown version or any other non-success status gives null with no log entry;
            // only exceptions are logged below.
            return null;
        }
        catch (Exception ex)
        {
            // The version is attached to the log entry as a structured property, so failures can
            // be filtered by version.
            Log.Error(ex, "Error getting release notes for version {Version}", version);
            return null;
        }
    }

    /// <summary>
    /// Reports that a user has completed an update installation.
    /// </summary>
    public async Task ReportInstallAsync(string version, string? previousVersion)
    {
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/version/report-install");
            // The anonymous object is serialized by JsonContent.Create with its own defaults
            // rather than _jsonOptions, and a null previousVersion is still written as a null
            // property.
            request.Content = JsonContent.Create(new { Version = version, PreviousVersion = previousVersion });

            // The reply is not inspected: a non-success status ends the call the same way as
            // success, and only thrown exceptions are logged.
            await _httpClient.SendAsync(request);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error reporting install for version {Version}", version);
        }
    }

    /// <summary>
    /// Fetches one page of users matching the filters. The shared filters come from UsersQuery,
    /// after which police-check standings, authority levels, nhiNumber and paging are appended;
    /// authority levels, nhiNumber and paging are sent only by this call. Example: page 2, pageSize
    /// 20 and roleIds [3, 7] produce api/users?roleIds=3&amp;roleIds=7&amp;page=2&amp;pageSize=20.
    /// </summary>
    public async Task<PagedResult<UserListDto>> GetUsersAsync(
        IEnumerable<UserType>? userTypes = null,
        IEnumerable<int>? roleIds = null,
        bool? isActive = null,
        UserStatus? status = null,
        string? search = null,
        IEnumerable<int>? regionIds = null,
        IEnumerable<int>? ethnicityIds = null,
        Gender? gender = null,
        IEnumerable<int>? languageIds = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        int? employmentType = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        IEnumerable<int>? teamIds = null,
        string? sortBy = null,
        bool sortDescending = false,
        int page = 1,
        int pageSize = 20,
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        IEnumerable<int>? disabilityIds = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<AuthorityLevel>? authorityLevels = null,
        IEnumerable<Raldalio.Core.People.PoliceCheckStanding>? policeChecks = null,
        string? nhiNumber = null)
    {
        var query = UsersQuery(userTypes, roleIds, isActive, status, search, regionIds,
            ethnicityIds, gender, languageIds, supervisorId, assignedToId, filterByCurrentUserTeam,
            employmentType, hireDateFrom, hireDateTo, teamIds, sortBy, sortDescending,
            dateOfBirthFrom, dateOfBirthTo, referredFrom, referredTo, disabilityIds, positions,
            primaryTeamLeaders, comingUp, districtIds);
        // Police checks are written by name through AddPoliceChecks, while authority levels just
        // below go in as integers, so these two list filters use different encodings on the wire.
        AddPoliceChecks(query, policeChecks);
        if (authorityLevels != null)
        {
            foreach (var level in authorityLevels)
            {
                // Each level is cast to its underlying int and added as a repeated key, so levels
                // with values 1 and 3 produce authorityLevels=1&authorityLevels=3.
                query.Add("authorityLevels", ((int)level).ToString());
            }
        }
        // Blank or whitespace-only input adds nothing; otherwise the trimmed value is set, so "
        // X12 " is sent as X12.
        if (!string.IsNullOrWhiteSpace(nhiNumber))
            query["nhiNumber"] = nhiNumber.Trim();
        // Paging is always sent, even at the defaults of page 1 and pageSize 20, and the indexer
        // replaces any earlier value for these keys.
        query["page"] = page.ToString();
        query["pageSize"] = pageSize.ToString();

        // The collection's ToString joins pairs with '&' and URL-encodes each key and value, so a
        // search of "a&b" cannot split into two parameters.
        var url = $"api/users?{query}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // The response and a message string go to UnwrapApiResponseAsync, which produces the paged
        // result; this method adds no status handling of its own, and transport exceptions from
        // SendAsync propagate.
        return await UnwrapApiResponseAsync<PagedResult<UserListDto>>(response,
            "Unable to load users. Please try again.");
    }

    /// <summary>
    /// Shared filter query builder for the users list and export endpoints.
    /// </summary>
    private static System.Collections.Specialized.NameValueCollection UsersQuery(
        IEnumerable<UserType>? userTypes,
        IEnumerable<int>? roleIds,
        bool? isActive,
        UserStatus? status,
        string? search,
        IEnumerable<int>? regionIds,
        IEnumerable<int>? ethnicityIds,
        Gender? gender,
        IEnumerable<int>? languageIds,
        int? supervisorId,
        int? assignedToId,
        bool filterByCurrentUserTeam,
        int? employmentType,
        DateTime? hireDateFrom,
        DateTime? hireDateTo,
        IEnumerable<int>? teamIds,
        string? sortBy,
        bool sortDescending,
        DateTime? dateOfBirthFrom,
        DateTime? dateOfBirthTo,
        DateTime? referredFrom,
        DateTime? referredTo,
        IEnumerable<int>? disabilityIds,
        IEnumerable<string>? positions,
        IEnumerable<string>? primaryTeamLeaders,
        string? comingUp,
        IEnumerable<int>? districtIds)
    {
        // ParseQueryString of an empty string yields an empty, writable collection whose ToString
        // renders an encoded query string; a plain NameValueCollection would print its type name
        // instead.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);

        // Single-valued filters use the indexer, which stores one value per key; list filters use
        // Add, which appends and so repeats the key once per item.
        if (!string.IsNullOrEmpty(comingUp))
            query[nameof(comingUp)] = comingUp;
        // An empty sequence adds no keys, so leaving out the Any() check here gives the same
        // result as the guarded loops below.
        if (districtIds != null)
        {
            foreach (var d in districtIds)
                query.Add(nameof(districtIds), d.ToString());
        }
        // Enum filters are sent as their int values, so userTypes with values 0 and 2 become
        // userTypes=0&userTypes=2.
        if (userTypes != null && userTypes.Any())
        {
            foreach (var type in userTypes)
                query.Add(nameof(userTypes), ((int)type).ToString());
        }
        if (roleIds != null && roleIds.Any())
        {
            foreach (var roleId in roleIds)
                query.Add(nameof(roleIds), roleId.ToString());
        }
        // isActive comes from bool.ToString, so the server receives True or False; false is still
        // sent as a filter, unlike filterByCurrentUserTeam and sortDescending, which appear only
        // when true.
        if (isActive.HasValue)
            query[nameof(isActive)] = isActive.Value.ToString();
        if (status.HasValue)
            query[nameof(status)] = ((int)status.Value).ToString();
        if (!string.IsNullOrEmpty(search))
            query[nameof(search)] = search;
        if (regionIds != null && regionIds.Any())
        {
            foreach (var regionId in regionIds)
                query.Add(nameof(regionIds), regionId.ToString());
        }
        if (ethnicityIds != null && ethnicityIds.Any())
        {
            foreach (var ethnicityId in ethnicityIds)
                query.Add(nameof(ethnicityIds), ethnicityId.ToString());
        }
        if (gender.HasValue)
            query[nameof(gender)] = ((int)gender.Value).ToString();
        if (languageIds != null && languageIds.Any())
        {
            foreach (var languageId in languageIds)
                query.Add(nameof(languageIds), languageId.ToString());
        }
        if (disabilityIds != null && disabilityIds.Any())
        {
            foreach (var disabilityId in disabilityIds)
                query.Add(nameof(disabilityIds), disabilityId.ToString());
        }
        if (supervisorId.HasValue)
            query[nameof(supervisorId)] = supervisorId.Value.ToString();
        if (assignedToId.HasValue)
            query[nameof(assignedToId)] = assignedToId.Value.ToString();
        // Only the true case is written; false leaves the key out entirely.
        if (filterByCurrentUserTeam)
            query[nameof(filterByCurrentUserTeam)] = "true";
        if (employmentType.HasValue)
            query[nameof(employmentType)] = employmentType.Value.ToString();
        // Dates are cut to year-month-day, so the time of day and any time-zone information on the
        // DateTime are dropped before sending.
        if (hireDateFrom.HasValue)
            query[nameof(hireDateFrom)] = hireDateFrom.Value.ToString("yyyy-MM-dd");
        if (hireDateTo.HasValue)
            query[nameof(hireDateTo)] = hireDateTo.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthFrom.HasValue)
            query[nameof(dateOfBirthFrom)] = dateOfBirthFrom.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthTo.HasValue)
            query[nameof(dateOfBirthTo)] = dateOfBirthTo.Value.ToString("yyyy-MM-dd");
        if (referredFrom.HasValue)
            query[nameof(referredFrom)] = referredFrom.Value.ToString("yyyy-MM-dd");
        if (referredTo.HasValue)
            query[nameof(referredTo)] = referredTo.Value.ToString("yyyy-MM-dd");
        if (teamIds != null && teamIds.Any())
        {
            foreach (var teamId in teamIds)
                query.Add(nameof(teamIds), teamId.ToString());
        }
        // Position and team-leader names are added exactly as given, with no trimming or empty
        // check, so an empty entry is sent as positions= with no value.
        if (positions != null)
        {
            foreach (var position in positions)
                query.Add(nameof(positions), position);
        }
        if (primaryTeamLeaders != null)
        {
            foreach (var leader in primaryTeamLeaders)
                query.Add(nameof(primaryTeamLeaders), leader);
        }
        // sortBy is forwarded as a raw string; nothing here checks it against a set of column
        // names.
        if (!string.IsNullOrEmpty(sortBy))
            query[nameof(sortBy)] = sortBy;
        // sortDescending is written only when true, so false and an omitted key mean the same to
        // this code.
        if (sortDescending)
            query[nameof(sortDescending)] = "true";

        // The caller receives the collection itself and can keep adding keys, as GetUsersAsync and
        // ExportUsersAsync do.
        return query;
    }

    /// <summary>
    /// Adds each selected police-check standing to the filter query as repeated
    /// `policeChecks=<name>` keys. Null or empty input adds nothing.
    /// </summary>
    private static void AddPoliceChecks(System.Collections.Specialized.NameValueCollection query,
        IEnumerable<Raldalio.Core.People.PoliceCheckStanding>? policeChecks)
    {
        if (policeChecks == null)
            return;
        // Each standing is written with the enum's ToString, giving its member name rather than an
        // int; duplicates in the input produce duplicate keys.
        foreach (var standing in policeChecks)
            query.Add(nameof(policeChecks), standing.ToString());
    }

    /// <summary>
    /// Exports the users matching the filters. Same filter contract as <see cref="GetUsersAsync"/>.
    /// </summary>
    public async Task<UserExportDto?> ExportUsersAsync(
        IEnumerable<UserType>? userTypes = null,
        IEnumerable<int>? roleIds = null,
        bool? isActive = null,
        UserStatus? status = null,
        string? search = null,
        IEnumerable<int>? regionIds = null,
        IEnumerable<int>? ethnicityIds = null,
        Gender? gender = null,
        IEnumerable<int>? languageIds = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        int? employmentType = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        IEnumerable<int>? teamIds = null,
        string? sortBy = null,
        bool sortDescending = false,
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        IEnumerable<int>? disabilityIds = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<Raldalio.Core.People.PoliceCheckStanding>? policeChecks = null)
    {
        // Same filter building as GetUsersAsync, but this request carries no page, pageSize,
        // authorityLevels or nhiNumber keys.
        var query = UsersQuery(userTypes, roleIds, isActive, status, search, regionIds,
            ethnicityIds, gender, languageIds, supervisorId, assignedToId, filterByCurrentUserTeam,
            employmentType, hireDateFrom, hireDateTo, teamIds, sortBy, sortDescending,
            dateOfBirthFrom, dateOfBirthTo, referredFrom, referredTo, disabilityIds, positions,
            primaryTeamLeaders, comingUp, districtIds);
        // Police checks are added after UsersQuery, exactly as in GetUsersAsync, so both requests
        // encode them the same way.
        AddPoliceChecks(query, policeChecks);
        // With no filters and no police checks the collection is empty and the URL ends in a bare
        // '?'.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/export?{query}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UserExportDto>(response,
            "The people could not be exported.");
    }

    /// <summary>
    /// Records an export log entry.
    /// </summary>
    public async Task LogExportAsync(ExportLogRequest log)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/users/export-log");
        // The entry is serialized with JsonContent defaults; after sending,
        // EnsureSuccessStatusCode throws HttpRequestException on a non-success status, and nothing
        // here catches it, so the caller must handle that failure.
        request.Content = JsonContent.Create(log);
        (await _httpClient.SendAsync(request)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Gets user counts grouped by the specified dimension.
    /// </summary>
    public async Task<List<UserGroupCountDto>?> GetUserGroupCountsAsync(
        string groupBy,
        IEnumerable<UserType>? userTypes = null,
        bool? isActive = null,
        UserStatus? status = null,
        string? search = null,
        IEnumerable<int>? teamIds = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        IEnumerable<int>? roleIds = null,
        IEnumerable<int>? regionIds = null,
        IEnumerable<int>? ethnicityIds = null,
        IEnumerable<int>? languageIds = null,
        IEnumerable<int>? disabilityIds = null,
        Gender? gender = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        int? employmentType = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<Raldalio.Core.People.PoliceCheckStanding>? policeChecks = null)
    {
        // Built separately from UsersQuery: groupBy is set first, every list filter is added
        // without an Any() check, and there is no sorting or paging.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
        // groupBy is passed through without validation, so whatever dimension name the caller
        // gives reaches the server unchanged.
        query["groupBy"] = groupBy;
        if (!string.IsNullOrEmpty(comingUp))
            query[nameof(comingUp)] = comingUp;
        AddPoliceChecks(query, policeChecks);
        if (districtIds != null)
        {
            foreach (var d in districtIds)
                query.Add(nameof(districtIds), d.ToString());
        }
        if (userTypes != null)
        {
            foreach (var type in userTypes)
                query.Add(nameof(userTypes), ((int)type).ToString());
        }
        // Written as lowercase "true" or "false" literals; false is still sent as a filter, unlike
        // filterByCurrentUserTeam, which appears only when true.
        if (isActive.HasValue)
            query[nameof(isActive)] = isActive.Value ? "true" : "false";
        if (status.HasValue)
            query[nameof(status)] = ((int)status.Value).ToString();
        if (!string.IsNullOrEmpty(search))
            query[nameof(search)] = search;
        if (teamIds != null)
        {
            foreach (var teamId in teamIds)
                query.Add(nameof(teamIds), teamId.ToString());
        }
        if (positions != null)
        {
            foreach (var position in positions)
                query.Add(nameof(positions), position);
        }
        if (primaryTeamLeaders != null)
        {
            foreach (var leader in primaryTeamLeaders)
                query.Add(nameof(primaryTeamLeaders), leader);
        }
        if (roleIds != null)
        {
            foreach (var roleId in roleIds)
                query.Add(nameof(roleIds), roleId.ToString());
        }
        if (regionIds != null)
        {
            foreach (var regionId in regionIds)
                query.Add(nameof(regionIds), regionId.ToString());
        }
        if (ethnicityIds != null)
        {
            foreach (var ethnicityId in ethnicityIds)
                query.Add(nameof(ethnicityIds), ethnicityId.ToString());
        }
        if (languageIds != null)
        {
            foreach (var languageId in languageIds)
                query.Add(nameof(languageIds), languageId.ToString());
        }
        if (disabilityIds != null)
        {
            foreach (var disabilityId in disabilityIds)
                query.Add(nameof(disabilityIds), disabilityId.ToString());
        }
        if (gender.HasValue)
            query[nameof(gender)] = ((int)gender.Value).ToString();
        if (supervisorId.HasValue)
            query[nameof(supervisorId)] = supervisorId.Value.ToString();
        if (assignedToId.HasValue)
            query[nameof(assignedToId)] = assignedToId.Value.ToString();
        if (filterByCurrentUserTeam)
            query[nameof(filterByCurrentUserTeam)] = "true";
        if (employmentType.HasValue)
            query[nameof(employmentType)] = employmentType.Value.ToString();
        if (hireDateFrom.HasValue)
            query[nameof(hireDateFrom)] = hireDateFrom.Value.ToString("yyyy-MM-dd");
        if (hireDateTo.HasValue)
            query[nameof(hireDateTo)] = hireDateTo.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthFrom.HasValue)
            query[nameof(dateOfBirthFrom)] = dateOfBirthFrom.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthTo.HasValue)
            query[nameof(dateOfBirthTo)] = dateOfBirthTo.Value.ToString("yyyy-MM-dd");
        if (referredFrom.HasValue)
            query[nameof(referredFrom)] = referredFrom.Value.ToString("yyyy-MM-dd");
        if (referredTo.HasValue)
            query[nameof(referredTo)] = referredTo.Value.ToString("yyyy-MM-dd");

        // The result is read as a plain list, and no page or pageSize keys are added to this
        // query.
        var url = $"api/users/groups?{query}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // The group, facet and statistics calls all pass the same message text to
        // UnwrapApiResponseAsync.
        return await UnwrapApiResponseAsync<List<UserGroupCountDto>>(response,
            "Unable to load users. Please try again.");
    }

    /// <summary>
    /// Gets counts of users grouped by each filterable dimension.
    /// </summary>
    public async Task<UserFacetsDto?> GetUserFacetsAsync(
        IEnumerable<UserType>? userTypes = null,
        IEnumerable<int>? roleIds = null,
        string? search = null,
        IEnumerable<int>? regionIds = null,
        Gender? gender = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        IEnumerable<int>? teamIds = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        IEnumerable<int>? ethnicityIds = null,
        IEnumerable<int>? languageIds = null,
        IEnumerable<int>? disabilityIds = null,
        int? employmentType = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<Raldalio.Core.People.PoliceCheckStanding>? policeChecks = null)
    {
        // This method has no status, isActive, sortBy or paging parameters, so none of those keys
        // can appear in the facets query.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
        if (!string.IsNullOrEmpty(comingUp))
            query[nameof(comingUp)] = comingUp;
        // Police checks are added by name through the same helper the list and export calls use,
        // keeping their encoding identical across endpoints.
        AddPoliceChecks(query, policeChecks);
        if (districtIds != null)
        {
            foreach (var d in districtIds)
                query.Add(nameof(districtIds), d.ToString());
        }
        if (userTypes != null)
        {
            foreach (var type in userTypes)
                query.Add(nameof(userTypes), ((int)type).ToString());
        }
        if (roleIds != null)
        {
            foreach (var roleId in roleIds)
                query.Add(nameof(roleIds), roleId.ToString());
        }
        if (!string.IsNullOrEmpty(search))
            query[nameof(search)] = search;
        if (regionIds != null)
        {
            foreach (var regionId in regionIds)
                query.Add(nameof(regionIds), regionId.ToString());
        }
        if (gender.HasValue)
            query[nameof(gender)] = ((int)gender.Value).ToString();
        if (supervisorId.HasValue)
            query[nameof(supervisorId)] = supervisorId.Value.ToString();
        if (assignedToId.HasValue)
            query[nameof(assignedToId)] = assignedToId.Value.ToString();
        if (filterByCurrentUserTeam)
            query[nameof(filterByCurrentUserTeam)] = "true";
        if (teamIds != null)
        {
            foreach (var teamId in teamIds)
                query.Add(nameof(teamIds), teamId.ToString());
        }
        if (hireDateFrom.HasValue)
            query[nameof(hireDateFrom)] = hireDateFrom.Value.ToString("yyyy-MM-dd");
        if (hireDateTo.HasValue)
            query[nameof(hireDateTo)] = hireDateTo.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthFrom.HasValue)
            query[nameof(dateOfBirthFrom)] = dateOfBirthFrom.Value.ToString("yyyy-MM-dd");
        if (dateOfBirthTo.HasValue)
            query[nameof(dateOfBirthTo)] = dateOfBirthTo.Value.ToString("yyyy-MM-dd");
        if (referredFrom.HasValue)
            query[nameof(referredFrom)] = referredFrom.Value.ToString("yyyy-MM-dd");
        if (referredTo.HasValue)
            query[nameof(referredTo)] = referredTo.Value.ToString("yyyy-MM-dd");
        if (ethnicityIds != null)
        {
            foreach (var ethnicityId in ethnicityIds)
                query.Add(nameof(ethnicityIds), ethnicityId.ToString());
        }
        if (languageIds != null)
        {
            foreach (var languageId in languageIds)
                query.Add(nameof(languageIds), languageId.ToString());
        }
        if (disabilityIds != null)
        {
            foreach (var disabilityId in disabilityIds)
                query.Add(nameof(disabilityIds), disabilityId.ToString());
        }
        if (employmentType.HasValue)
            query[nameof(employmentType)] = employmentType.Value.ToString();
        if (positions != null)
        {
            foreach (var position in positions)
                query.Add(nameof(positions), position);
        }
        if (primaryTeamLeaders != null)
        {
            foreach (var leader in primaryTeamLeaders)
                query.Add(nameof(primaryTeamLeaders), leader);
        }

        // With no filters set, the request goes to api/users/facets with an empty query after the
        // '?'.
        var url = $"api/users/facets?{query}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UserFacetsDto>(response,
            "Unable to load users. Please try again.");
    }

    /// <summary>
    /// Gets user statistics.
    /// </summary>
    public async Task<UserStatisticsDto?> GetUserStatisticsAsync(
        IEnumerable<UserType>? userTypes = null,
        UserStatus? status = null,
        IEnumerable<int>? teamIds = null,
        string? search = null)
    {
        // Only four filters exist here: userTypes as repeated ints, status as an int, teamIds as
        // repeated ints, and search when non-empty; the other list filters cannot be applied to
        // statistics.
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
        if (userTypes != null)
        {
            foreach (var type in userTypes)
                query.Add(nameof(userTypes), ((int)type).ToString());
        }
        if (status.HasValue)
            query[nameof(status)] = ((int)status.Value).ToString();
        if (teamIds != null)
        {
            foreach (var teamId in teamIds)
                query.Add(nameof(teamIds), teamId.ToString());
        }
        if (!string.IsNullOrEmpty(search))
            query[nameof(search)] = search;

        var url = $"api/users/statistics?{query}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UserStatisticsDto>(response,
            "Unable to load users. Please try again.");
    }

    /// <summary>
    /// Gets the details of a single user.
    /// </summary>
    public async Task<UserDetailDto?> GetUserByIdAsync(int userId)
    {
        // userId is formatted into the path as a plain integer, so it needs no escaping.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}");
        var response = await _httpClient.SendAsync(request);
        // Decoding goes to DecodeUserByIdAsync rather than through the UnwrapApiResponseAsync call
        // that the other user methods make directly.
        return await DecodeUserByIdAsync(response);
    }
}
