namespace Raldalio.Core.Payroll;

/// <summary>What can change about a claim's rate between pay runs, in the order the service names them;
/// a late claim's kinds are indexes into <see cref="Flags"/>.</summary>
public static class PayChanges
{
    public static IReadOnlyList<string> Flags { get; } = ["Rate", "Hours", "Allowance"];
}
