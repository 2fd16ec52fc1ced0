/*
 * Immutable record for one piece of held work: its kind, owner, time kept and optional outbox
 * item.
 */
namespace EvtaRel.UI.Services.Connectivity;

public sealed record HeldWorkEntry(
    string Id,
    HeldWorkKind Kind,
    string What,
    string Whose,
    System.DateTime KeptAtUtc,
    string? Detail,
    string FirstLine,
    bool SendsItself,
    System.Guid? OutboxItem = null);
