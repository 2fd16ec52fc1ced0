namespace EvtaRel.UI.Services.Drafts;

/// <summary>Why a draft could not be kept on this computer.</summary>
public enum DraftNotKept
{
    NotWritten,
    DiskFull,
    NotSealed,
}
