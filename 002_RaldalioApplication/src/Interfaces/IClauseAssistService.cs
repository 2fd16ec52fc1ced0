using Raldalio.Application.DTOs.Agreements;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The agreement writer's assist: polish what one clause says, or suggest a
/// name for it.
/// </summary>
public interface IClauseAssistService
{
    /// <summary>
    /// The suggested words; a failure is on the result, not thrown.
    /// </summary>
    Task<SaClauseAssistResult> SuggestAsync(SaClauseAssistRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// A suggested name for the clause; a failure is on the result, not thrown.
    /// </summary>
    Task<SaClauseNameResult> SuggestNameAsync(SaClauseNameRequest request, CancellationToken cancellationToken = default);
}
