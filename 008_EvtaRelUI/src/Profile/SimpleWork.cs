using Microsoft.AspNetCore.Components;
using Raldalio.Client;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One piece of a component's work, run as it stands: a failure comes back saying what the
/// component was doing when it failed.
/// </summary>
internal static class SimpleWork
{
    public static async Task DuringAsync(IComponent owner, Func<Task> work, string doing)
    {
        try
        {
            await work();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new InvalidOperationException($"Something went wrong {doing}: {ex.ToUserMessage()}", ex);
        }
    }
}
