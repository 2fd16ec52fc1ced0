using Raldalio.Application.DTOs.Access;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One phone on a sign-in identity, flattened for the ledger page.
/// </summary>
/// <remarks>
/// The device's name is the headline, with the manufacturer's model and the phone's version beside it. A non-Active
/// row's own reason is set down, with the day its status changed.
/// </remarks>
public sealed record PhoneRow(
    Guid Id,
    string Name,
    string Status,
    bool IsActive,
    string Meta,
    string? Why,
    AccessPhoneDto Source)
{
    public static PhoneRow From(AccessPhoneDto p)
    {
        // Only the exact word "Active" counts as active; any other status, blank included, gets a
        // reason line and no wrong-PIN count.
        var active = p.Status == "Active";
        var name = PhoneDeviceRules.Name(p.DeviceName, p.Model);
        var parts = new List<string>();
        // Leaves the model out when it is blank or already used as the name, ignoring case, so the
        // model never appears twice.
        if (!string.IsNullOrWhiteSpace(p.Model) && !string.Equals(p.Model, name, StringComparison.OrdinalIgnoreCase)) parts.Add(p.Model);
        // A version starting with a digit is taken as Android, e.g. "14" becomes "Android 14"; any
        // other text is kept as it is.
        if (!string.IsNullOrWhiteSpace(p.OsVersion)) parts.Add(char.IsDigit(p.OsVersion[0]) ? $"Android {p.OsVersion}" : p.OsVersion);
        if (!string.IsNullOrWhiteSpace(p.AppVersion)) parts.Add($"v{p.AppVersion}");
        parts.Add($"set up {Day(p.EnrolledAt)}");
        parts.Add($"last sign-in {(p.LastSignInAt is { } last ? Day(last) : "never")}");
        // Shown only on active rows, with the singular kept for one, e.g. "1 wrong PIN in a row"
        // but "3 wrong PINs in a row".
        if (active && p.WrongPinsInARow > 0) parts.Add(p.WrongPinsInARow == 1 ? "1 wrong PIN in a row" : $"{p.WrongPinsInARow} wrong PINs in a row");

        // Parts are joined with " · ". The reason line is null for an active phone, otherwise it
        // reads e.g. "Removed on the phone · 4 Mar 2024".
        return new PhoneRow(p.Id, name, StatusWord(p.Status), active,
                            string.Join(" · ", parts), active ? null : $"{ReasonWord(p.StatusReason)} · {Day(p.StatusAt)}", p);
    }

    /// <summary>
    /// Takes a UTC time and shows the NZ local day, so a late-evening UTC time can fall on the next
    /// day here.
    /// </summary>
    public static string Day(DateTime utc)
        => NzStamp.ToStamp(NzClock.FromUtc(utc), "d MMM yyyy");

    /// <summary>The known statuses by their words; any other non-blank status is shown as it is.</summary>
    public static string StatusWord(string? status) => status switch
    {
        "Active" => "Active",
        "Withdrawn" => "Withdrawn",
        "Removed" => "Removed",
        "Replaced" => "Replaced",
        _ => string.IsNullOrWhiteSpace(status) ? "Unknown" : status,
    };

    /// <summary>
    /// Any reason not listed, blank included, falls back to the general "No longer signs in".
    /// </summary>
    public static string ReasonWord(string? reason) => reason switch
    {
        "PinTries" => "Five wrong PINs in a row",
        "PhoneAccessOff" => "Phone app switched off on the login",
        "RemovedOnPhone" => "Removed on the phone",
        "RemovedByAdministrator" => "Removed by an administrator",
        "ReplacedBySetUp" => "Set up again with a new PIN",
        "ReplacedAtLimit" => "Another phone was set up at the device limit",
        _ => "No longer signs in",
    };
}
