using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One hazard assessment, one person (PersonHazardSettings.cs — the old app read the same record from two
/// forms). Only the person's own current version is ever shown or saved; a document only ever saves over that same
/// row, so always an existing one, never a new one.
/// </summary>
public interface IHazardAssessmentService
{
    /// <summary>
    /// The current version, read those records' own way — open to anyone who opens it (Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).C7600
    /// Function :GetLatestHazardSummary(...)/ :FlagHazardSummaryAsOfYesterday(...)). Null where no current version
    /// exists — the old app branched straight to "Create Form"/"Create a Hazard Analysis", the same request the
    /// LivingArrangements modal makes when nothing is on file, so null takes the caller to the form
    /// rather than to a not-yet-recorded judgement.
    /// <paramref name="canChange"/> is the one thing a "Today Only" choice can change — which buttons show. Null where
    /// nothing is on file, so a person who isn't verified is taken to request the form all the same.
    /// Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).C7500 Function :hazardGetStatus(vID), Public_PERSON_CON(pscC,pscN,pscG,pscA).QHAZCX_2021
    /// Function :GetResultSet(v1)
    /// </summary>
    Task<HazardAssessmentDto?> GetAsync(int clientId, bool canChange, CancellationToken cancellationToken = default);

    /// <summary>
    /// The Living Arrangements modal's read: one screen, never a chain —
    /// unlike <see cref="GetAsync"/>, which expects <paramref name="clientId"/> to be the person themself.
    /// </summary>
    Task<HazardCellDto?> GetCellAsync(int clientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// One assessment, written where nothing exists yet and over its own existing row where something does. The
    /// result carries the imported columns the caller is asked to surface (never silently — see
    /// <see cref="HazardWriteResultDto.OutcomeMessage"/>) and, where the save itself happened but the follow-up
    /// alert emails couldn't go out, the names of the people it couldn't reach.
    /// </summary>
    Task<HazardWriteResultDto> SaveAsync(int clientId, SaveHazardAssessmentRequest request, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the person's own hazard flag (Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).QHAZCX_2022/2025 Function :Put(...) — its literal three
    /// values off the radio idCX, the same cell the form above confirms "as of today on completion").
    /// </summary>
    Task<HazardWriteResultDto> ConfirmAsync(int clientId, int viewerId, CancellationToken cancellationToken = default);
}
