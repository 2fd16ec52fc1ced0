using System.Collections.Generic;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One row inside a Group Manager drill-rail card: a person plus the short line
/// explaining why it is there, an overdue flag, and the route and title used to open it.
/// </summary>
public sealed record GmDrillRow(int ClientId, string Name, string Line, bool Late, string Route, string Title);

/// <summary>
/// One drill-rail card, identified by <see cref="Key"/>, with its label, note and rows.
/// </summary>
public sealed record GmDrillSection(string Key, string Label, string Note, IReadOnlyList<GmDrillRow> Rows);

/// <summary>
/// The drill rail state for one Group Manager view: the support manager it belongs to,
/// a sub-heading, its cards, the note shown when there is nothing to list, and the
/// caseload label.
/// </summary>
public sealed record GmDrill(string Key, string SupportManager, string Sub,
    IReadOnlyList<GmDrillSection> Sections, string EmptyNote, string CaseloadLabel);
