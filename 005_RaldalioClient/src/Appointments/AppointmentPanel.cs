using System;
using System.Collections.Generic;

namespace Raldalio.Client.Appointments;

/// <summary>
/// One day in the tab strip on the panel's schedule: date, letter, tip, whether it is today, whether it is chosen.
/// </summary>
public sealed record PanelDayTab(DateTime Date, string Letter, string Tip, bool Today, bool Chosen);

/// <summary>One routine under its window on the panel: state, glyph, name, priority, full priority sentence, by whom.</summary>
public sealed record PanelRoutine(string State, string Glyph, string Name, string Priority, string PriorityFull, string By);

/// <summary>A time window on the panel's schedule: name, span, chip, chip key, cover, cover warning and its routines.</summary>
public sealed record PanelWindow(string Name, string Span, string Chip, string ChipKey, string Cover, bool CoverWarn, IReadOnlyList<PanelRoutine> Routines);

/// <summary>One row of a Today card: state, glyph, name.</summary>
public sealed record PanelTodayItem(string State, string Glyph, string Name);

/// <summary>The figure card on Today's pane: figure, tone, strip, items and the "more" text.</summary>
public sealed record PanelTodayCard(string Figure, string Tone, IReadOnlyList<string> Strip, IReadOnlyList<PanelTodayItem> Items, string More);
