namespace Raldalio.Application.DTOs.Management;

using System;
using System.Collections.Generic;

/// <summary>
/// What the fault list has seen since an operator last watched it.
/// </summary>
public sealed record FaultWatch(int LatestId, int NewReports, IReadOnlyList<FaultWatchRow> Rows, bool Truncated)
{
    /// <summary>
    /// How recently a report has to have happened for it to count as something new to watch.
    /// </summary>
    public const int NewHours = 24;
}

/// <summary>
/// One row per recent report; NewSignature and Back flag whether its signature is unseen before or
/// returning after a fix.
/// </summary>
public sealed record FaultWatchRow(int Id, string Source, string Signature, DateTime Date, bool NewSignature, bool Back = false);
