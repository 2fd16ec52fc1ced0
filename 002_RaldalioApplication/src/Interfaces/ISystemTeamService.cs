/*
 * Declares the system-team calls: list teams, search staff by text, and replace one role's members
 * with a set of user ids, returning the updated team.
 */
using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Application.Interfaces
{
    public interface ISystemTeamService
    {
        Task<List<SystemTeamDto>> ListAsync(bool canChange, CancellationToken ct = default);
        Task<List<SystemTeamPersonDto>> FindStaffAsync(string search, CancellationToken ct = default);
        Task<SystemTeamDto> SaveMembersAsync(int role, IReadOnlyCollection<int> userIds, CancellationToken ct = default);
    }
}
