using System.Collections.Generic;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One working-hub tile on the Workspace shell home page: its headline, label and sub-line,
/// a warning flag, a tooltip title and the route it opens.
/// </summary>
public sealed record AdminTile(
    string Key,
    string Headline,
    string Label,
    string Sub,
    bool Warn,
    string Title,
    string Route = "");

/// <summary>
/// One segment of a flow's compact status bar: a key, the count it stands for, its width on
/// the bar and its tooltip title.
/// </summary>
public sealed record StreamSegment(
    string Key,
    int Count,
    int Width,
    string Title);

/// <summary>
/// One neighbouring flow's compact status bar on Administration: a name, the segments of its
/// recent work, when that flow next needs attention, a risk flag, the route it opens and a
/// tooltip title.
/// </summary>
public sealed record StreamRow(
    string Name,
    string Sub,
    IReadOnlyList<StreamSegment> Segments,
    string Next,
    string NextSub,
    bool Risk,
    string Route,
    string Title);

/// <summary>
/// One row of Administration's Routine runs list.
/// <para>
/// <see cref="CycleKey"/> names the cycle whose Mark done the row writes to.
/// </para>
/// <para>
/// <see cref="Marks"/> says whether the row's <see cref="CycleKey"/> cycle has a mark-done
/// action at all; it is independent of <see cref="Derived"/>.
/// </para>
/// </summary>
public sealed record AdminRunRow(
    string Key,
    string Task,
    string What,
    string Cadence,
    int DueInDays,
    string DueLabel,
    string Last,
    string By,
    int LastSort,
    string Opens,
    string Route,
    string CycleKey,
    bool Derived = false,
    bool Marks = true)
{
    /// <summary>Overdue by itself — the row treatment's state, never a column class.</summary>
    public bool Overdue => DueInDays < 0;

    /// <summary>Presentation-owned current state carried into the row: due inside the current day.</summary>
    public bool DueToday => DueInDays == 0;

    /// <summary>Presentation-owned current state carried into the row: the recorded completion is today.</summary>
    public bool DoneToday => LastSort == 0;

    /// <summary>Whether Mark done can record a completion for this row — never for a derived
    /// row, and only when its cycle has a mark-done action (<see cref="Marks"/>).</summary>
    public bool CanMarkDone => !Derived && Marks;
}
