/*
 * Declares two private immutable record types inside the drawer component, reachable only within
 * this partial class, each carrying string fields with value-based equality.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Profile.Assessment.Domain;
using Raldalio.Application.DTOs.Plan;
using static EvtaRel.UI.Profile.Assessment.Domain.RoutineWalk;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Rule may be omitted and is then null; two Choices are equal only when all five values match.
    /// </summary>
    private sealed record Choice(string Key, string Label, string Note, string Finish, string? Rule = null);
    /// <summary>
    /// Callers passing only the six required strings get DefaultOn true and null Source, From and
    /// Now.
    /// </summary>
    private sealed record Proposal(string Key, string Group, string Label, string Warn, string Qual, string Text, string? Source = null, bool DefaultOn = true, string? From = null, string? Now = null);
}
