/*
 * Immutable records for stored agreement data: sections with type, sort order, text and print
 * options, and goals with their statement and text fields.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// If omitted, DomainId and PrintFields are null and PageBreakBefore is false.
/// </summary>
public sealed record StoredSection(
    SaSectionType Type,
    int SortOrder,
    string Title,
    string SubHeading,
    string Content,
    int? DomainId = null,
    string PrintFields = null,
    bool PageBreakBefore = false);

/// <summary>
/// GroupType and GoalNumber are nullable but must be passed; DomainId and Closing default to null.
/// </summary>
public sealed record StoredGoal(
    int GoalId,
    int? GroupType,
    int? GoalNumber,
    string Statement,
    string Starting,
    string WhatStaffDo,
    string Safeguards,
    int? DomainId = null,
    string Closing = null);
