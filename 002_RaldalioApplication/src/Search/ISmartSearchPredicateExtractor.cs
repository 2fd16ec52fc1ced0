namespace Raldalio.Application.Search;

/// <summary>
/// Lifts a typed query's residual free text into the structured predicates
/// the replay folder already filters on: an employee's name, and the block's own
/// controlled-vocabulary labels (role, team, region, district, ethnicity, disability,
/// language).
///
/// One seam, two homes. The local model lives in the Ollama adapter (which already
/// serves the help assistant and the typo suggester); the <b>deterministic</b>
/// dictionary match lives here in Application, which is the only place with the
/// controlled vocabulary and the employee list in hand. Nothing below Application
/// knows what a role or a team is, so the dictionary cannot live anywhere lower.
///
/// The seam exists because a model is slow, unreliable, and sometimes simply not
/// there: every caller must fall back to the text it searched with before, which is
/// exactly what <see cref="SearchPredicateExtraction.Fell"/> means.
/// </summary>
public interface ISmartSearchPredicateExtractor
{
    /// <summary>
    /// The residual text is whatever the typed query leaves once explicit filters are taken out; a
    /// result that fell back means the caller searches that text as before.
    /// </summary>
    Task<SearchPredicateExtraction> ExtractAsync(
        string residualText, CancellationToken cancellationToken = default);
}
