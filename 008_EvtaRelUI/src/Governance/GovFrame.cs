namespace EvtaRel.UI.Governance;

/// <summary>
/// Where the governance area is: which kind of record, its id, and
/// whether it is read, edited or created.
/// </summary>
public sealed record GovFrame(string Kind, int Id, string Mode = GovFrame.Read)
{
    /// <summary>
    /// A frame is read-only unless a mode is given. Mode is a plain string, so these constants are
    /// the values it is meant to take.
    /// </summary>
    public const string Read = "read";

    /// <summary>
    /// The same record, editable.
    /// </summary>
    public const string Edit = "edit";

    /// <summary>
    /// The same card, creating a record beside the one that is open.
    /// </summary>
    public const string New = "new";
}
