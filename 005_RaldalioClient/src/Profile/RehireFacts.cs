using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Client.Profile;

/// <summary>
/// The sentences the human resources tab shows about one staff record: who asked for a rehire and
/// when, who confirmed it, what credentials are on file and which have expired, and how many
/// documents there are.
/// </summary>
public static class RehireFacts
{
    /// <summary>"Requested by [name] on 14 August." Requests from the old app have no requester
    /// recorded, and that is said instead.</summary>
    public static string RequestedLine(LifecycleFactsDto f)
        => f.RequestedBy is { Length: > 0 } who && f.RequestedAt is { } requested
            ? $"Requested by {who} on {Instant(requested, "d MMMM")}."
            : f.RequestedAt is { } at ? $"Requested on {Instant(at, "d MMMM")}."
            : "The request came from the old app, which does not record who raised it.";

    public static string ConfirmedLine(LifecycleFactsDto f)
        => f.ConfirmedAt is not { } at
            ? "Not recorded"
            : string.Join(" · ", new[] { f.ConfirmedBy, f.ConfirmedByRole, Instant(at, "d MMMM yyyy") }
                .Where(p => !string.IsNullOrWhiteSpace(p)));

    /// <summary>What is on file, said rather than tinted, or nothing when recruitment is not
    /// this account's to see.</summary>
    public static string CredentialsLine(StaffDetailsDto? s, bool hrVisible, DateTime today)
    {
        if (!hrVisible)
        {
            return "Held on the Human resources record";
        }
        if (s is null)
        {
            return "None on file";
        }

        var on = 0;
        var lapsed = new List<string>();
        var day = today.Date;

        // A date at or before 1900 counts as unset, so a placeholder visa date neither puts it on
        // file nor marks it expired.
        if (Real(s.VisaExpiry) is { } visa)
        {
            on++;
            // Compared by calendar day only: a credential expiring today is still current.
            if (visa.Date < day)
            {
                lapsed.Add("work visa");
            }
        }
        // A licence is on file if any one of its number, type or expiry is set; it can only lapse
        // when there is a real expiry.
        if (!string.IsNullOrWhiteSpace(s.DriversLicenceNumber) || s.DriversLicenceType != DriversLicenceType.None
            || Real(s.DriversLicenceExpiry) is { })
        {
            on++;
            if (Real(s.DriversLicenceExpiry) is { } licence && licence.Date < day)
            {
                lapsed.Add("driver licence");
            }
        }
        if (s.PoliceCheckStatus.HasValue || !string.IsNullOrWhiteSpace(s.PoliceCheckReference)
            || Real(s.PoliceCheckDate) is { })
        {
            on++;
            // A police check lapses by its status alone; its date is never compared with today.
            if (s.PoliceCheckStatus == PoliceCheckStatus.Expired)
            {
                lapsed.Add("police check");
            }
        }
        // Passport and birth certificate count together as one identity item, and they never
        // lapse.
        if (!string.IsNullOrWhiteSpace(s.PassportNumber) || !string.IsNullOrWhiteSpace(s.BirthCertificateNumber))
        {
            on++;
        }

        return on == 0 ? "None on file"
            : lapsed.Count == 0 ? $"{on} on file"
            : $"{on} on file · {JoinAnd(lapsed)} expired";
    }

    public static string DocumentsLine(int n)
        => n switch { 0 => "None", 1 => "1 document", _ => $"{n} documents" };

    private static string JoinAnd(IReadOnlyList<string> items)
        => items.Count switch
        {
            0 => string.Empty,
            1 => items[0],
            _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
        };

    /// <summary>
    /// Stored times are UTC and shown on the New Zealand clock, so a late-evening UTC time can show
    /// as the next day.
    /// </summary>
    private static string Instant(DateTime utc, string format) => NzClock.FromUtc(utc).ToStamp(format);

    /// <returns>null where the date is unset or no later than 1900, which is not a date anyone
    /// entered: DateTime.MinValue is what something shows when it meant something else.</returns>
    private static DateTime? Real(DateTime? date) => date is { } d && d.Year > 1900 ? d : null;
}
