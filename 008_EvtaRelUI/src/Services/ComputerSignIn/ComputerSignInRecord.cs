using Raldalio.Core.Entities.Master;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>
/// The record of what this computer knows: which ways of signing in are set up on
/// it and offered on the sign-in page.
/// </summary>
/// <param name="HelloKeyName">
/// For Windows Hello, the name of the key laid for this save. Null for kind
/// <see cref="ComputerSignInKind.Pin"/>: <see cref="PinLeaseEndsAt"/> is what it has instead.
/// </param>
/// <param name="PinLeaseEndsAt">
/// UTC. For a PIN: when it stops working unless the password has signed in again
/// before then. Null for Hello.
/// </param>
/// <remarks>
/// One record of several: a computer can hold the records of more than one person
/// and method, and the sign-in uses the most recent of each method
/// (see <see cref="ComputerSignInOffers"/>). A fresh computer holds none, which is
/// <b>normal</b>.
/// </remarks>
public sealed record ComputerSignInRecord(
    Guid Id,
    ComputerSignInKind Kind,
    Guid UserAccountId,
    string SignInName,
    Guid TenantId,
    string TenantName,
    DateTime SetUpAt,
    string? HelloKeyName = null,
    DateTime? PinLeaseEndsAt = null);

/// <summary>
/// What ways of signing in are set up on this computer (see <see cref="ComputerSignInRecord"/>).
/// </summary>
/// <remarks>
/// Which of several saved choices is offered on a sign-in, and whether the page asks
/// about setting the computer up for quick sign-in at all, are decided in
/// <see cref="ComputerSignInOffers"/>.
/// </remarks>
public interface IComputerSignInRecords
{
    /// <summary>False where there is no storage for the records.</summary>
    bool IsAvailable { get; }

    /// <summary>Every record on this computer, any account. No ordering is promised; <see cref="ComputerSignInOffers"/> is what reads newest.</summary>
    IReadOnlyList<ComputerSignInRecord> All();

    /// <summary>
    /// Save the record; whether saving an Id that is already there replaces it is up to the
    /// implementation.
    /// </summary>
    void Save(ComputerSignInRecord record);

    /// <remarks>A record already gone is not an error.</remarks>
    void Forget(Guid id);

    /// <summary>
    /// Whether Windows Hello on this Windows account has been found to be used by
    /// more than one person. False unless an implementation says otherwise.
    /// </summary>
    bool HelloShared => false;

    /// <summary>Records that Windows Hello on this Windows account is shared (see <see cref="HelloShared"/>). Does nothing unless an implementation says otherwise.</summary>
    void MarkHelloShared() { }
}

/// <summary>No storage at all: everywhere there is no browser.</summary>
public sealed class NoComputerSignInRecords : IComputerSignInRecords
{
    /// <summary>
    /// False here, so callers can tell that nothing they save will be kept.
    /// </summary>
    public bool IsAvailable => false;
    /// <summary>
    /// Always empty, so ForSignIn and ForUnlock return choices with Any false.
    /// </summary>
    public IReadOnlyList<ComputerSignInRecord> All() => [];
    /// <summary>
    /// Saving is dropped without error, so a later All still returns nothing.
    /// </summary>
    public void Save(ComputerSignInRecord record) { }
    public void Forget(Guid id) { }
}
