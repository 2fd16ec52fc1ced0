using Raldalio.Core.Enums;

namespace Raldalio.Core.Payroll;

/// <summary>
/// A lightweight code used for both shift-type and service-type selection.
/// </summary>
public sealed record PayCode(int Id, string Name, string SalaryName, PayrollCodeType Type,
                                         bool CellPhoneAllowance, bool Mileage, bool Travel = false, bool Active = true);
