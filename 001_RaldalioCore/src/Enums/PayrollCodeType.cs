/*
 * Payroll code kinds, each carrying a Description attribute that holds its display text.
 */
using System.ComponentModel;

namespace Raldalio.Core.Enums;

public enum PayrollCodeType
{
    [Description("Not paid")]
    NotPaid = 0,

    [Description("Hours worked")]
    HoursWorked = 1,

    [Description("Leave")]
    Leave = 2
}
