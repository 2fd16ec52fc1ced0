/*
 * Immutable record bundling a nullable key, version, client id and title.
 */
namespace EvtaRel.UI.Appointments;

public sealed record RosterApproveRequest(string? Key, int? Version, int? AsClientId, string? Title);
