namespace Raldalio.Core;

/// <summary>
/// Module codes for the <c>Permission.module</c> field (dot notation).
///
/// <see cref="All"/> and <see cref="Core"/> gather the codes as a flat set for
/// normalization and validation without repeating literals across services.
/// </summary>
public static class PermissionCategory
{
    public const string Auth = ModuleKeys.Permission.Auth;

    public const string Users = ModuleKeys.Permission.Users;

    public const string Clients = ModuleKeys.Permission.Clients;

    public const string Roster = ModuleKeys.Permission.Roster;

    public const string Documents = ModuleKeys.Permission.Documents;

    public const string Expenses = ModuleKeys.Permission.Expenses;

    public const string Services = ModuleKeys.Permission.Services;

    public const string Projects = ModuleKeys.Permission.Projects;

    /// <summary>
    /// Has no counterpart in ModuleKeys.Permission; this is its only definition.
    /// </summary>
    public const string WorkType = "worktype";

    public const string Payroll = ModuleKeys.Permission.Payroll;

    public const string Reports = ModuleKeys.Permission.Reports;

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so "Core.Auth" is not valid.
    /// </summary>
    public static bool IsValid(string module) => All.Contains(module);

    /// <summary>
    /// Payroll counts as core here even though it has no "core." prefix.
    /// </summary>
    public static bool IsCore(string module) => Core.Contains(module);

    /// <summary>
    /// Every valid module code.
    /// </summary>
    public static readonly HashSet<string> All = new()
    {
        Auth, Users, Clients, Roster, Documents, Expenses,
        Services, Projects, WorkType, Payroll, Reports
    };

    /// <summary>
    /// Core modules that every org always gets on the settings surface — the ones
    /// nothing else needs switched on.
    /// </summary>
    public static readonly HashSet<string> Core = new()
    {
        Auth, Users, Clients, Roster, Documents, Expenses, Payroll
    };
}
