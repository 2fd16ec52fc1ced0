using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Help;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Maps a record window's kind to its screen name and window segment.
/// </summary>
public static class RecordWindowScreens
{
    /// <summary>Screen name and window segment for a handle. A kind that is
    /// not known here is named "Record window".</summary>
    public static (string Title, string Kind) For(RecordHandle handle) => handle.Record switch
    {
        ClaimPanel => ("Funding · Claim window", "/window/claim"),
        ContractorPanel => ("Funding · Contractor window", "/window/contractor"),
        PaymentPanel => ("Funding · Payment information window", "/window/payee"),
        InvoiceWindowRecord => ("Funding · Invoice window", "/window/invoice"),
        NoteWindowRecord => ("Profile · Note window", "/window/note"),
        JournalReviewWindowRecord => ("Journal review window", "/window/journal-review"),
        ProfileEditWindowRecord => ("Profile · Slideout window", "/window/profile-form"),
        FileWindowRecord => ("File window", "/window/file"),
        FeedCardWindowRecord => ("Caseload · Card window", "/window/" + Safe(handle.Kind)),
        WorkflowWindowRecord w => CentreOf(w.Flow.GetType()) is { } centre
            ? (centre + " · Slideout window", "/window/workflow/" + w.Flow.GetType().Name)
            : ("Slideout window", "/window/workflow/" + w.Flow.GetType().Name),
        _ => ("Record window", "/window/" + Safe(handle.Kind))
    };

    /// <summary>Whether a window of this handle's kind offers feedback. A
    /// help window does not.</summary>
    public static bool OffersFeedback(RecordHandle handle) => handle.Record is not HelpWindowRecord;

    /// <summary>The navigation centre a type lives under. It is read from the
    /// first namespace segment below the UI assembly's root. The result is
    /// null for a namespace outside it or one not listed here.</summary>
    public static string? CentreOf(Type flow)
    {
        var space = flow.Namespace;
        // The trailing dot keeps a namespace like "EvtaRel.UIx" from matching.
        if (space is null || !space.StartsWith("EvtaRel.UI.", StringComparison.Ordinal))
            return null;
        // Only the first segment counts, so "EvtaRel.UI.Funding.Claims" maps to "Funding".
        return space["EvtaRel.UI.".Length..].Split('.')[0] switch
        {
            "Teams" => "Teams",
            "Admin" => "Admin",
            "Forms" => "Forms",
            "Funding" => "Funding",
            "Payroll" => "Payroll",
            "Payments" => "Payments",
            "Profile" => "Profile",
            "ToDoList" => "ToDoList",
            "Roster" => "Roster",
            _ => null
        };
    }

    /// <summary>
    /// Route-safe version of the handle's window kind. Only ASCII letters,
    /// digits and hyphens are kept.
    /// </summary>
    private static string Safe(string kind) => new(kind.Where(c => char.IsAsciiLetterOrDigit(c) || c == '-').ToArray());
}
