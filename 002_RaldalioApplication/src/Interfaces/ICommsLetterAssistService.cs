using Raldalio.Application.DTOs.Comms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The communication detail's assist: polish a letter's words.
/// </summary>
public interface ICommsLetterAssistService
{
    /// <summary>The longest letter accepted.</summary>
    const int MaxLength = 20_000;

    /// <summary>
    /// The reworded words; a failure is on the result, not thrown.
    /// </summary>
    Task<CommsLetterAssistResultDto> AssistAsync(CommsLetterAssistRequest request, CancellationToken cancellationToken = default);
}
