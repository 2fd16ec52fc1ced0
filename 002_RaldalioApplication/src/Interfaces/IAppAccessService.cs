using System.Threading.Tasks;
using System.Threading;
using Raldalio.Core.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What a person's buttons draw, whether each is optional or not.
/// </summary>
public interface IAppAccessService
{
    /// <summary>
    /// Per-user app ticks; SetAsync writes back the same shape GetAsync reads.
    /// </summary>
    Task<AppTicks> GetAsync(int userId, CancellationToken ct = default);
    Task SetAsync(int userId, AppTicks apps, CancellationToken ct = default);
}
