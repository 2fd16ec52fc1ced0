using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>Maps the profile's action scopes to the kind of record they touched, in the carers' language.</summary>
public static class ProfileScopeRecord
{
    /// <summary>
    /// Both this scope and the part after its first hyphen, "authorisation", map to a funding
    /// document.
    /// </summary>
    private const string DeleteDocument = "delete-authorisation";

    private static readonly System.Collections.Generic.Dictionary<string, string> Kinds = new(System.StringComparer.Ordinal)
    {
        ["place"] = "Place",
        ["archive-place"] = "Place",
        ["contact"] = "Contact",
        ["remove-contact"] = "Contact",
        ["delete-credential"] = "Credential",
        ["paperwork"] = "Paperwork file",
        ["disability"] = "Disability",
        ["condition"] = "Health condition",
        ["mental"] = "Mental health entry",
        ["allergy"] = "Allergy",
        ["alert"] = "Alert",
        ["deletealert"] = "Alert",
        ["note"] = "Note",
        ["deletenote"] = "Note",
        ["journal"] = "Journal",
        ["document"] = "Document",
        ["deletedocument"] = "Document",
        ["serviceline"] = "Service line",
        ["addauthorisation"] = "Service line",
        ["addexit"] = "Service line",
        ["addexitnotice"] = "Service line",
        ["delete-line"] = "Service line",
        ["addhold"] = "Service line",
        ["resumeline"] = "Service line",
        ["newreferral"] = "Service line",
        ["addplanned"] = "Service line",
        ["purchase"] = "Service line",
        ["rates"] = "Service line",
        ["addadminpct"] = "Service line",
        [DeleteDocument[(DeleteDocument.IndexOf('-') + 1)..]] = "Funding document",
        [DeleteDocument] = "Funding document",
        ["addclaim"] = "Funding document",
        ["approveexit"] = "Funding document",
        ["editexit"] = "Funding document",
        ["withdrawexit"] = "Funding document",
        ["withdrawnotice"] = "Funding document",
        ["declineexit"] = "Funding document",
        ["claim"] = "Claim",
        ["deleteclaim"] = "Claim",
        ["addcredit"] = "Claim",
        ["payment"] = "Payment information",
        ["archivepayment"] = "Payment information",
        ["planned"] = "Planned purchase",
        ["consent"] = "Consent",
        ["withdrawconsent"] = "Consent",
        ["nottobesent"] = "Not to be sent rule",
        ["endnottobesent"] = "Not to be sent rule",
        ["taxiaccount"] = "Taxi account",
        ["archivetaxiaccount"] = "Taxi account",
        ["taxibooking"] = "Taxi booking",
        ["canceltaxibooking"] = "Taxi booking",
    };

    /// <summary>Names the record a scope touched, as the carer reads it - <c>null</c> when it names none.</summary>
    public static EvtaRel.UI.Services.Diagnostics.OpenRecord? Of(string scope)
    {
        if (string.IsNullOrWhiteSpace(scope)) { return null; }

        // A saved view's scope carries its own prefix.
        var at = scope.StartsWith("view:", StringComparison.Ordinal) ? scope["view:".Length..] : scope;

        var colon = at.IndexOf(':');
        // A scope with no colon, or one starting with a colon, names no kind and so no record.
        if (colon <= 0) { return null; }

        var what = at[..colon];
        // The id keeps any later colons; Saved then refuses it unless a special case below has
        // taken its own part.
        var id = at[(colon + 1)..];

        // A goal is saved through the journal scope.
        if (what == "journal" && id.StartsWith("goal:", StringComparison.Ordinal)) { return Saved("Goal", id["goal:".Length..]); }

        // An admin percentage is named by the second part of its id.
        if (what == "deleteadminpct" && id.Split(':') is [_, var remittance] && remittance.Length != 0) { return Saved("Admin percentage", remittance); }

        string kind;

        // A "remove-" prefix falls back to the bare kind, so "remove-note" reads as a note
        // although only some remove scopes are listed.
        if (what.StartsWith("remove-", StringComparison.Ordinal) && Kinds.TryGetValue(what["remove-".Length..], out kind))
        {
            return Saved(kind, id);
        }

        if (!Kinds.TryGetValue(what, out kind)) { return null; }

        return Saved(kind, id);
    }

    // An empty id, a new record's id or a compound id names no record.
    private static EvtaRel.UI.Services.Diagnostics.OpenRecord? Saved(string kind, string id) =>
        id.Length is not 0 && id != "new" && !id.Contains(':') ? new(kind, id) : null;
}
