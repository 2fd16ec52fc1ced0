namespace Raldalio.Client.Import;

/// <summary>
/// The deterministic part of creating a client from a service authorisation file: everything
/// the Create client page decides from the file alone, with no container and no database
/// context, so it can be unit tested.
/// </summary>
public static class CreateClientPageRules
{
    /// <summary>The identity fields the printed file does not contain, in the order the page
    /// shows them.</summary>
    public static readonly string[] NotOnThePage = { "Email", "Title", "Gender" };

    /// <summary>Printed name → the First/Last pair, the way the record holds it.
    /// <para>The last word goes onto <c>Last</c> and everything before it onto <c>First</c>.
    /// A single word is not split and becomes <c>Last</c> on its own.</para></summary>
    public static SplitName Split(string printed)
    {
        // Null reads as empty, so a missing name gives two empty parts and no split rather than
        // throwing.
        var full = (printed ?? string.Empty).Trim();
        if (full.Length == 0) return new(string.Empty, string.Empty, false);
        // Only a space counts as a word break; a tab or a non-breaking space inside the name stays
        // part of a word.
        var cut = full.LastIndexOf(' ');
        // A cut at 0 cannot happen after the trim, so this only catches a single word: "Tane"
        // gives First "" and Last "Tane", WasSplit false.
        if (cut < 1) return new(string.Empty, full, false);
        // The inner Trims soak up runs of spaces: "Mary  Ann  Smith" gives First "Mary  Ann" and
        // Last "Smith".
        return new(full[..cut].Trim(), full[(cut + 1)..].Trim(), true);
    }

    /// <summary>What the page shows after a name it had to split, so the hand correction is a
    /// decision rather than a discovery.</summary>
    public static string SplitTag(string printed) =>
        "From the file — the last word of " + (printed ?? string.Empty).Trim() + ". Check it.";

    /// <summary>The page from the file alone — the creating branch, where there are no existing
    /// service lines or documents. Each line that will be created says so.</summary>
    public static List<PageService> Resolve(ServiceAuthorisationImportPreview preview)
    {
        // With no existing lines, documents or lookups passed in, every service resolves as new,
        // which is what this branch means.
        var services = AuthorisationPageRules.Resolve(preview, [], _ => [], null);
        foreach (var service in services)
        {
            // Only services still on the default outcome get the creating note; any outcome
            // already set keeps its own wording.
            if (service.Outcome != default) continue;
            var type = service.ServiceTypeName ?? service.Name;
            service.OutcomeNote = service.Start is { } start
                ? $"Creates a {type} line, Current from {AuthorisationPageRules.Long(start)}, with this service authorisation on it."
                : "Creates a " + type + " line with this service authorisation on it.";
        }
        return services;
    }

    /// <summary>The body under the heading — what was read and where it came from, in one line.</summary>
    public static string FileSummary(ServiceAuthorisationPdf page, int identityFields, int serviceCount)
    {
        // Each part is appended only when the file supplied it, so a sparse file still gives one
        // readable sentence.
        var sb = new System.Text.StringBuilder("Read cleanly. Service authorisation");
        if (page.PurchaseOrderNumber is { Length: > 0 } p) sb.Append($", purchase order {p}");
        if (page.IssuedDate is { } d) sb.Append($", dated {AuthorisationPageRules.Long(d)}");
        if (page.ClientName is { Length: > 0 } n) sb.Append($", for {n.Trim()}");
        if (page.Nhi is { Length: > 0 } h) sb.Append($" (NHI {h})");
        // This sentence is fixed: the summary is only meant for the creating branch, after the NHI
        // lookup found no holder.
        sb.Append(". No client holds that NHI, so this is a new record. ");
        var fs = identityFields == 1 ? "1 identity field" : $"{identityFields} identity fields";
        var ss = serviceCount == 1 ? "1 service" : $"{serviceCount} services";
        sb.Append(fs).Append(" and ").Append(ss).Append(" are filled in below. ");
        sb.Append("Check them against the file before you create.");
        return sb.ToString();
    }

