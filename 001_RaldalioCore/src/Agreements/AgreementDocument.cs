/*
 * Immutable records for an assembled agreement: identifying strings, title fields, clauses, about
 * entries, goal groups, loose items, a signing intro and an optional list of parts.
 */
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// With only Kind given, a part gets Index 0, Count 1, no heading and no break before it.
/// </summary>
public sealed record AgreementPart(
    AgreementPartKind Kind,
    int Index = 0,
    int Count = 1,
    string Heading = null,
    bool BreakBefore = false);

/// <summary>
/// Parts is null unless supplied, and value equality compares each list by reference, not by its
/// items.
/// </summary>
public sealed record AgreementDocument(
    string Provider,
    string Service,
    string AgreementType,
    IReadOnlyList<AgreementTitleField> Title,
    IReadOnlyList<AgreementClause> Clauses,
    IReadOnlyList<AgreementAbout> About,
    IReadOnlyList<AgreementGoalBlock> Groups,
    IReadOnlyList<AgreementLoose> Other,
    string SignIntro,
    IReadOnlyList<AgreementPart> Parts = null);
