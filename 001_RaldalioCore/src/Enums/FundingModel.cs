/*
 * Two funding models; Bulk is zero, so an unset value reads as Bulk.
 */
namespace Raldalio.Core.Enums;

public enum FundingModel
{
    Bulk = 0,
    Hours = 1
}
