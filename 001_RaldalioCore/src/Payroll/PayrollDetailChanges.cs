using System;
using System.Collections.Generic;
using Raldalio.Core.Audit;

namespace Raldalio.Core.Payroll;

/// <summary>
/// The changes to payroll details: the IRD number, the tax code, what the pay runs on, whether the phone plan is paid, the bank account and KiwiSaver.
/// <para>
/// A change sits until somebody enters it in PaySauce and ticks it here.
/// </para>
/// </summary>
public static class PayrollDetailChanges
{
    /// <summary>How far back the screen reaches when its date is left empty or unreadable.</summary>
    public const int DefaultDays = 31;

    /// <summary>How far back it may go, so one typed date does not scroll the audit until the end of time.</summary>
    public const int LongestDays = 366;

    /// <summary>How recently somebody may have started for a tax code or KiwiSaver first value to read as a new starter's rather than a change.</summary>
    public const int NewStarterDays = 28;

    /// <summary>What a change made on the profile shows: there is no proof behind it.</summary>
    public const string NoProofOnProfile = "No proof attached: changed on the profile";

    /// <summary>What a change made through a form shows when no proof came with it.</summary>
    public const string NoProofOnForm = "No proof attached";

    /// <summary>What a detail that needs no proof shows.</summary>
    public const string ProofNotNeeded = "Not needed";

    /// <summary>Where a change was made, when it was made on the profile.</summary>
    public const string ByProfile = "Profile";

    /// <summary>What a change shows in place of who made it when that is hidden.</summary>
    public const string Hidden = "Hidden";

    /// <summary>The payroll details, named once: the audit names a change by these keys.</summary>
    public static readonly IReadOnlyList<string> Fields =
    [
        "IRDNumber",
        "TaxCode",
        "PayBasis",
        "OnPhonePlan",
        "BankAccountNumber",
        "BankAccountName",
        "KiwiSaverStatus",
        "KiwiSaverContributionRate",
    ];

    /// <summary>What to call a changed detail, from the profile's field map so it is the word the profile shows.</summary>
    public static string Label(string property) => ProfileFieldMap.For(property).Label;

    /// <summary>Whether a detail is part of the bank account.</summary>
    public static bool IsBank(string property) => property is "BankAccountNumber" or "BankAccountName";

    /// <summary>How far back to read: the asked date, never later than today, never more than a year back.</summary>
    public static DateTime Since(DateTime? asked, DateTime today)
    {
        // An empty date falls back to 31 days before today, so the screen always has a window.
        if (asked?.Date is not { } day) return today.AddDays(-DefaultDays);
        // The asked day is clamped: a future day becomes today and anything older than 366 days
        // back becomes exactly that limit, e.g. with today 1 March, 1 April gives 1 March.
        return day > today ? today : day < today.AddDays(-LongestDays) ? today.AddDays(-LongestDays) : day;
    }

    /// <summary>Whether a first value was set within <see cref="NewStarterDays"/> of the person starting, so it reads as a new starter stating what is true rather than a change.</summary>
    public static bool IsNewStartersFirst(bool firstValue, DateTime? started, DateTime changedOn) =>
        firstValue && started is { } personalStart && personalStart.Date >= changedOn.Date.AddDays(-NewStarterDays);

    /// <summary>The proof each detail is recognised by: its key in the form's answers and the word shown beside it. Null for a detail with no proof behind it.</summary>
    public static (string Question, string Name)? ProofOf(string property) => property switch
    {
        "TaxCode" => ("ir330", "IR330"),
        "KiwiSaverStatus" or "KiwiSaverContributionRate" => ("ks2", "KS2"),
        "BankAccountNumber" or "BankAccountName" => ("proof", "Proof of account"),
        "IRDNumber" => ("irdletter", "IRD letter"),
        _ => null,
    };

    /// <summary>What a change's proof shows, and whether it has none: a change made on the profile has none; one from a form names its proof when <c>inItsQuestion</c> counts one, says it is on the form when <c>onTheForm</c> counts a file, and otherwise has none. A detail that needs no proof says so.</summary>
    public static (string Text, bool AbsentOnAll) Proof(string property, bool fromForm,
        int inItsQuestion, int onTheForm) =>
        ProofOf(property) is (_, var name)
            ? !fromForm ? (NoProofOnProfile, true)
            : inItsQuestion > 0 ? (name + " attached", false)
            : onTheForm > 0 ? ("On the form", false)
            : (NoProofOnForm, true)
            : (ProofNotNeeded, false);
}
