namespace Raldalio.Application.DTOs.Management;

using System;
using System.Collections.Generic;

/// <summary>
/// One distinct failure, as the triage queue sees it: a cluster of errors sharing a signature across
/// every place they were reported.
/// </summary>
public sealed record FaultIssue(
    string Signature,
    string ExceptionType,
    string SampleMessage,
    int SampleId,
    string SampleReference,
    int Reports,
    int Events,
    int People,
    int Unreviewed,
    DateTime FirstSeen,
    DateTime LastSeen,
    IReadOnlyList<string> Sources,
    IReadOnlyList<string> Areas,
    IReadOnlyList<string> Versions,
    bool IsNew = false,
    // The release a fix landed in.
    string? FixedIn = null,
    // A fix that then failed again.
    string? BackOn = null);