    /// <summary>The line under the identity fields naming what the file cannot supply.</summary>
    public static string NotInFileLine(IReadOnlyList<string>? missing = null)
    {
        // An empty list is treated like null and falls back to the standard three fields, so the
        // line never reads "Not in the file: ."
        var names = missing is { Count: > 0 } ? missing : NotOnThePage;
        // Three names read "Email, Title and Gender"; two read "A and B"; one stands alone.
        var list = names.Count == 1 ? names[0]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
        return "Not in the file: " + list + ". Left empty.";
    }

    /// <summary>The count shown beside the services heading.</summary>
    public static string ServiceCountLabel(int count) => count == 1 ? "1 on the page" : count + " on the page";

    /// <summary>Body for the unreadable case, whatever the parser said and including when it
    /// said nothing at all.</summary>
    public static string UnreadableBody(string? reason)
    {
        // The parser's reason loses its trailing full stop so the joined text does not read ".,".
        var prefix = reason is { Length: > 0 }
            ? reason.Trim().TrimEnd('.') + ", so nothing was filled in. "
            : "Could not be read. The layout does not match a NASC service authorisation, so nothing was filled in. ";
        return prefix + "Fill the form in by hand — the file is not kept, because there is no record yet to attach it to.";
    }

    /// <summary>Title for the notice shown when the NHI already belongs to a client.</summary>
    public static string DuplicateTitle(string nhi) => (nhi ?? string.Empty).Trim() + " already belongs to a client record";

    /// <summary>Body for the duplicate stop, naming the existing client where the name is known.</summary>
    public static string DuplicateBody(string clientName, string? detail = null)
    {
        // clientName is trimmed without a null guard, unlike the other methods here.
        var n = clientName.Trim();
        var who = n.Length > 0 ? n : "A client record";
        var whose = n.Length > 0 ? "their" : "that";
        var sb = new System.Text.StringBuilder(who);
        if (detail is { Length: > 0 }) sb.Append(", ").Append(detail.Trim());
        sb.Append(". Nothing here was filled in and no record was created. Open ").Append(whose)
          .Append(" record and drop this file on Services — Add service authorisation takes the whole page.");
        return sb.ToString();
    }

    /// <summary>The Open button's own label, naming the existing client where the name is known.</summary>
    public static string DuplicateOpenLabel(string clientName)
    {
        var n = clientName.Trim();
        return n is { Length: > 0 } ? "Open " + n : "Open the record";
    }

    /// <summary>The note under the page saying what one press of Create will make, and which
    /// services are left out because they are not ready.</summary>
    public static string FootNote(IReadOnlyList<PageService> services)
    {
        var ready = services.Count(s => s.IsReady);
        // Held-back numbers are 1-based, matching how the page counts services: Index 0 is shown
        // as Service 1.
        var heldBack = services.Where(s => !s.IsReady).Select(s => s.Index + 1).ToList();
        // The client is still made when no service is ready, so the note says so rather than
        // reading as a failure.
        if (ready == 0)
            return "Creates the client alone. Nothing on the page is ready, so no service line is created — the client is still created and the services can be added from their record.";

        // One service line and one authorisation are made per ready service, so the same count is
        // used for both.
        var sb = new System.Text.StringBuilder(
            $"Creates the client, {ready} service {(ready == 1 ? "line" : "lines")} and {ready} {(ready == 1 ? "service authorisation" : "service authorisations")} on one press.");
        if (heldBack.Count > 0)
        {
            sb.Append(heldBack.Count == 1
                ? $" Service {heldBack[0]} is left out until its code is on a service type;"
                : " Services " + string.Join(" and ", heldBack) + " are left out until their codes are on a service type;");
            sb.Append(" nothing else is held up by it.");
        }
        sb.Append(" The file attaches to each service authorisation it fills.");
        return sb.ToString();
    }

    /// <summary>A printed name split into its First and Last parts, and whether a split was made.</summary>
    public readonly record struct SplitName(string First, string Last, bool WasSplit);

    /// <summary>NHI shape: three letters (no I or O), two digits, then either two digits or two
    /// letters (no I or O).</summary>
    public const string NhiPattern = @"^[A-HJ-NP-Z]{3}[0-9]{2}(?:[0-9]{2}|[A-HJ-NP-Z]{2})$";
}
