namespace Raldalio.Core.Agreements;

/// <summary>
/// The two readings of an agreement's status on one row — what it is now next to where the
/// next decision goes, under its own heading. A status is two things at once: an outcome
/// (approved, closed, declined) and where it is heading — so the page keeps the two apart
/// rather than putting them in one chip.
/// </summary>
public sealed record AgreementOutcomePair(string Now, string TowardHeading, string Toward);
