using System.Diagnostics;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Measures a render the way Blazor produces it: each
/// component draws once per batch, so one marking every render rather
/// than each handler's return measures the work, however many parts
/// the batch redrew.</summary>
public struct RenderMeter
{
    /// <summary>
    /// Zero means nothing is pending; a copy of this struct carries its own start time.
    /// </summary>
    private long _askedAt;

    /// <summary>A render was asked for — time from the first when
    /// something is measuring, and nothing is read without it.</summary>
    public void Asked()
    {
        // Only the first ask of a batch is timed, so later asks do not shorten the measured time.
        if (_askedAt == 0 && RenderAudit.On)
        {
            _askedAt = Stopwatch.GetTimestamp();
        }
    }

    /// <summary>The pending ask changed nothing, and so will not
    /// draw.</summary>
    public void Skipped() => _askedAt = 0;

    /// <summary>It drew — counted for the part, timed from the ask
    /// that opened the batch.</summary>
    public void Drawn(RenderedPart part)
    {
        // When counting is off, the pending start is left as it was, not cleared.
        if (!RenderAudit.On)
        {
            return;
        }

        RenderAudit.Drawn(part, _askedAt);
        _askedAt = 0;
    }
}
