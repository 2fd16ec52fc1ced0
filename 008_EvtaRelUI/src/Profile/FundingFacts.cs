using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.Common;
using Raldalio.Application.DTOs.Services;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile;

/// <summary>
/// What the funding form shows about one service-document line, derived
/// from the line's stated commencement and departure at a reference date —
/// the service dates are the client's agreed period, independent of how
/// billing lines up under them.
/// </summary>
/// <param name="Line">The document line number, as <c>#3</c>.</param>
/// <param name="Code">The code's short name, raw token as the fallback.</param>
/// <param name="Period">The period kind and stated dates, as
/// <c>Level 2.3 · 22 Aug 2022 – open-ended</c>.</param>
/// <param name="DocLine">Document and line together, as <c>Doc 1077 · #3</c> —
/// every chip shows it so a card reads the same in a crowd.</param>
/// <param name="Summary">The budget state — the legacy summary chip's words.</param>
/// <param name="State">Past/Open/Upcoming — the document page's vocabulary.</param>
/// <param name="IsEarlier">Tone for a past period, as the document page has
/// it — <see cref="State"/> alone would be progress-ringed green, but a
/// concluded period is history.</param>
/// <param name="AllowsClaims">Whether the line's code allows NDIA payment
/// claims — carried for the no-active-period banner, since a claims-allowed
/// funding period is exactly where claiming happens.</param>
/// <param name="EndDate">The line's stated departure — carried for the
/// periods card's ends-soon marker.</param>
/// <param name="Document">The parent service document — the doc chip actions
/// (Rename agreement, Delete document) act on the document, not the line.</param>
/// <param name="StartDate">The line's stated commencement — with
/// <see cref="EndDate"/> the period's calendar-month span, and whether this
/// period is the client's current funding, a timeline window.</param>
public sealed record FundingDocChip(
    int DocumentId, int LineId, string Line, string Code, string Period, string DocLine,
    string? Summary, string State, bool IsEarlier, bool AllowsClaims, DateTime EndDate,
    ServiceDocumentListDto? Document = null,
    DateTime StartDate = default);

/// <summary>
/// The funding screen's at-a-glance strip: chips for the client's funding
/// periods, the current periods with their heading word, and the ended ones.
/// </summary>
public sealed record FundingBar(
    IReadOnlyList<ServiceBarChip> Chips,
    IReadOnlyList<ServiceBarItem> Periods,
    string? PeriodsWord,
    bool ShowBack,
    IReadOnlyList<ServiceBarItem> Ended);

/// <summary>
/// One label/value pair in a card's fact strip (the participant card's
/// Started · Growth mode · Organisation). <paramref name="Tone"/> styles
/// the value, never the label — <c>negative</c> for a permanent impairment.
/// </summary>
public sealed record FundingFact(string Label, string Value, string? Tone = null);
