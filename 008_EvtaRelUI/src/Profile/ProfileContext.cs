using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>A funding fix reported upward, with the reverse-out and its movement.</summary>
public sealed record FundingFix(
    Raldalio.Application.DTOs.Funding.FundedAuthorisationDto Authorisation,
    Raldalio.Application.DTOs.Services.ServiceClaimListDto? Claim = null,
    Raldalio.Application.DTOs.Funding.FundingMovementDto? Reverse = null,
    AdjustmentMovement? Movement = null);

/// <summary>Which funding line has come forward.</summary>
public sealed record FundingSelectionInfo(
    int DocumentId, int LineId, bool AllowsClaims, string Pane,
    string Reading, Raldalio.Application.DTOs.Funding.FundedAuthorisationDto? Authorisation = null);
