/*
 * Immutable record pairing an integer worker id with a DateTime day.
 */
using System;

namespace EvtaRel.UI.Appointments;

public sealed record RosterReviewRequest(int WorkerId, DateTime Day);
