using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>What one confirmation of the computer prompt came out as.</summary>
/// <param name="Ending">How the cycle ended.</param>
/// <param name="Sentence">
/// What Raldalio's refusal said, when one came back rather than the service being unreachable, for the caller to show.
/// </param>
/// <param name="Opened">The session open returned, when there was one.</param>
public sealed record ComputerSignInResult(ComputerSignInEnding Ending, string? Sentence = null,
    ComputerSignInResponse? Opened = null)
{
    /// <summary>Nothing was told and nothing opened: left without confirming.</summary>
    public static ComputerSignInResult Cancelled { get; } = new(ComputerSignInEnding.Cancelled);
}
