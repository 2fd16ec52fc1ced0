using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The booking drawer's <b>Place</b> section as the booking drawer needs it. It covers the office a shift
/// starts from and whose office that is. It covers the home on a staff member's profile, and the words
/// offered around an address that is not one of the saved places. It also says whether two addresses are
/// the same one.
/// </summary>
public static class DrawerPlace
{
    /// <summary>The words a one-off address is offered under.</summary>
    public const string UseOnce = "Use for this shift only";

    /// <summary>The line under a one-off address.</summary>
    public const string OneOffLine =
        "For this shift only: km and travel are measured from this address. It is not saved to anyone's places.";

    /// <summary>The line for a home visit with no home to use.</summary>
    public const string NoHomeLine =
        "This type is done at home. Pick the staff member, and save their home address on their profile.";

    /// <summary>The ask when a shift has no place where it finishes.</summary>
    public const string EndAsk = "Pick where the shift finishes. Without one it ends where it starts.";

    /// <summary>The line naming what an end address does with a shift.</summary>
    public const string EndLine =
        "The shift ends here. The drive on from it is measured from this place.";

    /// <summary>The line for an end address that will not be kept.</summary>
    public const string OneOffEndLine =
        "For this shift only: it ends at this address, and the drive on from it is measured from here. It is not saved to anyone's places.";

    /// <summary>The naming choice with the worker's name in it.</summary>
    public static string SaveTo(string first) => $"Save to {first}'s places";

    /// <summary>The ask, named for the worker the drawer is booking for; falls back to neutral words.</summary>
    public static string Ask(string first) =>
        string.IsNullOrEmpty(first)
            ? "This address is not one of the saved places. It can be used for this shift only."
            : $"This address is not one of the saved places. Use it for this shift only, or save it to {first}'s places.";

    /// <summary>The line once a picked address has been saved under the worker's own places.</summary>
    public static string SavedLine(string first) => $"Saved to {first}'s places. Km and travel are measured from it.";

    /// <summary>The office this reader's drive can be worked out from, and whose default it is.</summary>
    public static Office? DefaultOffice(int? workerId, ApptBookChoicesDto? choices)
    {
        // No choices or no offices means nothing to pick from, including the lone-office fallback
        // below.
        if (choices is not { Offices.Count: > 0 })
            return null;

        // With no worker, or a worker not in the staff list, staffer is null and the office lookup
        // below compares against null, so it finds no office.
        var staffer = workerId is { } w ? choices.Staff.FirstOrDefault(x => x.Id == w) : null;
        // A staff member without an OfficeId matches no office here either, and the search falls
        // through to the reader's own office.
        var byWorker = choices.Offices.FirstOrDefault(x => x.Id == staffer?.OfficeId);
        if (byWorker is not null)
            return new Office(byWorker, staffer!.IsMe ? OfficeOf.Reader : OfficeOf.Staff, DrawerSearch.First(staffer.Name));

        // The reader's own office comes second, so a named worker's office always wins over it.
        var mine = choices.Offices.FirstOrDefault(id => id.Id == choices.Staff.FirstOrDefault(x => x.IsMe)?.OfficeId);
        if (mine is not null)
            return new Office(mine, OfficeOf.Reader, null);

        // More than one office and nothing names one: nothing is set, and the drawer says so.
        return choices.Offices.Count == 1 ? new Office(choices.Offices[0], OfficeOf.Only, null) : null;
    }

    /// <summary>The line under the office that a shift will be worked out from.</summary>
    public static string OfficeLine(Office office) => office.Whose switch
    {
        OfficeOf.Staff  => $"Starts at {office.StaffFirst}'s office, from their profile. Change it if they meet somewhere else.",
        OfficeOf.Reader => "Starts at your office. Change it if they meet somewhere else.",
        _               => "Starts at the office. Change it if they meet somewhere else.",
    };

    /// <summary>The home on this staff member's profile, and the name of it, or none when there is none.</summary>
    public static Home? DefaultHome(int? workerId, ApptBookChoicesDto? choices)
    {
        // With no worker there is no profile to take a home from, even if the choices are loaded.
        if (workerId is not { } w)
            return null;

        var staffer = choices?.Staff.FirstOrDefault(x => x.Id == w);
        // A staffer with no HomePlaceId gives no home, and the drawer shows the no-home line
        // instead.
        return staffer?.HomePlaceId is { } id ? new Home(id, DrawerSearch.First(staffer.Name)) : null;
    }

