/*
 * Invoicing kinds; None is zero, so an unset value reads as None.
 */
namespace Raldalio.Core.Enums;

public enum InvoicingType
{
    None = 0,
    FFS = 1,
    BulkFunding = 2,
    Private = 3,
    EGL = 4
}
