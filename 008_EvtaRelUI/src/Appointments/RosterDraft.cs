/*
 * Immutable record pairing a start and end time with a read-only integer list.
 */
using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Appointments;

public sealed record RosterDraft(DateTime Start, DateTime End, IReadOnlyList<int> People);
