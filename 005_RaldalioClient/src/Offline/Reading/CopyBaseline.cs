namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Refuses a record update built from a copy. Its other half is
/// <see cref="CopyBaselineException"/>.
/// </summary>
public static class CopyBaseline
{
    /// <summary>
    /// Throws when <paramref name="dto"/> was read from the copy: the row may
    /// have changed since the copy was taken.
    /// </summary>
    public static void Refuse(object dto)
    {
        // Only the provenance mark decides; a value never marked passes even if its data came from
        // the copy.
        if (CopyProvenance.IsFromCopy(dto))
            throw new CopyBaselineException();
    }
}

/// <summary>
/// An update was built from a copy, and the copy cannot stand as the baseline.
/// </summary>
public sealed class CopyBaselineException : ApiException
{
    /// <summary>The standard sentence shown to the user.</summary>
    public const string Sentence =
        "This was read from the offline copy. Open it again online before you change anything.";

    /// <summary>The error code of this refusal.</summary>
    public const string Code = "FROM_OFFLINE_COPY";

    public CopyBaselineException()
        : base(Sentence, null, System.Net.HttpStatusCode.Conflict, true, Code, null)
    {
    }

    /// <summary>
    /// The user sees the standard sentence unchanged.
    /// </summary>
    public override string UserMessage => Message;
}
