namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The look's current moment — why it is worn and what the language should say about now.</summary>
/// <param name="Reason">Why the look is worn.</param>
/// <param name="InSitting">Whether the reader is reading a copy kept in this browser.</param>
/// <param name="Side">Which end of the line the current answer left.</param>
/// <param name="Planned">The planned stop promising a resting, if one is booked.</param>
/// <param name="NotAnsweringSince">When Raldalio stopped answering, and absent when no such time is known.</param>
/// <param name="CopyMadeUtc">When the copy the reader is reading was made, or nothing outside a sitting.</param>
/// <param name="KeepsTyping">Whether a note can still be added and kept.</param>
/// <param name="NowUtc">The clock this moment was read at.</param>
public sealed record OfflineMoment(OfflineReason Reason, bool InSitting, ConnectionSide Side, PlannedWindow? Planned, DateTimeOffset? NotAnsweringSince, DateTime? CopyMadeUtc, bool KeepsTyping, DateTimeOffset NowUtc);
