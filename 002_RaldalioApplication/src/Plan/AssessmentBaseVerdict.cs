namespace Raldalio.Application.Plan;

/// <summary>What a save should do once the drawer has been reread against the
/// question it was read for.</summary>
public enum AssessmentBaseVerdict
{
    /// <summary>The drawer is on the question it was read for. Save.</summary>
    Save,

    /// <summary>The drawer has moved to another day or another index. Do not
    /// write; clear the question so the work does nothing until the drawer next
    /// invites it.</summary>
    Done,

    /// <summary>The drawer has the right day, but more than one record and the
    /// list it holds is no longer what it was when it was read. Its index is
    /// valid but it may name a different event, so do not write; re-read and ask
    /// again rather than failing.</summary>
    BaseChanged
}
