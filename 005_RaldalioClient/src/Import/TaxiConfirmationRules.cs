using Raldalio.Application.DTOs.Taxis;

namespace Raldalio.Client.Import;

/// <summary>
/// How a read taxi booking confirmation (<see cref="TaxiConfirmation"/>) meets the booking form: whether it names
/// the client, which account and kept places it points at, the first day it books, and the lines said about it.
/// </summary>
public static class TaxiConfirmationRules
{
    /// <summary>
    /// Whether the confirmation's booking name is the client's: the full name, or the first or preferred name with
    /// the last, either way round, compared on letters alone. A confirmation naming nobody is not questioned.
    /// </summary>
    public static bool NamesClient(string? bookingName, string fullName, string? preferredName)
    {
        var said = Letters(bookingName);
        if (said.Length == 0 || said == Letters(fullName)) return true;
        var parts = fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length < 2) return false;
        var last = parts[^1];
        return new[] { parts[0], preferredName }
            .Where(given => !string.IsNullOrWhiteSpace(given))
            .Any(given => said == Letters(given + last) || said == Letters(last + given));
    }

    /// <summary>
    /// The kept place an address stands for: the one whose street line the address starts with, or whose name it
    /// is, compared on letters and digits alone. Null when none is.
    /// </summary>
    public static string? MatchPlace(string? address, IEnumerable<(string Name, TaxiPlaceDto Parts)> places)
    {
        var said = Letters(address);
        if (said.Length == 0) return null;
        foreach (var (name, parts) in places)
        {
            var street = Letters(parts.Street);
            if ((street.Length > 0 && said.StartsWith(street, StringComparison.Ordinal)) || said == Letters(parts.Name)) return name;
        }
        return null;
    }

    /// <summary>
    /// The client's account the confirmation is charged to: the one whose company account number (and reference,
    /// where the confirmation gives one) it names. Otherwise null, with the line that says why where it names one.
    /// </summary>
    public static (TaxiAccountDto? Matched, string? Line) MatchAccount(TaxiConfirmation read, IReadOnlyList<TaxiAccountDto> accounts)
    {
        if (string.IsNullOrWhiteSpace(read.Account) && string.IsNullOrWhiteSpace(read.Reference)) return (null, null);
        var matches = accounts.Where(a =>
                (string.IsNullOrWhiteSpace(read.Account) || Letters(a.CompanyAccountNumber) == Letters(read.Account))
                && (string.IsNullOrWhiteSpace(read.Reference) || Letters(a.Reference) == Letters(read.Reference)))
            .ToList();
        if (matches.Count == 1) return (matches[0], null);
        var named = string.Join(", ", new[] { read.Account is { Length: > 0 } n ? "account " + n : null, read.Reference is { Length: > 0 } r ? "reference " + r : null }.OfType<string>());
        return (null, matches.Count == 0
            ? $"The confirmation is charged to {named}, which is not one of this client's taxi accounts. Pick the account."
            : $"More than one of this client's taxi accounts fits {named}. Pick the account.");
    }

    /// <summary>
    /// The first pick-up day: the confirmation's start, or today where it gives none or its start has passed, moved
    /// on to the first of its days where it lists some.
    /// </summary>
    public static DateTime FirstDay(TaxiConfirmation read, DateTime today)
    {
        var day = read.StartDate is { } start && start.Date >= today.Date ? start.Date : today.Date;
        if (read.Days.Count == 0) return day;
        while (!read.Days.Contains(day.DayOfWeek)) day = day.AddDays(1);
        return day;
    }

    /// <summary>What is said when the first day is not the confirmation's own start; null when it is.</summary>
    public static string? StartLine(TaxiConfirmation read, DateTime firstDay, DateTime today) =>
        read.StartDate is not { } start
            ? $"The confirmation gives no start date, so the first taxi is {Long(firstDay)}. Check it."
            : start.Date < today.Date
                ? $"The confirmation started {Long(start)}, which has passed, so the taxis from {Long(firstDay)} are recorded."
                : start.Date != firstDay
                    ? $"The confirmation starts {Long(start)}, which is not one of its days, so the first taxi is {Long(firstDay)}."
                    : null;

    /// <summary>The note the confirmation carries for whoever is with the client: the company's contact number.</summary>
    public static string? Note(TaxiConfirmation read) =>
        read.ContactNumber is { Length: > 0 } number ? "The company's contact number: " + number.Trim() : null;

    /// <summary>What is said when the confirmation mentions a Total Mobility card that the client has not got on record.</summary>
    public static string? TotalMobilityLine(TaxiConfirmation read, bool hasCard, string first) =>
        read.MentionsTotalMobility && !hasCard
            ? $"The confirmation mentions a Total Mobility card, and none is recorded for {first}."
            : null;

    /// <summary>What the confirmation says about public holidays, for the worker to settle.</summary>
    public static string? PublicHolidaysLine(TaxiConfirmation read) =>
        read.Holidays is { Length: > 0 } said
            ? $"About public holidays the confirmation says: {said.Trim()}. Turn on Book on public holidays if the taxi comes then."
            : null;

    /// <summary>How the read went: the parts of the form it filled, those it could not, and the lines said about it.</summary>
    public static PrefillOutcome Outcome(TaxiConfirmation read, bool account, bool pickup, bool destination, IReadOnlyList<string> lines)
    {
        var filled = new List<string>();
        var missing = new List<string>();
        void Mark(bool held, string field) => (held ? filled : missing).Add(field);
        Mark(account, "Taxi account");
        Mark(read.StartDate is not null, "Date");
        Mark(read.PickupTime is not null, "Pick-up time");
        Mark(pickup || read.PickupAddress is not null, "Pick up from");
        Mark(destination || read.Destination is not null, "Going to");
        if (read.Days.Count > 0 || read.EndDate is not null)
        {
            Mark(read.Days.Count > 0, "Days");
            Mark(read.EndDate is not null, "Until");
        }
        if (read.ReturnPickupTime is not null) filled.Add("Return pick-up");
        return new PrefillOutcome(missing.Count == 0 ? PrefillState.Read : PrefillState.Partial, filled, missing, [], lines);
    }

    private static string Long(DateTime day) => day.ToString("dddd d MMMM yyyy", Raldalio.Core.NzCulture.Nz);

    private static string Letters(string? text) =>
        new((text ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
