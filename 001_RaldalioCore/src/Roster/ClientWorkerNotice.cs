namespace Raldalio.Core.Roster;

/// <summary>
/// A notice about a check-in at a client's: a sign the
/// client may want to hear before it is too late — independent of the earlier/late
/// timing notices on the same form.
/// </summary>
public enum ClientWorkerNotice
{
    /// <summary>
    /// None is the implicit 0, so default means no notice.
    /// </summary>
    None,
    /// <summary>For this shift, someone the client has not had before.</summary>
    NewWorker,
    Cancelled,
}
