/*
 * Immutable records that carry form data: id-and-name lookup entries (some ranked), a draft-save
 * payload, and a form-type creation request with an optional new survey.
 */
using Raldalio.Core.Forms;
namespace Raldalio.Application.DTOs.Forms;
public sealed record FormPropertyKindDto(int Id, string Name);
public sealed record FormPositionDto(int Id, string Name, int Rank);
public sealed record FormTierDto(int Id, string Name, int Rank, bool StandsForBand = false);
public sealed record FormTypeRefDto(string Key, string Name);
public sealed record SaveFormDraftRequest(FormDefinitionBody Body, string Name);
/// <summary>
/// Only Name is required; omitted options default to null, or false for Practice.
/// </summary>
public sealed record CreateFormTypeRequest(string Name, NewSurveyRequest? Survey = null, string? CopyOf = null, FormClientRule? Client = null, string? StartingDesign = null, bool Practice = false);
public sealed record NewSurveyRequest(SurveyAudience To, SurveyPrivacy Privacy);
