namespace EvtaRel.UI.Training;

/// <summary>An attach run that stopped with some of the rows already recorded: what was recorded stays, the rest is said.</summary>
public sealed class PartlyAttachedException(int done, int total, string? recordedFor, string message, string otherMessage, Exception inner) : Exception(message, inner)
{
    /// <summary>How many got through.</summary>
    public int Done { get; } = done;

    /// <summary>
    /// The number of rows in the batch, counting the ones never tried.
    /// </summary>
    public int Total { get; } = total;

    /// <summary>Who the failed row was for, when its record had already been made.</summary>
    public string? RecordedFor { get; } = recordedFor;

    /// <summary>The same account, worded for the other verb.</summary>
    public string OtherMessage { get; } = otherMessage;
}
