using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>A saved change request as the person reviewing it sees it — the form as
/// sent, against the record as it stands, with the stated bank account proved.</summary>
public sealed record FormChangeReviewDto(
    int RecordId,
    string TypeKey,
    string Person,
    List<FormChangeRowDto> Rows,
    FormChangeBankDto Bank,
    bool Applies,
    string? Note);

/// <summary>
/// One field of the form, with what the record holds against what was asked; Same is true when the
/// two match.
/// </summary>
public sealed record FormChangeRowDto(
    string Key,
    string Label,
    string? OnRecord,
    string? Asked,
    bool Same,
    string? Note,
    bool Warn,
    string? ProofField,
    bool CanTick,
    string? WhyNot,
    string? Sub = null);

/// <summary>
/// The bank check, with the person who checked it, when, and whether that was the viewer.
/// </summary>
public sealed record FormChangeBankDto(
    string? CheckedBy,
    DateTime? CheckedAt,
    bool CheckedByMe,
    bool CanCheck,
    string? ProofName);
