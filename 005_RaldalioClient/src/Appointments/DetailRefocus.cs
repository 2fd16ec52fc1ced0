namespace Raldalio.Client.Appointments;

/// <summary>Carrying the review-to-detail refocus across the re-render between them:
/// wanted when called, due only once nothing is busy, neither now nor as last drawn,
/// and pending until taken.</summary>
public sealed class DetailRefocus
{
    private bool _drawnBusy;

    public bool Wanted { get; private set; }
    public void Want() => Wanted = true;
    public void Drop() => Wanted = false;
    public void Drawn(bool busy) => _drawnBusy = busy;

    /// <summary>
    /// Due only when the last drawn frame was also idle, so a refocus asked for mid-work waits one
    /// more render after the work ends.
    /// </summary>
    public bool Ready(bool busy) => Wanted && !busy && !_drawnBusy;

    /// <summary>
    /// Clears Wanted only when ready, and then returns true, so the refocus fires once.
    /// </summary>
    public bool Take(bool busy) => Ready(busy) && !(Wanted = false);
}
