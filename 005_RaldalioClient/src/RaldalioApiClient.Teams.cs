/*
 * Wraps the server's team endpoints, plus a claim review and a funding audit read, as typed async
 * calls on the shared API client. Every method follows the same steps: CreateAuthenticatedRequest
 * builds the message, an optional JSON body is attached, and the request goes out through the
 * shared _httpClient. The response then goes to UnwrapApiResponseAsync when a payload is expected,
 * or to ValidateApiResponseAsync when none is, along with a fallback error text. Some methods
 * check the status first: they return null on 404, throw HttpRequestException with the text from
 * ExtractErrorMessageAsync, or only call EnsureSuccessStatusCode. Apart from _httpClient and
 * _jsonOptions, the methods share no state, and they can be called in any order.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Client.Offline.Items;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Roles;
using System.Net.Http.Headers;
using System.Text;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <inheritdoc />
    public async Task ReviewClaimAsync(int claimId, ClaimReviewRequest reviewRequest)
    {
        // The claim id is an int, so it can go straight into the path without escaping. The review
        // body is serialized with JsonContent's own default options, not with _jsonOptions.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/serviceclaims/{claimId}/review");
        request.Content = JsonContent.Create(reviewRequest);

        var response = await _httpClient.SendAsync(request);
        // Nothing is returned, so the only outcome the caller sees is whatever
        // ValidateApiResponseAsync does with a failed response, using this message as its
        // fallback.
        await ValidateApiResponseAsync(response, "The decision was not recorded");
    }


    #region Teams

    public async Task<List<TeamListDto>> GetTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams");
        var response = await _httpClient.SendAsync(request);
        // The raw response goes to UnwrapApiResponseAsync without a status check here, so failures
        // are handled only by that helper, under the given message.
        return await UnwrapApiResponseAsync<List<TeamListDto>>(response, "Failed to retrieve teams");
    }

    public async Task<List<TeamTreeDto>> GetTeamTreeAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/tree");
        var response = await _httpClient.SendAsync(request);
        // The same as GetTeamsAsync except for the path and the element type, TeamTreeDto.
        return await UnwrapApiResponseAsync<List<TeamTreeDto>>(response, "Failed to retrieve team tree");
    }

    /// <summary>The teams a person is a member of.</summary>
    public async Task<List<TeamListDto>> GetUserTeamsAsync(int userId)
    {
        // The user id is placed in the users path rather than the teams path, so this route lives
        // under a different resource prefix from the other team calls.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/teams");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<TeamListDto>>(response, "Failed to retrieve the person's teams");
    }

    /// <summary>A service team's learners on open courses this cycle, by the team's key (<see cref="ServiceTeamRef.Value"/>).</summary>
    public async Task<TeamParticipationDto> GetTeamParticipationAsync(string team)
    {
        // The key is a free string, so Uri.EscapeDataString keeps it as one path segment. For
        // example, a key "a/b c" is sent as "a%2Fb%20c" and not as two segments.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{Uri.EscapeDataString(team)}/participation");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<TeamParticipationDto>(response, "Failed to retrieve the team's training");
    }

    public async Task<TeamDetailDto?> GetTeamByIdAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{teamId}");
        var response = await _httpClient.SendAsync(request);

        // Only non-success responses are inspected here. A 404 becomes null, so callers can tell a
        // missing team apart from a failure. Any other error status throws HttpRequestException
        // from EnsureSuccessStatusCode before unwrapping is tried.
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            response.EnsureSuccessStatusCode();
        }

        // Only success responses reach this point, so the fallback message is used only when the
        // helper rejects a successful response.
        return await UnwrapApiResponseAsync<TeamDetailDto?>(response, "Failed to retrieve team");
    }

    public async Task<int> CreateTeamAsync(CreateTeamRequest createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/teams");
        // The returned int is whatever the server's wrapped payload holds for the new team.
        request.Content = JsonContent.Create(createRequest);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "Failed to create team");
    }

    public async Task UpdateTeamAsync(int teamId, UpdateTeamRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/teams/{teamId}");
        // The team id is sent in the path, and the request object is sent as the body without
        // changes.
        request.Content = JsonContent.Create(updateRequest);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to update team");
    }

    public async Task DeleteTeamAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/teams/{teamId}");
        var response = await _httpClient.SendAsync(request);
        // DELETE carries no body; the team id in the path is the only input.
        await ValidateApiResponseAsync(response, "Failed to delete team");
    }

    public async Task AddTeamMemberAsync(int teamId, int userId, bool reactivateTerminated = false)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/members");
        // The team id appears both in the path and in the body, so the two copies always match.
        // The body is an anonymous object serialized with JsonContent defaults, and
        // ReactivateTerminated defaults to false.
        request.Content = JsonContent.Create(new { TeamId = teamId, UserId = userId, ReactivateTerminated = reactivateTerminated });
        var response = await _httpClient.SendAsync(request);
        // Any non-success status throws at once, with the error text taken from the response body
        // by ExtractErrorMessageAsync. Because of this, ValidateApiResponseAsync below only ever
        // sees success statuses.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to add team member"));
        }
        await ValidateApiResponseAsync(response, "Failed to add team member");
    }

    public async Task RemoveTeamMemberAsync(int teamId, int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/teams/{teamId}/members/{userId}");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // The same early throw as in AddTeamMemberAsync, so a failure surfaces the server's
            // message instead of a generic status error.
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to remove team member"));
        }
        await ValidateApiResponseAsync(response, "Failed to remove team member");
    }

    public async Task<BatchUpdateMembersResult> BatchUpdateTeamMembersAsync(int teamId, IEnumerable<int> membersToAdd, IEnumerable<int> membersToRemove)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/members/batch");
        // Both sequences are materialized with ToList before serializing, so they are enumerated
        // once. An empty sequence is still sent as an empty list.
        request.Content = JsonContent.Create(new BatchUpdateMembersRequest
        {
            MembersToAdd = membersToAdd.ToList(),
            MembersToRemove = membersToRemove.ToList()
        });
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // Failures throw before unwrapping, so the BatchUpdateMembersResult is read only from
            // a successful response.
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to batch update team members"));
        }
        return await UnwrapApiResponseAsync<BatchUpdateMembersResult>(response, "Failed to batch update team members");
    }

    public async Task<List<TeamMemberDto>> GetAvailableUsersForTeamAsync(int teamId, bool includeTerminated = false)
    {
        var url = $"api/teams/{teamId}/available-users";
        // The query string is added only when the flag is set. For example, teamId 7 with true
        // gives "api/teams/7/available-users?includeTerminated=true", and false gives no query at
        // all.
        if (includeTerminated)
        {
            url += "?includeTerminated=true";
        }
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<TeamMemberDto>>(response, "Failed to retrieve available users");
    }

    public async Task<List<UserListDto>> GetUnassignedUsersAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/unassigned-users");
        var response = await _httpClient.SendAsync(request);
        // A fixed path with no parameters, unwrapped as user list entries rather than team member
        // entries.
        return await UnwrapApiResponseAsync<List<UserListDto>>(response, "Failed to retrieve unassigned users");
    }

    public async Task AssignAllUsersToDefaultTeamAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/teams/assign-all-to-default");
        var httpResponse = await _httpClient.SendAsync(request);
        // Only the status code is checked. The body is not read, and a failure throws a plain
        // HttpRequestException with no custom message.
        httpResponse.EnsureSuccessStatusCode();
    }

    public async Task<TeamStatsDto> GetTeamStatsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/stats");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<TeamStatsDto>(response, "Failed to retrieve team statistics");
    }

    public async Task<List<TeamColumnItemDto>> GetRootTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/root");
        var response = await _httpClient.SendAsync(request);
        // This call and GetChildTeamsAsync return the same TeamColumnItemDto shape, one for the
        // top level and one for a given parent.
        return await UnwrapApiResponseAsync<List<TeamColumnItemDto>>(response, "Failed to retrieve root teams");
    }

    public async Task<List<TeamColumnItemDto>> GetChildTeamsAsync(int parentTeamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{parentTeamId}/children");
        var response = await _httpClient.SendAsync(request);
        // The parent id is an int path segment; an id with no children is left to the server's
        // payload.
        return await UnwrapApiResponseAsync<List<TeamColumnItemDto>>(response, "Failed to retrieve child teams");
    }

    public async Task<UserTeamRelationshipDto> GetUserTeamRelationshipAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{teamId}/relationship");
        var response = await _httpClient.SendAsync(request);
        // The team id is the only input; the result relates that team to the caller of the
        // authenticated request.
        return await UnwrapApiResponseAsync<UserTeamRelationshipDto>(response, "Failed to retrieve team relationship");
    }

    // ===== Team Observation Methods =====

    public async Task<TeamObservationDto> StartObservingAsync(int teamId, StartObservingRequest? observeRequest = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/observe");
        // A null argument is replaced with a new StartObservingRequest, so a JSON body is always
        // sent. That body uses the shared _jsonOptions.
        request.Content = JsonContent.Create(observeRequest ?? new StartObservingRequest(), options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<TeamObservationDto>(response, "Failed to start observing team");
    }

    public async Task StopObservingAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/teams/{teamId}/observe");
        var response = await _httpClient.SendAsync(request);
        // Success is checked only through the status code, and no payload is read.
        response.EnsureSuccessStatusCode();
    }

    public async Task<List<TeamObservationDto>> GetMyObservationsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/my-observations");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<TeamObservationDto>>(response, "Failed to retrieve observations");
    }

    public async Task<List<TeamListDto>> GetMyTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/my-teams");
        var response = await _httpClient.SendAsync(request);
        // Unlike GetUserTeamsAsync, no user id is sent; the server works out the person from the
        // authenticated request.
        return await UnwrapApiResponseAsync<List<TeamListDto>>(response, "Failed to retrieve user teams");
    }

    // ===== Visibility Grant Methods =====

    public async Task<List<VisibilityGrantDto>> GetAllVisibilityGrantsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/visibilitygrants");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<VisibilityGrantDto>>(response, "Failed to retrieve visibility grants");
    }

    public async Task<VisibilityGrantStatsDto> GetVisibilityGrantStatsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/visibilitygrants/stats");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<VisibilityGrantStatsDto>(response, "Failed to retrieve visibility grant stats");
    }

    public async Task<VisibilityGrantDto> CreateVisibilityGrantAsync(CreateVisibilityGrantRequest createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/visibilitygrants");
        // The request object is serialized with _jsonOptions, and the grant returned by the server
        // is unwrapped.
        request.Content = JsonContent.Create(createRequest, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<VisibilityGrantDto>(response, "Failed to create visibility grant");
    }

    public async Task DeleteVisibilityGrantAsync(int grantId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/visibilitygrants/{grantId}");
        var response = await _httpClient.SendAsync(request);
        // Like StopObservingAsync, this relies only on EnsureSuccessStatusCode and reads no body.
        response.EnsureSuccessStatusCode();
    }

    // ===== Membership Request Methods =====

    public async Task<List<MembershipRequestListDto>> GetPendingApprovalsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/team-membership-requests/pending-approvals");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<MembershipRequestListDto>>(response, "Failed to retrieve pending approvals");
    }

    public async Task<List<MembershipRequestListDto>> GetMyRequestsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/team-membership-requests/my-requests");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<MembershipRequestListDto>>(response, "Failed to retrieve my requests");
    }

    public async Task<MembershipRequestStatsDto?> GetMembershipRequestStatsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/team-membership-requests/stats");
        var response = await _httpClient.SendAsync(request);
        // The wrapped payload is read as MembershipRequestStatsDto, and the method's nullable
        // return type passes it on as is.
        return await UnwrapApiResponseAsync<MembershipRequestStatsDto>(response, "Failed to retrieve membership request stats");
    }

    public async Task<MembershipRequestDetailDto?> ApproveMembershipRequestAsync(Guid id, string? notes)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/team-membership-requests/{id}/approve");
        // Notes may be null and is still sent as a property of the anonymous body.
        request.Content = JsonContent.Create(new { Notes = notes });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MembershipRequestDetailDto>(response, "Failed to approve membership request");
    }

    public async Task<MembershipRequestDetailDto?> DenyMembershipRequestAsync(Guid id, string reason)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/team-membership-requests/{id}/deny");
        // The denial reason is a required argument and is sent as the body's only property.
        request.Content = JsonContent.Create(new { Reason = reason });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MembershipRequestDetailDto>(response, "Failed to deny membership request");
    }

    public async Task<MembershipRequestDetailDto?> CreateMembershipRequestAsync(CreateMembershipRequestDto createRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/team-membership-requests");
        // The request DTO is serialized with _jsonOptions, unlike the anonymous bodies of the
        // approve and deny calls.
        request.Content = JsonContent.Create(createRequest, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<MembershipRequestDetailDto>(response, "Failed to create membership request");
    }

    /// <inheritdoc />
    public async Task<List<TeamListDto>> GetMyLedTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/my-led-teams");
        var response = await _httpClient.SendAsync(request);
        // The server works out which teams the caller leads from the authenticated request.
        return await UnwrapApiResponseAsync<List<TeamListDto>>(response, "Failed to retrieve led teams");
    }

    /// <inheritdoc />
    public async Task<TeamScopeDto> GetMyTeamScopeAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/my-scope");
        var response = await _httpClient.SendAsync(request);
        // A single TeamScopeDto is unwrapped for the calling user.
        return await UnwrapApiResponseAsync<TeamScopeDto>(response, "Failed to retrieve the team menu");
    }

    /// <inheritdoc />
    public async Task<List<TeamListDto>> GetArchivedTeamsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/archived");
        var response = await _httpClient.SendAsync(request);
        // Archived teams come from their own path, not from a filter on GetTeamsAsync.
        return await UnwrapApiResponseAsync<List<TeamListDto>>(response, "Failed to retrieve archived teams");
    }

    /// <inheritdoc />
    public async Task<TeamArchiveImpactDto?> GetArchiveImpactAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{teamId}/archive-impact");
        var response = await _httpClient.SendAsync(request);

        // Only 404 is turned into null here. Other error statuses go straight to
        // UnwrapApiResponseAsync with the fallback message, unlike GetTeamByIdAsync, which throws
        // for them first.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<TeamArchiveImpactDto>(response, "Failed to retrieve archive impact");
    }

    /// <inheritdoc />
    public async Task<TeamRestoreImpactDto?> GetRestoreImpactAsync(int teamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{teamId}/restore-impact");
        var response = await _httpClient.SendAsync(request);

        // The same 404-to-null rule as GetArchiveImpactAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<TeamRestoreImpactDto>(response, "Failed to retrieve restore impact");
    }

    public async Task<TeamMoveImpactDto?> GetMoveImpactAsync(int teamId, int? parentTeamId)
    {
        // With parentTeamId 12, the path is "api/teams/5/move-impact?parentTeamId=12" for team 5.
        // With null, no query string is added.
        var query = parentTeamId.HasValue ? $"?parentTeamId={parentTeamId.Value}" : string.Empty;
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/teams/{teamId}/move-impact{query}");
        var response = await _httpClient.SendAsync(request);

        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<TeamMoveImpactDto>(response, "Failed to work out what moving the team changes");
    }

    public async Task MoveTeamAsync(int teamId, int? parentTeamId, string? reason = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/move");
        // A null ParentTeamId is put into the MoveTeamRequest as is and serialized with
        // _jsonOptions; the path always names the team being moved.
        request.Content = JsonContent.Create(new MoveTeamRequest { ParentTeamId = parentTeamId, Reason = reason }, options: _jsonOptions);

        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to move the team");
    }

    public async Task ReassignPrimaryTeamAsync(int teamId, int userId, int newPrimaryTeamId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/reassign-primary-team");
        // The team in the path is the current team, and NewPrimaryTeamId in the body is the
        // destination, so the two ids have different roles.
        request.Content = JsonContent.Create(new ReassignPrimaryTeamRequest { UserId = userId, NewPrimaryTeamId = newPrimaryTeamId }, options: _jsonOptions);

        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to reassign primary team");
    }

    public async Task SetPrimaryTeamAsync(int teamId, int userId)
    {
        // No body is sent; both the team and the user are identified only by the path.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/teams/{teamId}/members/{userId}/set-primary");

        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to set primary team");
    }

    public async Task ArchiveTeamAsync(int teamId, string? reason = null)
    {
        // The path comes from ApiEndpoints.Teams.Archive instead of an inline string. The body is
        // built by hand with JsonSerializer's default options, not with _jsonOptions, and sent as
        // UTF-8 application/json.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Teams.Archive(teamId));
        request.Content = new StringContent(JsonSerializer.Serialize(new ArchiveTeamRequest { Reason = reason }), System.Text.Encoding.UTF8, "application/json");

        var response = await _httpClient.SendAsync(request);
        // A failure throws with the server's extracted message before ValidateApiResponseAsync
        // runs.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to archive team"));
        }
        await ValidateApiResponseAsync(response, "Failed to archive team");
    }

    public async Task UnarchiveTeamAsync(int teamId, List<int>? setAsPrimaryForUserIds = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.Teams.Unarchive(teamId));
        // A body is attached only when at least one user id is given. A null or empty list sends a
        // POST with no content at all.
        if (setAsPrimaryForUserIds != null && setAsPrimaryForUserIds.Count > 0)
        {
            request.Content = JsonContent.Create(new UnarchiveTeamRequest { SetAsPrimaryTeamForUserIds = setAsPrimaryForUserIds }, options: _jsonOptions);
        }

        var response = await _httpClient.SendAsync(request);
        // Like ArchiveTeamAsync, a failure throws early, here with a message about restoring the
        // team.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to restore team"));
        }
        await ValidateApiResponseAsync(response, "Failed to restore team");
    }

    /// <inheritdoc />
    public async Task<List<Raldalio.Application.Interfaces.TeamAuditDto>> GetTeamAuditHistoryAsync(int limit = 100)
    {
        // The limit is placed in the query without any client-side range check. For example, the
        // default 100 gives "api/teams/audit?limit=100".
        var url = $"api/teams/audit?limit={limit}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<Raldalio.Application.Interfaces.TeamAuditDto>>(response, "Failed to retrieve team audit history");
    }

    /// <inheritdoc />
    public async Task<List<Raldalio.Application.Interfaces.FundingAuditDto>> GetFundingLogAsync(int limit = 300)
    {
        // The same pattern as the team audit, but for the funding path with a default of 300, so
        // "api/funding/audit?limit=300".
        var url = $"api/funding/audit?limit={limit}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<Raldalio.Application.Interfaces.FundingAuditDto>>(response, "Failed to retrieve the funding history");
    }

    #endregion
}
