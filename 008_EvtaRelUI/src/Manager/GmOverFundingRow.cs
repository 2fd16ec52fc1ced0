using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Funding;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One outstanding over-funding request, projected for the Group Manager funding review
/// list: the source <see cref="FundingAuthorisationRowDto"/>, the person's name, a
/// percentage with its presentation line, the summary line, an overdue flag and the
/// expandable facts text.
/// </summary>
public sealed record GmOverFundingRow(
    FundingAuthorisationRowDto Source,
    string Name,
    int Percent,
    string PercentLine,
    string Line,
    bool Late,
    string Facts
);
