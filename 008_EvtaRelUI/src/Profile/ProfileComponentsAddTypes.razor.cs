/*
 * Immutable records carrying display data for profile cards; each row computes its badge and
 * button flags from its own fields, with no shared state.
 */
using System;
using System.Collections.Generic;

using Raldalio.Application.DTOs.MeetingPlaces;

namespace EvtaRel.UI.Profile;

// Row record types for the Profile page's Contact/Places/Teams cards.
public sealed record ContactPointRow(
    string TypeLabel,
    string BadgeLabel,
    string MetaExtra,
    string Value,
    bool IsEmail,
    bool IsReflected = false,
    string? Hint = null,
    string? OutlineBadge = null)
{
    public bool HasBadge => BadgeLabel?.Length > 0;
    public bool HasOutlineBadge => OutlineBadge?.Length > 0;
    /// <summary>
    /// Case-sensitive match: only a non-reflected row badged exactly "Primary" gets the accent
    /// edge.
    /// </summary>
    public bool HasAccentEdge => BadgeLabel == "Primary" && !IsReflected;
    public bool HasHint => Hint?.Length > 0;
    public bool CanSetPrimary => BadgeLabel != "Primary" && !IsReflected;
}

public sealed record PlaceRow(
    int Id,
    string TypeLabel,
    bool IsPrimary,
    bool IsShared,
    string MetaExtra,
    string Address)
{
    /// <summary>
    /// Empty by default, so Codes can be enumerated without a null check.
    /// </summary>
    public IReadOnlyList<MeetingPlaceAccessCodeDto> Codes { get; init; } = Array.Empty<MeetingPlaceAccessCodeDto>();
    public bool CodesLocked { get; init; }
    /// <summary>
    /// Shared places can be neither made primary nor edited.
    /// </summary>
    public bool CanSetPrimary => !IsPrimary && !IsShared;
    public bool CanEdit => !IsShared;
    /// <summary>
    /// Id 7 yields "place:7".
    /// </summary>
    public string EditScope => $"place:{Id}";
}

public sealed record TeamRow(
    string Meta,
    string Name,
    bool IsPrimary = false);

public sealed record ContactFact(
    string Label,
    string Value);
