using System;

namespace EvtaRel.UI.Appointments;

/// <summary>Which roster act to run, with its optional parameters.</summary>
public sealed record RosterActRequest(
    RosterAct Act,
    string? Key = null,
    DateTime? At = null,
    int? PersonId = null,
    int? AsClientId = null,
    DateTime? Until = null,
    int? FormId = null);
