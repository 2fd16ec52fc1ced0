
namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// What asking whether a notification can be pushed to a person came back with, and whether it is being sent.
    /// </summary>
    public sealed record WebPushAnswer(WebPushOutcome Outcome, bool Sending);
}
