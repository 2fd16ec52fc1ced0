namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>One answer asked of this computer's Windows Hello: how it ended and, where it ended in a signature, what was signed.</summary>
public sealed record HelloAnswer(HelloEnding Ending, byte[]? Value = null)
{
    /// <summary>An answer that carries nothing, for the endings that have no value to carry.</summary>
    public static HelloAnswer Of(HelloEnding ending) => new(ending);
}

/// <summary>
/// The Hello side of nothing: somewhere with no browser. Every ask answers that
/// Hello is not set up.
/// </summary>
public sealed class NoHelloKeys : IHelloKeys
{
    /// <summary>
    /// Always false, so a page using this never offers Hello and never calls the asks below.
    /// </summary>
    public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default) => Task.FromResult(false);
    /// <summary>
    /// Creating and signing both end as NotSetUp, which the page shows as HelloNotSetUp, so there
    /// is no separate no-browser wording.
    /// </summary>
    public Task<HelloAnswer> CreateAsync(string keyName, CancellationToken cancellationToken = default)
        => Task.FromResult(HelloAnswer.Of(HelloEnding.NotSetUp));
    public Task<HelloAnswer> SignAsync(string keyName, byte[] data, CancellationToken cancellationToken = default)
        => Task.FromResult(HelloAnswer.Of(HelloEnding.NotSetUp));
    /// <summary>
    /// Deleting completes with nothing done, so turning Hello off still runs to the end here.
    /// </summary>
    public Task DeleteAsync(string keyName, CancellationToken cancellationToken = default) => Task.CompletedTask;
}
