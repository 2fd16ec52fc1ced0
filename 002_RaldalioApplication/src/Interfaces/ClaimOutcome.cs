/*
 * Five outcomes of a claim attempt, where Claimed is zero and so the default.
 */
namespace Raldalio.Application.Interfaces;

public enum ClaimOutcome
{
    Claimed,
    NotFound,
    Expired,
    ClaimedByAnother,
    Refused
}
