namespace Raldalio.Client.Import;

/// <summary>One service authorisation a client holds, as the claims utility matches invoices against.</summary>
/// <param name="DocumentId">The service_document a claim is set on.</param>
/// <param name="ServiceLineId">The service_line it belongs to.</param>
/// <param name="LineName">The service name, for the row to show.</param>
public sealed record ClaimAuthorisation(int DocumentId, int ServiceLineId, string LineName,
    DateTime Start, DateTime End)
{
    /// <summary>
    /// Both dates are always shown, even when they fall on the same day, unlike the row's Period.
    /// </summary>
    public string Label => $"{LineName} · {Start:d MMM yy} – {End:d MMM yy}";
}
