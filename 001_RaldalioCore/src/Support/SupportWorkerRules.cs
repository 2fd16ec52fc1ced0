using Raldalio.Core.Enums;

namespace Raldalio.Core.Support;

/// <summary>Who among the payees is a support worker paid in their own name.</summary>
public static class SupportWorkerRules
{
    /// <summary>
    /// A person paid directly is a support worker working as a contractor, whose tax can be split
    /// to IRD; a company or a payroll bureau is not one.
    /// </summary>
    public static bool IsSupportWorker(this PayeeKind? kind) => kind == PayeeKind.Person;
}
