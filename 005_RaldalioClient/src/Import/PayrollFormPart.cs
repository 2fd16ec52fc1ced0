namespace Raldalio.Client.Import;

/// <summary>The parts of a new staff member's payroll form that are read.</summary>
public enum PayrollFormPart
{
    Values,
    Tax,
    Bank,
}
