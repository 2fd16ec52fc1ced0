namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// The grounded write environment behind the breathing well — rows the data entry
/// job writes, over the server's own recorded history.
///
/// ## Traded facts only
///
/// Every field here is a fact the server recorded about its own traffic.
/// <see cref="RowsPerNavigation"/> (the dense gauge) and the row counts are facts;
/// the water and thread gauges read
/// <see cref="Tables"/> / <see cref="RowsHeld"/> / <see cref="Sites"/> /
/// <see cref="Daily"/>; the plant-release gesture reads <see cref="Releases"/>.
///
/// ## Dormancy
///
/// A database Raldalio does not use, or one whose retained history is empty, comes
/// back with zero <see cref="TableCount"/>, 0 <see cref="DaysOfHistory"/>, and no
/// rates — the client renders the woven loom dark, and never substitutes a
/// neighbouring database's history. Spec r2026_07_23-03.
/// </summary>
/// <param name="Database">
/// The database the reading is about — always echoed, so the client verifies the
/// body names what it asked for before trusting it.
/// </param>
/// <param name="DaysOfHistory">
/// Distinct local days of write activity in the retained history.
/// </param>
/// <param name="RowsPerDay">Rows written per active day.</param>
/// <param name="RowsPerSession">Rows per opening of the job — the gesture's count.</param>
/// <param name="RowsPerNavigation">
/// Rows per drawing of a worklist — the DENSE gauge, read against the baseline as
/// more / same / less.
/// </param>
/// <param name="RowsHeld">
/// Rows the job has left in storage — 0 when nothing could be measured, which the
/// stage's water gauge reads as empty.
/// </param>
/// <param name="TableCount">
/// How many distinct database files the screen's tables live in — 0 marks an
/// environment not worth drawing (the dormancy test).
/// </param>
/// <param name="Tables">
/// The tables the screen writes, with on-disk data sizes — the loom's per-file
/// strands.
/// </param>
/// <param name="Sites">
/// Which programs write the owning table — the quills.
/// </param>
/// <param name="Daily">
/// Write counts per local day — the sparkline.
/// </param>
/// <param name="Releases">
/// The screen's own releases — the Show-conduct docks.
/// </param>
public sealed record WritesReading(
    string Database,
    int DaysOfHistory,
    long? RowsPerDay,
    double? RowsPerSession,
    double? RowsPerNavigation,
    long RowsHeld,
    int TableCount,
    IReadOnlyList<WriteTableRow> Tables,
    IReadOnlyList<WriteSiteRow> Sites,
    IReadOnlyList<DailyWrites> Daily,
    IReadOnlyList<ReleaseMark> Releases,
    int? CrashRetentionDays = null);
