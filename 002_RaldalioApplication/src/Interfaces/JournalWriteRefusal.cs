namespace Raldalio.Application.Interfaces;

/// <summary>
/// How bringing an item into the internal journal went.
///
/// Distinct from <see cref="StageOutcome"/> on purpose: that one is about staging an
/// identifier on one node, and collapsing it into "could not post" would tell a person
/// something had failed when a copy was already waiting on settings to arrive.
/// </summary>
public enum JournalWriteRefusal
{
    /// <summary>Nothing on record to bring in — the filed copy, or a draft still being worked on.</summary>
    NotFound,

    /// <summary>
    /// A draft someone else is working on, or a filed copy another installation holds
    /// under an identifier that was not forwarded — so that is what is said.
    /// </summary>
    NotTheirs,

    /// <summary>A stored identifier that cannot have come from a draft card.</summary>
    Invalid,
}
