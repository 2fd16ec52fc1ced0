using Raldalio.Core.Interfaces;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.ClientReviews;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Core.People;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.Interfaces;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Client;

/// <summary>
/// Cached implementation of IRaldalioApiClient using Decorator pattern.
/// Transparent to consumers - they don't know if they're hitting cache or API.
///
/// Caching Strategy:
/// - GET: Cache-Aside (check cache → miss → fetch → cache)
/// - POST/PUT/DELETE: Write-Through (execute → invalidate cache)
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// Get team by ID with caching.
    /// </summary>
    public async Task<TeamDetailDto?> GetTeamByIdAsync(int teamId)
    {
        // Only non-null results are stored, so an unknown team id is fetched from the inner client
        // on every call rather than being held as a cached miss.
        var cacheKey = CacheKeys.Team(teamId);

        // A hit returns without calling the inner client, so a changed team shows up here only
        // after one of the write methods below removes this key or the entry expires.
        if (_cache.TryGet<TeamDetailDto>(cacheKey, out var cached))
        {
            return cached;
        }

        var result = await _innerClient.GetTeamByIdAsync(teamId);

        // A null result is never cached, because a cached null would look the same as a miss to
        // TryGet and would only hide later creation of the team.
        if (result != null)
        {
            _cache.Set(cacheKey, result, TransactionalDataTTL);
        }

        return result;
    }

    /// <summary>
    /// Get team statistics with caching (10 minutes TTL).
    /// </summary>
    public async Task<TeamStatsDto> GetTeamStatsAsync()
    {
        // Statistics use a fixed 10-minute lifetime instead of TransactionalDataTTL. Team writes
        // that change counts clear the statistics pattern, so edits made through this client are
        // seen sooner than the expiry.
        var cacheKey = CacheKeys.TeamCount;

        if (_cache.TryGet<TeamStatsDto>(cacheKey, out var cached))
        {
            return cached!;
        }

        // No null check here, unlike GetTeamByIdAsync, so whatever the inner client returns is
        // stored as is.
        var result = await _innerClient.GetTeamStatsAsync();
        _cache.Set(cacheKey, result, TimeSpan.FromMinutes(10));
        return result;
    }

    /// <summary>
    /// Get root teams with caching.
    /// </summary>
    public async Task<List<TeamColumnItemDto>> GetRootTeamsAsync()
    {
        // This key is a literal rather than a CacheKeys member. It must stay matched by the
        // pattern that team writes clear, or creating, moving or archiving a team leaves the root
        // list stale until expiry.
        var cacheKey = "Teams:Root";

        if (_cache.TryGet<List<TeamColumnItemDto>>(cacheKey, out var cached))
        {
            return cached!;
        }

        var result = await _innerClient.GetRootTeamsAsync();
        _cache.Set(cacheKey, result, TransactionalDataTTL);
        return result;
    }

    /// <summary>
    /// Get child teams with caching.
    /// </summary>
    public async Task<List<TeamColumnItemDto>> GetChildTeamsAsync(int parentTeamId)
    {
        // The key holds the parent id, so each parent's children are cached on their own. Like the
        // root key, it depends on the team pattern to be cleared after structural changes.
        var cacheKey = $"Teams:{parentTeamId}:Children";

        if (_cache.TryGet<List<TeamColumnItemDto>>(cacheKey, out var cached))
        {
            return cached!;
        }

        var result = await _innerClient.GetChildTeamsAsync(parentTeamId);
        _cache.Set(cacheKey, result, TransactionalDataTTL);
        return result;
    }

    // =========================================================================
    // WRITE-THROUGH ENDPOINTS
    // Invalidate related cache entries after successful mutations
    // =========================================================================

    /// <summary>
    /// Create team with cache invalidation.
    /// </summary>
    public async Task<int> CreateTeamAsync(CreateTeamRequest request)
    {
        // The inner call runs before any removal. If it throws, the exception skips the
        // invalidation and the cache stays as it was, which is right because nothing changed on
        // the server.
        var result = await _innerClient.CreateTeamAsync(request);

        // Invalidate liste grande et counts
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        // Statistics are cleared as well as teams, because a new team changes the counts cached by
        // GetTeamStatsAsync.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);

        return result;
    }

    /// <summary>
    /// Update team with cache invalidation.
    /// </summary>
    public async Task UpdateTeamAsync(int teamId, UpdateTeamRequest request)
    {
        // Awaited before invalidation so that removal happens only after a successful update.
        // Returning the task directly would clear the cache before the change landed.
        await _innerClient.UpdateTeamAsync(teamId, request);

        // Invalidate liste grande et counts
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        // Statistics are cleared on update too, since an update may change values the cached
        // statistics are built from.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Delete team with cache invalidation.
    /// </summary>
    public async Task DeleteTeamAsync(int teamId)
    {
        // After a delete, the team-wide pattern also removes this team's own detail entry, so a
        // deleted team is not served from cache.
        await _innerClient.DeleteTeamAsync(teamId);

        // Invalidate liste grande et counts
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Add team member with cache invalidation.
    /// </summary>
    public async Task AddTeamMemberAsync(int teamId, int userId, bool reactivateTerminated = false)
    {
        // Membership changes touch both sides of the relationship, so the team and user entries
        // are cleared together after the call succeeds.
        await _innerClient.AddTeamMemberAsync(teamId, userId, reactivateTerminated);

        // Invalidate team-specific cache
        _cache.Remove(CacheKeys.Team(teamId));
        // Specific keys are removed first and then the broader pattern. The pattern already covers
        // them whenever they match it, so the order only matters if they do not.
        _cache.Remove(CacheKeys.TeamMembers(teamId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);

        // Invalidate user cache (user's teams changed)
        _cache.Remove(CacheKeys.User(userId));
        // The user-wide pattern is cleared in addition to this user's entry, because lists of
        // users can show team membership.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Remove team member with cache invalidation.
    /// </summary>
    public async Task RemoveTeamMemberAsync(int teamId, int userId)
    {
        // Invalidation here mirrors AddTeamMemberAsync so that add and remove leave the cache in
        // the same state relative to the server.
        await _innerClient.RemoveTeamMemberAsync(teamId, userId);

        // Invalidate team-specific cache
        _cache.Remove(CacheKeys.Team(teamId));
        _cache.Remove(CacheKeys.TeamMembers(teamId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);

        // Invalidate user cache (user's teams changed)
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Batch update team members with cache invalidation.
    /// </summary>
    public async Task<BatchUpdateMembersResult> BatchUpdateTeamMembersAsync(int teamId, IEnumerable<int> membersToAdd, IEnumerable<int> membersToRemove)
    {
        // The result is captured before invalidation and returned afterwards, so callers receive
        // it only once the cache has been cleared.
        var result = await _innerClient.BatchUpdateTeamMembersAsync(teamId, membersToAdd, membersToRemove);

        // Invalidate team-específico cache
        _cache.Remove(CacheKeys.Team(teamId));
        _cache.Remove(CacheKeys.TeamMembers(teamId));
        // Team entries are cleared, then each added or removed user's entry and the user lists.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);

        foreach (var userId in membersToAdd.Concat(membersToRemove))
        {
            _cache.Remove(CacheKeys.User(userId));
        }
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);

        return result;
    }

    /// <summary>
    /// Get available users for a team.
    /// Not cached - returns raw user list for immediate UI use.
    /// </summary>
    public async Task<List<TeamMemberDto>> GetAvailableUsersForTeamAsync(int teamId, bool includeTerminated = false)
    {
        // Not cached - this is a variable query that changes as users are added/removed
        return await _innerClient.GetAvailableUsersForTeamAsync(teamId, includeTerminated);
    }

    /// <summary>
    /// Get unassigned users - pass-through, not cached.
    /// </summary>
    public async Task<List<UserListDto>> GetUnassignedUsersAsync()
    {
        // Not cached - this is a variable query that changes as users are added/removed
        return await _innerClient.GetUnassignedUsersAsync();
    }

    /// <summary>
    /// Assign all users to default team with cache invalidation.
    /// </summary>
    public async Task AssignAllUsersToDefaultTeamAsync()
    {
        // This touches every user and team, so whole patterns are cleared rather than specific
        // keys.
        await _innerClient.AssignAllUsersToDefaultTeamAsync();

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Get user team relationship - pass-through, status is highly variable.
    /// </summary>
    public Task<UserTeamRelationshipDto?> GetUserTeamRelationshipAsync(int teamId)
    {
        // Returned without await, so any exception from the inner client reaches the caller inside
        // the same task.
        return _innerClient.GetUserTeamRelationshipAsync(teamId);
    }

    /// <summary>
    /// Start observing a team. Observations change who can see which
    /// teams and users, so those caches are invalidated on the way
    /// through.
    /// </summary>
    public async Task<TeamObservationDto?> StartObservingAsync(
        int teamId, StartObservingRequest? request = null)
    {
        // The result is held until the visibility caches are cleared, so a caller that reads again
        // right after this returns does not see entries cached before the observation started.
        var result = await _innerClient.StartObservingAsync(teamId, request);
        InvalidateVisibility();
        return result;
    }

    /// <summary>
    /// Stop observing a team.
    /// </summary>
    public async Task StopObservingAsync(int teamId)
    {
        await _innerClient.StopObservingAsync(teamId);
        // Stopping an observation narrows visibility, so the same clearing applies as when it
        // starts.
        InvalidateVisibility();
    }

    /// <summary>
    /// Shared by both observation methods so that start and stop always clear the same set of
    /// entries.
    /// </summary>
    private void InvalidateVisibility()
    {
        // Teams and users are cleared but statistics are not, because observing changes who sees
        // what, not the counts.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Get my observations - pass-through, not cached.
    /// </summary>
    public Task<List<TeamObservationDto>> GetMyObservationsAsync()
    {
        return _innerClient.GetMyObservationsAsync();
    }

    /// <summary>
    /// Get my teams - pass-through, not cached.
    /// </summary>
    public Task<List<TeamListDto>> GetMyTeamsAsync()
    {
        return _innerClient.GetMyTeamsAsync();
    }

    // =========================================================================
    // TEAM VISIBILITY GRANTS — pass-through (grant management is admin UI,
    // not a hot path; create/revoke flows don't benefit from caching)
    // =========================================================================

    public Task<List<VisibilityGrantDto>> GetAllVisibilityGrantsAsync()
        => _innerClient.GetAllVisibilityGrantsAsync();

    /// <summary>
    /// The grant methods are expression-bodied pass-throughs, so none of them clear any cache
    /// entry.
    /// </summary>
    public Task<VisibilityGrantStatsDto> GetVisibilityGrantStatsAsync()
        => _innerClient.GetVisibilityGrantStatsAsync();

    public Task<VisibilityGrantDto?> CreateVisibilityGrantAsync(CreateVisibilityGrantRequest request)
        => _innerClient.CreateVisibilityGrantAsync(request);

    public Task DeleteVisibilityGrantAsync(int grantId)
        => _innerClient.DeleteVisibilityGrantAsync(grantId);

    /// <summary>
    /// Get pending approval requests for the current user
    /// </summary>
    public Task<List<MembershipRequestListDto>> GetPendingApprovalsAsync()
        => _innerClient.GetPendingApprovalsAsync();

    /// <summary>
    /// Get the latest requests created by the current user
    /// </summary>
    public Task<List<MembershipRequestListDto>> GetMyRequestsAsync()
        => _innerClient.GetMyRequestsAsync();

    /// <summary>
    /// Get membership request statistics
    /// </summary>
    public Task<MembershipRequestStatsDto> GetMembershipRequestStatsAsync()
        => _innerClient.GetMembershipRequestStatsAsync();

    /// <summary>
    /// Approve a membership request
    /// </summary>
    public Task<MembershipRequestDetailDto?> ApproveMembershipRequestAsync(Guid id, string? notes)
        => _innerClient.ApproveMembershipRequestAsync(id, notes);

    /// <summary>
    /// Deny a membership request
    /// </summary>
    public Task<MembershipRequestDetailDto?> DenyMembershipRequestAsync(Guid id, string reason)
        => _innerClient.DenyMembershipRequestAsync(id, reason);

    /// <summary>
    /// Create a new membership request
    /// </summary>
    public Task<MembershipRequestDetailDto?> CreateMembershipRequestAsync(CreateMembershipRequestDto request)
        => _innerClient.CreateMembershipRequestAsync(request);

    /// <summary>
    /// Get teams where current user is the team leader
    /// </summary>
    public Task<List<TeamListDto>> GetMyLedTeamsAsync()
        => _innerClient.GetMyLedTeamsAsync();

    /// <summary>
    /// Get the effective scope for the current user (accessible teams + assigned users)
    /// </summary>
    public Task<TeamScopeDto> GetMyTeamScopeAsync()
        => _innerClient.GetMyTeamScopeAsync();

    /// <summary>
    /// Get list of archived teams
    /// </summary>
    public Task<List<TeamListDto>> GetArchivedTeamsAsync()
        => _innerClient.GetArchivedTeamsAsync();

    /// <summary>
    /// Get the impact analysis for archiving a team
    /// </summary>
    public Task<TeamArchiveImpactDto?> GetArchiveImpactAsync(int teamId)
        => _innerClient.GetArchiveImpactAsync(teamId);

    /// <summary>
    /// Get the impact analysis for restoring a team
    /// </summary>
    public Task<TeamRestoreImpactDto?> GetRestoreImpactAsync(int teamId)
        => _innerClient.GetRestoreImpactAsync(teamId);

    /// <summary>
    /// Get the impact analysis for moving a team
    /// </summary>
    public Task<TeamMoveImpactDto?> GetMoveImpactAsync(int teamId, int? parentTeamId)
        => _innerClient.GetMoveImpactAsync(teamId, parentTeamId);

    /// <summary>
    /// Move a team to a new parent
    /// </summary>
    public async Task MoveTeamAsync(int teamId, int? parentTeamId, string? reason = null)
    {
        // A move changes the parent-child layout, so the cached root and child lists must be
        // cleared after it succeeds.
        await _innerClient.MoveTeamAsync(teamId, parentTeamId, reason);

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        // Statistics, teams and users are all cleared, because a move can change counts and the
        // team placement shown for users.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Reassign a user's primary team
    /// </summary>
    public async Task ReassignPrimaryTeamAsync(int teamId, int userId, int newPrimaryTeamId)
    {
        // Users are cleared first, then the new primary team's detail and members, then all team
        // entries.
        await _innerClient.ReassignPrimaryTeamAsync(teamId, userId, newPrimaryTeamId);

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        // Only the new primary team is removed by key here. The team-wide pattern below covers the
        // other teams involved.
        _cache.Remove(CacheKeys.Team(newPrimaryTeamId));
        _cache.Remove(CacheKeys.TeamMembers(newPrimaryTeamId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
    }

    /// <summary>
    /// Set or clear a user's primary team
    /// </summary>
    public async Task SetPrimaryTeamAsync(int teamId, int userId)
    {
        // Same clearing steps as ReassignPrimaryTeamAsync, keyed on the team passed in.
        await _innerClient.SetPrimaryTeamAsync(teamId, userId);

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.Remove(CacheKeys.Team(teamId));
        _cache.Remove(CacheKeys.TeamMembers(teamId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
    }

    /// <summary>
    /// Archive a team
    /// </summary>
    public async Task ArchiveTeamAsync(int teamId, string? reason = null)
    {
        // Archiving removes a team from the active lists and changes counts, so both patterns are
        // cleared.
        await _innerClient.ArchiveTeamAsync(teamId, reason);

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Restore/unarchive a team
    /// </summary>
    public async Task UnarchiveTeamAsync(int teamId, List<int>? setAsPrimaryForUserIds = null)
    {
        // Awaited first, so nothing is cleared if the restore fails.
        await _innerClient.UnarchiveTeamAsync(teamId, setAsPrimaryForUserIds);

        // Cache invalidation
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);

        // Users are cleared only when at least one user id was given. A null or empty list leaves
        // user entries in place, because no primary team was reassigned.
        if (setAsPrimaryForUserIds != null && setAsPrimaryForUserIds.Count > 0)
        {
            _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        }
    }

    /// <summary>
    /// Get team-based audit history - pass-through, not cached.
    /// </summary>
    public Task<List<TeamAuditDto>> GetTeamAuditHistoryAsync(int limit = 100)
    {
        // Audit history is read through every time, so each call reflects the latest entries.
        return _innerClient.GetTeamAuditHistoryAsync(limit);
    }

    /// <summary>
    /// The default limit of 300 differs from the 100 used by the other history calls. The value is
    /// passed through unchanged.
    /// </summary>
    public Task<List<FundingAuditDto>> GetFundingLogAsync(int limit = 300)
    {
        return _innerClient.GetFundingLogAsync(limit);
    }

    /// <summary>
    /// Get all disabilities - pass-through, not cached.
    /// </summary>
    public Task<List<DisabilityDto>> GetDisabilitiesAsync(bool includeInactive = false)
    {
        // Reference data reads are not cached here, which is why the matching create, update and
        // delete calls below need no invalidation.
        return _innerClient.GetDisabilitiesAsync(includeInactive);
    }

    /// <summary>
    /// Get a disability by ID - pass-through, not cached.
    /// </summary>
    public Task<DisabilityDto?> GetDisabilityByIdAsync(int id)
    {
        return _innerClient.GetDisabilityByIdAsync(id);
    }

    /// <summary>
    /// Create a new disability (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreateDisabilityAsync(CreateDisabilityRequest request)
    {
        // Passed through with no invalidation, because this class keeps no reference-data entries.
        return _innerClient.CreateDisabilityAsync(request);
    }

    /// <summary>
    /// Update a disability (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdateDisabilityAsync(int id, UpdateDisabilityRequest request)
    {
        return _innerClient.UpdateDisabilityAsync(id, request);
    }

    /// <summary>
    /// Delete a disability (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeleteDisabilityAsync(int id)
    {
        return _innerClient.DeleteDisabilityAsync(id);
    }

    /// <summary>
    /// Get all regions - pass-through, not cached.
    /// </summary>
    public Task<List<RegionReferenceDataDto>> GetRegionsReferenceDataAsync(bool includeInactive = false)
    {
        return _innerClient.GetRegionsReferenceDataAsync(includeInactive);
    }

    /// <summary>
    /// Get a region by ID - pass-through, not cached.
    /// </summary>
    public Task<RegionReferenceDataDto?> GetRegionByIdAsync(int id)
    {
        return _innerClient.GetRegionByIdAsync(id);
    }

    /// <summary>
    /// Create a new region (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreateRegionAsync(CreateRegionRequest request)
    {
        return _innerClient.CreateRegionAsync(request);
    }

    /// <summary>
    /// Update a region (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdateRegionAsync(int id, UpdateRegionRequest request)
    {
        return _innerClient.UpdateRegionAsync(id, request);
    }

    /// <summary>
    /// Delete a region (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeleteRegionAsync(int id)
    {
        return _innerClient.DeleteRegionAsync(id);
    }

    /// <summary>
    /// Get all districts - pass-through, not cached.
    /// </summary>
    public Task<List<DistrictReferenceDataDto>> GetDistrictsReferenceDataAsync(bool includeInactive = false)
    {
        return _innerClient.GetDistrictsReferenceDataAsync(includeInactive);
    }

    /// <summary>
    /// Get a district by ID - pass-through, not cached.
    /// </summary>
    public Task<DistrictReferenceDataDto?> GetDistrictByIdAsync(int id)
    {
        return _innerClient.GetDistrictByIdAsync(id);
    }

    /// <summary>
    /// Create a new district (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreateDistrictAsync(CreateDistrictRequest request)
    {
        return _innerClient.CreateDistrictAsync(request);
    }

    /// <summary>
    /// Update a district (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdateDistrictAsync(int id, UpdateDistrictRequest request)
    {
        return _innerClient.UpdateDistrictAsync(id, request);
    }

    /// <summary>
    /// Delete a district (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeleteDistrictAsync(int id)
    {
        return _innerClient.DeleteDistrictAsync(id);
    }

    /// <summary>
    /// Get all funders - pass-through, not cached.
    /// </summary>
    public Task<List<FunderReferenceDataDto>> GetFundersReferenceDataAsync()
    {
        return _innerClient.GetFundersReferenceDataAsync();
    }

    /// <summary>
    /// Get a funder by ID - pass-through, not cached.
    /// </summary>
    public Task<FunderReferenceDataDto?> GetFunderByIdAsync(int id)
    {
        return _innerClient.GetFunderByIdAsync(id);
    }

    /// <summary>
    /// Create a new funder (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreateFunderAsync(CreateFunderRequest request)
    {
        return _innerClient.CreateFunderAsync(request);
    }

    /// <summary>
    /// Update a funder (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdateFunderAsync(int id, UpdateFunderRequest request)
    {
        return _innerClient.UpdateFunderAsync(id, request);
    }

    /// <summary>
    /// Delete a funder (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeleteFunderAsync(int id)
    {
        return _innerClient.DeleteFunderAsync(id);
    }

    /// <summary>
    /// Get all NASCs - pass-through, not cached.
    /// </summary>
    public Task<List<NASCReferenceDataDto>> GetNASCsReferenceDataAsync()
    {
        return _innerClient.GetNASCsReferenceDataAsync();
    }

    /// <summary>
    /// Get a NASC by ID - pass-through, not cached.
    /// </summary>
    public Task<NASCReferenceDataDto?> GetNASCByIdAsync(int id)
    {
        return _innerClient.GetNASCByIdAsync(id);
    }

    /// <summary>
    /// Create a new NASC (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreateNASCAsync(CreateNASCRequest request)
    {
        return _innerClient.CreateNASCAsync(request);
    }

    /// <summary>
    /// Update a NASC (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdateNASCAsync(int id, UpdateNASCRequest request)
    {
        return _innerClient.UpdateNASCAsync(id, request);
    }

    /// <summary>
    /// Delete a NASC (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeleteNASCAsync(int id)
    {
        return _innerClient.DeleteNASCAsync(id);
    }

    /// <summary>
    /// Get all payroll codes - pass-through, not cached.
    /// </summary>
    public Task<List<PayrollCodeReferenceDataDto>> GetPayrollCodesReferenceDataAsync()
    {
        return _innerClient.GetPayrollCodesReferenceDataAsync();
    }

    /// <summary>
    /// Get a payroll code by ID - pass-through, not cached.
    /// </summary>
    public Task<PayrollCodeReferenceDataDto?> GetPayrollCodeByIdAsync(int id)
    {
        return _innerClient.GetPayrollCodeByIdAsync(id);
    }

    /// <summary>
    /// Create a new payroll code (not cached, mutation operation)
    /// </summary>
    public Task<int?> CreatePayrollCodeAsync(CreatePayrollCodeRequest request)
    {
        return _innerClient.CreatePayrollCodeAsync(request);
    }

    /// <summary>
    /// Update a payroll code (not cached, mutation operation)
    /// </summary>
    public Task<bool> UpdatePayrollCodeAsync(int id, UpdatePayrollCodeRequest request)
    {
        return _innerClient.UpdatePayrollCodeAsync(id, request);
    }

    /// <summary>
    /// Delete a payroll code (not cached, mutation operation)
    /// </summary>
    public Task<bool> DeletePayrollCodeAsync(int id)
    {
        return _innerClient.DeletePayrollCodeAsync(id);
    }

    /// <summary>
    /// Get staff reviews for a user - pass-through, not cached
    /// </summary>
    public Task<List<StaffReviewListDto>> GetStaffReviewsForUserAsync(int userId)
    {
        // Review lists are fetched fresh on every call.
        return _innerClient.GetStaffReviewsForUserAsync(userId);
    }

    /// <summary>
    /// Get client reviews for a client - pass-through, not cached
    /// </summary>
    public Task<List<ClientReviewListDto>> GetClientReviewsForClientAsync(int clientId)
    {
        return _innerClient.GetClientReviewsForClientAsync(clientId);
    }

    /// <summary>
    /// Get all service types - pass-through, not cached
    /// </summary>
    public Task<List<ServiceTypeReferenceDataDto>> GetServiceTypesReferenceDataAsync(bool includeInactive = false)
    {
        return _innerClient.GetServiceTypesReferenceDataAsync(includeInactive);
    }

    /// <summary>
    /// Get a service type by ID - pass-through, not cached
    /// </summary>
    public Task<ServiceTypeReferenceDataDto?> GetServiceTypeByIdAsync(int id)
    {
        return _innerClient.GetServiceTypeByIdAsync(id);
    }

    /// <summary>
    /// Create a new service type - pass-through, not cached
    /// </summary>
    public Task<int?> CreateServiceTypeAsync(CreateServiceTypeRequest request)
    {
        return _innerClient.CreateServiceTypeAsync(request);
    }

    /// <summary>
    /// Update a service type - pass-through, not cached
    /// </summary>
    public Task<bool> UpdateServiceTypeAsync(int id, UpdateServiceTypeRequest request)
    {
        return _innerClient.UpdateServiceTypeAsync(id, request);
    }

    /// <summary>
    /// Delete a service type - pass-through, not cached
    /// </summary>
    public Task<bool> DeleteServiceTypeAsync(int id)
    {
        return _innerClient.DeleteServiceTypeAsync(id);
    }

    /// <summary>
    /// Get access users - pass-through, not cached
    /// </summary>
    public Task<List<AccessUserDto>> GetAccessUsersAsync()
    {
        // Access users, logins, passwords, invitations and sessions all go straight to the inner
        // client with no caching or invalidation.
        return _innerClient.GetAccessUsersAsync();
    }

    /// <summary>
    /// Update access login - pass-through
    /// </summary>
    public Task<bool> UpdateAccessLoginAsync(int userId, UpdateAccessLoginRequest request)
    {
        return _innerClient.UpdateAccessLoginAsync(userId, request);
    }

    /// <summary>
    /// Reset access password - pass-through
    /// </summary>
    public Task<ResetPasswordResultDto?> ResetAccessPasswordAsync(int userId)
    {
        return _innerClient.ResetAccessPasswordAsync(userId);
    }

    /// <summary>
    /// Reset codes go straight to the inner client, so every call reaches the server.
    /// </summary>
    public Task<SendResetCodeResultDto?> SendAccessResetCodeAsync(int userId, PasswordResetChannel channel)
        => _innerClient.SendAccessResetCodeAsync(userId, channel);

    /// <summary>
    /// Get the single newest invitation for a user - pass-through
    /// </summary>
    public Task<InvitationStateDto?> GetAccessInvitationAsync(int userId)
    {
        return _innerClient.GetAccessInvitationAsync(userId);
    }

    /// <summary>
    /// Send a (new, always-unique) invitation - pass-through
    /// </summary>
    public Task<SendInvitationResultDto?> SendAccessInvitationAsync(int userId, string channel)
    {
        // Each call sends a new invitation. Nothing is cached, so repeated calls are not merged.
        return _innerClient.SendAccessInvitationAsync(userId, channel);
    }

    /// <summary>
    /// Cancel the user's pending invitation - pass-through
    /// </summary>
    public Task<bool> CancelAccessInvitationAsync(int userId)
    {
        return _innerClient.CancelAccessInvitationAsync(userId);
    }

    /// <summary>
    /// Get access mobile sessions - pass-through
    /// </summary>
    public Task<List<AccessMobileSessionDto>> GetAccessMobileSessionsAsync()
    {
        return _innerClient.GetAccessMobileSessionsAsync();
    }

    /// <summary>
    /// Revoke access session - pass-through
    /// </summary>
    public Task<bool> RevokeAccessSessionAsync(Guid sessionId, RevokeSessionRequest request)
    {
        return _innerClient.RevokeAccessSessionAsync(sessionId, request);
    }

    /// <summary>
    /// Get recent audit activity - pass-through
    /// </summary>
    public Task<List<object>> GetRecentAuditActivityAsync(int count = 10)
    {
        // The count defaults to 10 and is passed through unchanged.
        return _innerClient.GetRecentAuditActivityAsync(count);
    }

    // =========================================================================
    // EXPORT OPERATIONS - pass-through (audit logs should never be cached)
    // =========================================================================

    /// <summary>
    /// Export users - pass-through, never cached
    /// </summary>
    public Task<UserExportDto> ExportUsersAsync(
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
        IEnumerable<PoliceCheckStanding>? policeChecks = null)
    {
        // Arguments are passed by position. Several neighbours share a type, such as the DateTime?
        // from/to pairs and the IEnumerable<int>? filters, so swapping two of them would still
        // compile but would filter wrongly. Keep this order the same as the inner signature.
        return _innerClient.ExportUsersAsync(
            userTypes, roleIds, isActive, status, search, regionIds, ethnicityIds,
            gender, languageIds, supervisorId, assignedToId, filterByCurrentUserTeam,
            employmentType, hireDateFrom, hireDateTo, teamIds, sortBy, sortDescending,
            dateOfBirthFrom, dateOfBirthTo, referredFrom, referredTo,
            disabilityIds, positions, primaryTeamLeaders, comingUp, districtIds, policeChecks);
    }

    /// <summary>
    /// Log export - pass-through, never cached (audit trail)
    /// </summary>
    public Task LogExportAsync(ExportLogRequest log)
    {
        // Export logging is passed through without await, so a failure reaches the caller through
        // the returned task.
        return _innerClient.LogExportAsync(log);
    }

    /// <summary>
    /// Get user audit history - pass-through, not cached
    /// </summary>
    public Task<List<UserAuditDto>> GetUserAuditHistoryAsync(int limit = 100)
    {
        return _innerClient.GetUserAuditHistoryAsync(limit);
    }

    public Task<PeopleLogDto> GetPersonLogAsync(int userId, int limit = 500)
    {
        // Person logs default to 500 entries and are not cached.
        return _innerClient.GetPersonLogAsync(userId, limit);
    }

    /// <summary>
    /// Get the soft-archived history for one person — their previous
    /// employments. Pass-through, not cached.
    /// </summary>
    public Task<PersonHistoryDto> GetPersonHistoryAsync(int userId, int limit = 500)
    {
        return _innerClient.GetPersonHistoryAsync(userId, limit);
    }

    /// <summary>
    /// Document calls go straight to the inner client, so uploads and deletes are seen at once by
    /// the next listing.
    /// </summary>
    public Task<List<DocumentListDto>> GetDocumentsForEntityAsync(string entityType, string entityId)
        => _innerClient.GetDocumentsForEntityAsync(entityType, entityId);

    public Task<Guid> UploadDocumentAsync(string entityType, string entityId, string category, string fileName, string contentType, byte[] bytes)
        => _innerClient.UploadDocumentAsync(entityType, entityId, category, fileName, contentType, bytes);

    public Task<Guid> UploadFeedbackScreenAsync(int reportId, byte[] png)
        => _innerClient.UploadFeedbackScreenAsync(reportId, png);

    public Task MarkDocumentVerifiedAsync(Guid documentId)
        => _innerClient.MarkDocumentVerifiedAsync(documentId);

    /// <summary>
    /// The tuple from the inner client is returned unchanged.
    /// </summary>
    public Task<(byte[] Bytes, string FileName, string ContentType)> DownloadDocumentAsync(Guid documentId)
        => _innerClient.DownloadDocumentAsync(documentId);

    public Task DeleteDocumentAsync(Guid documentId)
        => _innerClient.DeleteDocumentAsync(documentId);

    /// <summary>
    /// Get people log - pass-through
    /// </summary>
    public Task<PeopleLogDto> GetPeopleLogAsync(int limit = 500)
    {
        return _innerClient.GetPeopleLogAsync(limit);
    }

    /// <summary>
    /// Paging values, including page 1 and a page size of 100 by default, are passed through
    /// without checks here.
    /// </summary>
    public Task<List<CrashReportDto>> GetCrashReportsAsync(
        bool unreviewedOnly = false, int page = 1, int pageSize = 100,
        IReadOnlyList<string>? sources = null)
    {
        return _innerClient.GetCrashReportsAsync(unreviewedOnly, page, pageSize, sources);
    }

    public Task<List<CrashSourceCount>> GetCrashSourceCountsAsync()
    {
        return _innerClient.GetCrashSourceCountsAsync();
    }

    /// <summary>
    /// Performance readings default to a 7-day window and are read fresh each time, so they reflect
    /// current data.
    /// </summary>
    public Task<SpeedReading> GetSpeedReadingAsync(int days = 7)
    {
        return _innerClient.GetSpeedReadingAsync(days);
    }

    public Task<NowReading> GetNowReadingAsync()
    {
        return _innerClient.GetNowReadingAsync();
    }

    public Task<RequestSpeedReading> GetRequestSpeedAsync(int days = 7)
    {
        return _innerClient.GetRequestSpeedAsync(days);
    }

    /// <summary>
    /// A null app is passed through as is. How it is read is up to the inner client.
    /// </summary>
    public Task<ScreenLoadReading> GetScreenLoadsAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetScreenLoadsAsync(days, app);
    }

    public Task<ScreenLagReading> GetScreenLagsAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetScreenLagsAsync(days, app);
    }

    public Task<EditorTrailReading> GetEditorTrailsAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetEditorTrailsAsync(days, app);
    }

    public Task<FeedbackOpenReading> GetFeedbackOpensAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetFeedbackOpensAsync(days, app);
    }

    public Task<UiSignalReading> GetUiSignalsAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetUiSignalsAsync(days, app);
    }

    public Task<SittingHealthReading> GetSittingHealthAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetSittingHealthAsync(days, app);
    }

    public Task<ConnectionReading> GetConnectionsAsync(int days = 7, string? app = null)
    {
        return _innerClient.GetConnectionsAsync(days, app);
    }
}
