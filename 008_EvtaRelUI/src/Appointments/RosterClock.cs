using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The server's idea of now, carried as the difference from this machine's clock, and a
/// timer that calls back on every tick.
/// </summary>
public sealed class RosterClock : IDisposable
{
    /// <summary>Every thirty seconds.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromSeconds(30);

    private readonly Timer _timer;
    private TimeSpan _offset;

    /// <summary>
    /// The first tick comes one period after construction, not at once. The task is discarded, so
    /// ticks can overlap if one runs past 30 seconds.
    /// </summary>
    public RosterClock(Func<Task> tick) =>
        _timer = new Timer(_ => _ = TickAsync(tick), null, Every, Every);

    private static async Task TickAsync(Func<Task> tick)
    {
        // Every exception is caught here, so a failing callback never reaches the timer's thread
        // or stops later ticks.
        try
        {
            await tick();
        }
        catch (Exception)
        {
            // A failed tick is skipped; the next one tries again.
        }
    }

    /// <summary>
    /// Only the difference from the local clock is kept, so Now keeps advancing between reads.
    /// </summary>
    public void Read(ApptCentreDto centre) => _offset = ShellClock.Offset(centre.Now, NzClock.Now);

    public DateTime Now => ShellClock.Now(NzClock.Now, _offset);

    /// <summary>Advances a read time the way <see cref="ApptCentreDto.Now"/> drifts, reporting whether it moved at all.</summary>
    public bool Advance(ApptCentreDto centre)
    {
        var now = ShellClock.Now(NzClock.Now, _offset);
        // The DTO is written only when ShellClock reports a move, so the caller can skip a redraw
        // on false.
        if (!ShellClock.Moved(centre.Now, now)) return false;
        centre.Now = now;
        return true;
    }

    public void Dispose() => _timer.Dispose();
}
