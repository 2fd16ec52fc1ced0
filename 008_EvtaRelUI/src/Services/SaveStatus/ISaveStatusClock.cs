namespace EvtaRel.UI.Services.SaveStatus;

/// <summary>The clock the save-status pill times itself by; a test drives its own.</summary>
public interface ISaveStatusClock
{
    TimeSpan Now { get; }

    Task Delay(TimeSpan delay, CancellationToken cancellation = default);
}
