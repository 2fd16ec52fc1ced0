namespace EvtaRel.UI.Services;

/// <summary>
/// A picture of the window, with its open lists, for a feedback report. The desktop head takes
/// one; elsewhere <see cref="NoScreenPicture"/> says it cannot.
/// </summary>
public interface IScreenPicture
{
    bool CanTake { get; }

    /// <summary>A PNG of the window (the shell when null), or null when none could be taken.</summary>
    Task<byte[]?> TakeWithListsAsync(IWindowHost? window);
}

public sealed class NoScreenPicture : IScreenPicture
{
    public bool CanTake => false;
    public Task<byte[]?> TakeWithListsAsync(IWindowHost? window) => Task.FromResult<byte[]?>(null);
}
