using Raldalio.Core.Entities.Tenant.FormsEngine;
using Raldalio.Core.Forms;

namespace Raldalio.Core.Forms;

/// <summary>
/// Fixed keys for forms and levels that no tenant configures; each must stay unchanged to match
/// reports already kept.
/// </summary>
public static class LegacyForms
{
    /// <summary>
    /// The hazard report as its old content was taken out of the application.
    /// This is how it was set up for new tenants before forms were designed and
    /// published: the levels, and whether something is problem behaviour, were
    /// wired into the page. There is no model for any of it to be replaced with.
    /// </summary>
    public const string HazardReport = "hazard-report";

    /// <summary>
    /// Staff change of details as it was taken out of the application. What it
    /// was used for has moved to its own, system forms: change of personal
    /// information, and separately change of payroll information. A report that
    /// was submitted before keeps both what was asked back then and what was
    /// answered.
    /// </summary>
    public const string ChangeOfDetails = "change-of-details";

    /// <summary>
    /// The two levels of a report as they were recorded before levels could be
    /// configured in each tenant, taken out of the application with it. They
    /// were never part of a tenant's configuration, so there is nothing for one
    /// of these to be replaced with. A report that is still on either of them
    /// keeps that, and in either case it was not graded.
    /// </summary>
    public const string SeriousNotGraded = "legacy-serious";
    /// <summary>
    /// Read as "Non-serious · not graded" by LevelWord.
    /// </summary>
    public const string NonSeriousNotGraded = "legacy-nonserious";

    /// <summary>What is shown where no level was recorded.</summary>
    public const string NotRecorded = "Not recorded";

    /// <summary>
    /// What replaced a form that was taken out of the application, for someone
    /// choosing whether to take it away. <c>null</c> when nothing does.
    /// </summary>
    public static string? ReplacedBy(string? typeKey) => typeKey switch {
        ChangeOfDetails => "Replaced by Change of personal information and Change of payroll information",
        _ => null,
    };

    /// <summary>
    /// What a level reserved for records that predate configurable levels reads
    /// as. <c>null</c> for a level that was configured.
    /// </summary>
    public static string? LevelWord(string key) => key switch {
        SeriousNotGraded => "Serious · not graded",
        NonSeriousNotGraded => "Non-serious · not graded",
        _ => null,
    };
}
