namespace Raldalio.Client.Offline.Items;

/// <summary>
/// What one ask about sent keys found. Unknown comes first, so a read that says nothing else proves
/// nothing.
/// </summary>
public enum VerifyReceiptsStatus
{
    /// <summary>The ask may have landed, or its answer could not be read.</summary>
    Unknown,
    /// <summary>The server answered with a status a key.</summary>
    Answered,
    /// <summary>The keys never reached the server.</summary>
    NotReached,
    /// <summary>The server answered but lost track of the session.</summary>
    DriftMissed,
    /// <summary>The server no longer keeps the receipts of the window the keys were sent in.</summary>
    Retired,
}
