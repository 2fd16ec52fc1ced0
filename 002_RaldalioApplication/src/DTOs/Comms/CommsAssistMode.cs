namespace Raldalio.Application.DTOs.Comms;

/// <summary>
/// What Mail Merge's writing help is asked to do: look at the wording, change
/// the wording as asked, or write a first draft.
/// </summary>
public enum CommsAssistMode : byte
{
    /// <summary>
    /// Check starts at 0, so an unset value asks only for a check.
    /// </summary>
    Check = 0,
    Adjust = 1,
    Draft = 2,
    /// <summary>A proofread is a check.</summary>
    Proofread = Check,
}
