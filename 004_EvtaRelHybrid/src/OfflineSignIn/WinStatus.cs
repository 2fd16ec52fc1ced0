namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>The status codes the ncrypt calls answer with.</summary>
internal static class WinStatus
{
    /// <summary>ERROR_SUCCESS.</summary>
    public const int Success = 0;
}