    /// <summary>The name of a home on a profile.</summary>
    public static string HomeName(Home home) => $"{home.StaffFirst}'s home";

    /// <summary>The line under a home address that came off the staff member's profile.</summary>
    public static string HomeLine(Home home) =>
        $"Done at {home.StaffFirst}'s home, from their profile: no travel and no km. Change it if they do it somewhere else.";

    /// <summary>
    /// The place the drawer itself put on a shift, to be sent with it, or none.
    ///
    /// A kind done only at home takes its place from the staff member, so a place the drawer gave it is
    /// cleared and none is sent. Otherwise a shift with neither a place nor an address, whose office
    /// cannot be worked out, is given the first office; and a place the drawer gave is sent for as long as
    /// it still stands on the shift.
    /// </summary>
    public static int? StaffOnlyPlace(ApptBookRequest b, ApptBookChoicesDto? choices, ApptKindDto? kind, int? given)
    {
        // Only a kind done at home and not at the house hands its place to the staff member;
        // AtHouse keeps the usual office and address rules.
        if (kind is { DoneAtHome: true, AtHouse: false })
        {
            // The drawer's own place does not belong on a home visit, so it comes off again.
            if (given is { } g && b.PlaceId == g)
                b.PlaceId = null;
            // Nothing is sent, even when the shift keeps a place someone else chose.
            return null;
        }

        // Any place or typed address already on the shift stands, and no office is forced onto it.
        if (b.PlaceId is null && string.IsNullOrWhiteSpace(b.PlaceAddress))
        {
            // The first attending staff member decides the office, the same worker DefaultOffice
            // would be asked about.
            var workerId = b.Staff.FirstOrDefault(x => x.Attends)?.WorkerId;
            // When a default office can be worked out, the drawer shows it, and the first office
            // is not forced in.
            if (DefaultOffice(workerId, choices) is null)
            {
                var pick = choices?.Offices.FirstOrDefault();
                // The first office is written onto the request as well as returned, so the next
                // call sees it as a place the drawer gave.
                if (pick is not null) { b.PlaceId = pick.Id; return pick.Id; }
            }
        }

        // A given place the reader has since replaced is no longer the drawer's, so it is not
        // sent.
        return given is { } c && b.PlaceId == c ? c : null;
    }

    /// <summary>The line under an end address saved to the staff member's places.</summary>
    public static string SavedEndLine(string first) =>
        $"Saved to {first}'s places. The shift ends here.";

    /// <summary>
    /// The same address, however it is punctuated and capitalised: texts are compared without commas,
    /// case or extra spaces.
    /// </summary>
    public static bool SameAddress(string? picked, string? saved)
    {
        // Two blank addresses both give an empty key, and the length check keeps them from
        // counting as the same.
        var key = Key(picked);
        return key.Length > 0 && key == Key(saved);
    }

    // A trailing "New Zealand" is dropped, so an address with and without the country compares the same.
    private static string Key(string? address)
    {
        // Commas become spaces before the split, so "12 Main St, Auckland" and "12 Main St
        // Auckland" give the same key "12 main st auckland".
        var words = (address ?? "").ToLowerInvariant().Replace(',', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        // Only a final two-word "new zealand" is dropped; the words elsewhere in an address are
        // kept.
        if (words.Count >= 2 && words[^2] == "new" && words[^1] == "zealand")
            words.RemoveRange(words.Count - 2, 2);
        return string.Join(' ', words);
    }


    /// <summary>
    /// Staff: a named worker's profile office. Reader: the reader's own. Only: the single office
    /// when nothing names one.
    /// </summary>
    public enum OfficeOf { Staff, Reader, Only }

    /// <summary>The office and whose it is; <see cref="StaffFirst"/> is empty unless it is a staff member's.</summary>
    public sealed record Office(ApptPlaceChoiceDto Place, OfficeOf Whose, string? StaffFirst);

    /// <summary>Someone's home, as found on their profile: where they are, and the first of their names.</summary>
    public sealed record Home(int PlaceId, string StaffFirst);
}
