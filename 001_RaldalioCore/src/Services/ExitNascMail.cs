using Raldalio.Core.Enums;

namespace Raldalio.Core.Services;

/// <summary>
/// What the exit notice to the NASC says: the subject, the body, the recipients and whether it is sent at all.
/// </summary>
public static class ExitNascMail
{
    /// <summary>
    /// Whether the NASC is sent a notice for an exit with this reason: not for a transfer or a line added in error. An
    /// unrecorded reason is sent.
    /// </summary>
    public static bool IsSent(ReasonForExit? reason) =>
        reason is not (ReasonForExit.TransferringService or ReasonForExit.AddedInError);

    /// <summary>
    /// Who the exit notice goes to: the NASC address, with the line's address copied on it unless it is the same one, or the
    /// line's address alone when the NASC has none. Both are read through <see cref="MailRecipients"/>.
    /// </summary>
    /// <returns>The address the notice is sent to, then the address copied on it.</returns>
    public static (string To, string CopyTo) Recipients(string? nascEmail, string? lineEmail)
    {
        var nasc = Tidy(nascEmail);
        var line = Tidy(lineEmail);
        // With no NASC address the line's address becomes the recipient and nothing is copied;
        // both empty gives an empty recipient.
        if (nasc.Length == 0) return (line, string.Empty);
        // The copy is dropped when it matches the NASC address ignoring case, so the same mailbox
        // is not sent the notice twice.
        return (nasc, line.Length > 0 && !line.Equals(nasc, StringComparison.OrdinalIgnoreCase) ? line : string.Empty);
    }

    /// <summary>One stored field as the addresses put on the mail: the addresses read from it, or, where it cannot be read,
    /// the trimmed text as it is.</summary>
    private static string Tidy(string? stored)
    {
        var parsed = MailRecipients.Parse(stored);
        // A field that cannot be read as addresses, or reads as none, is passed on trimmed as
        // stored rather than dropped, so an address with a typo still shows on the mail.
        return parsed.Unreadable is null && parsed.Addresses is { Count: > 0 } ? string.Join(", ", parsed.Addresses) : stored?.Trim() ?? string.Empty;
    }

    /// <summary>The subject line: the client's identifier, or their name where no identifier is on file.</summary>
    public static string Subject(string? clientCode, string clientName) =>
        $"Service Exit - {(clientCode is { Length: > 0 } ? clientCode : clientName)}";

    /// <summary>The reason of exit in plain words, rendered the way the recipient reads it rather than the way it is stored.</summary>
    public static string ReasonText(ReasonForExit? reason) => reason switch
    {
        ReasonForExit.OutcomesAchieved => "Outcomes Achieved",
        ReasonForExit.MovedOutOfRegion => "Moved out of Region",
        ReasonForExit.NotEngaging => "Not Engaging",
        ReasonForExit.ServiceNoLongerMeetsTheNeeds => "Service no longer meets the needs",
        ReasonForExit.ChangeOfProviders => "Change of Providers",
        ReasonForExit.NotHappyWithService => "Not Happy With Service",
        ReasonForExit.ClientDeath => "Client Death",
        ReasonForExit.NotTheRightService => "Not The Right Service",
        ReasonForExit.CancelledByClient => "Cancelled by client",
        ReasonForExit.TransferringService => "Transferring Service",
        ReasonForExit.AddedInError => "Added in error",
        _ => "Not recorded"
    };

    /// <summary>
    /// The plain-text body of the exit notice: the client, the service type, the exit date, the reason, the comments where
    /// there are any, the service manager to ask, the organisation where one is named, and the confidentiality notice.
    /// </summary>
    public static string Body(string clientName, string serviceTypeCode, DateTime exitDate, ReasonForExit? reason,
        string? comments, string? serviceManagerName, string? organisationName)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{clientName} has exited the {serviceTypeCode} service.");
        sb.AppendLine();
        sb.AppendLine($"Exit Date: {exitDate.ToString("dddd, d MMMM yyyy", NzCulture.Nz)}");

        string first;
        string t = ReasonText(reason);
        sb.AppendLine($"Reason for exit: {t}");

        // Blank or whitespace-only comments leave the Comments block out entirely.
        first = comments?.Trim() ?? "";
        if (first.Length > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Comments:");
            sb.AppendLine(first);
        }
        sb.AppendLine();

        // Only null or empty falls back to the generic wording; a name of spaces is used as given.
        var managerName = serviceManagerName is { Length: > 0 } ? serviceManagerName : "your Service Manager";
        sb.AppendLine($"If you have any queries, please contact {managerName}.");

        sb.AppendLine();
        sb.AppendLine("Regards");
        sb.AppendLine("Administration Team");

        var organisation = organisationName?.Trim();
        // The organisation name is written in capitals under the sign-off, and left out when blank
        // after trimming.
        if (organisation is { Length: > 0 }) sb.AppendLine(organisation.ToUpperInvariant());

        sb.AppendLine();
        sb.AppendLine();
        sb.Append("This communication is confidential and may contain privileged material. If you are not the intended recipient you must not use, disclose, copy or retain it. If you have received this email in error, please immediately notify us by return email and delete the emails and destroy any hard copies.");
        return sb.ToString();
    }
}
