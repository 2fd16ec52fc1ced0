namespace Raldalio.Client.Documents;

/// <summary>
/// A file was sent to be stored and no receipt (the stored file's id) came back, so whether it is
/// held is not known. It is not sent again on its own, or it could be held twice.
/// </summary>
public sealed class ReceiptMissing : Exception
{
    /// <summary>What the person is told to do about it.</summary>
    public const string Guidance = "A file was sent but no receipt came back, so it may not be attached. Look at the payee's files before attaching it again.";

    public ReceiptMissing() : base(Guidance) { }
}
