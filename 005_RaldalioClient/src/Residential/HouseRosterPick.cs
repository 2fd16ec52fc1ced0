using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Residential;

public static class HouseRosterPick
{
    /// <summary>
    /// What the planner's house/resident picker holds: a set of houses and a set of named
    /// residents, either of which may be null to mean "all of it".
    /// </summary>
    public sealed record Picked(IReadOnlySet<int>? Places, IReadOnlySet<int>? Residents)
    {
        /// <summary>Nothing narrowed anything: every house, every named resident.</summary>
        public static readonly Picked All = new(null, null);

        public bool IsAll => Places is null && Residents is null;
    }

    /// <summary>
    /// Whether a house is within the picked houses: a house shows either because it was
    /// picked, or because a listed resident lives in it and that resident is picked
    /// (or every resident is).
    /// </summary>
    public static bool PlaceShown(
        Picked p, int placeId, IReadOnlyList<ApptRosterResidentDto> residents)
        => p.Places is null || p.Places.Contains(placeId)
           || residents.Any(r => r.PlaceId == placeId
               && (p.Residents is null || p.Residents.Contains(r.ClientId)));

    /// <summary>
    /// Whether a day card is within the picked houses and residents. When the card names
    /// anyone the roster lists, only the resident pick decides: the card shows when every
    /// resident is picked or one of those named is. A card that names nobody listed falls
    /// back to its house: it shows unless houses are picked, the card has a house, and
    /// that house is not among them.
    /// </summary>
    public static bool Shown(
        Picked p, ApptShiftCardDto c, IReadOnlySet<int> listed)
    {
        // With neither houses nor residents narrowed, every card shows without looking at its
        // clients.
        if (p.IsAll) return true;
        // The people the built-in roster would list in this shift; with no one listed,
        // the shift's own house decides.
        var ids = c.Clients.Select(l => l.ClientId).Where(listed.Contains).ToList();
        // A card naming any listed resident ignores the house pick entirely, so a picked
        // resident's card shows even when their shift's house was not ticked.
        if (ids.Count > 0)
            return p.Residents is null || ids.Any(p.Residents.Contains);
        // A card with no house always shows here, even when only some houses are picked.
        return p.Places is null || c.PlaceId is not { } place || p.Places.Contains(place);
    }

    /// <summary>
    /// The day cards the picked roster shows, each decided by <see cref="Shown"/> against
    /// the residents the built-in roster lists.
    /// </summary>
    public static List<ApptShiftCardDto> Filter(
        Picked p, IEnumerable<ApptShiftCardDto> cards, IReadOnlyList<ApptRosterResidentDto> residents)
    {
        // Built once per call so each card's check is a set lookup rather than a scan of the
        // roster.
        var listed = residents.Select(r => r.ClientId).ToHashSet();
        return cards.Where(c => Shown(p, c, listed)).ToList();
    }

    /// <summary>
    /// The pick that goes with a set of page ticks: nothing narrowed where every entry is
    /// ticked, otherwise the ticked entries that appear in the list.
    /// </summary>
    public static Picked From(
        IReadOnlyList<ApptRosterPlaceDto> places, IReadOnlyList<ApptRosterResidentDto> residents,
        IReadOnlySet<int> placesTicked, IReadOnlySet<int> residentsTicked)
        => new(places.All(pl => placesTicked.Contains(pl.PlaceId))
               ? null
               : places.Select(pl => pl.PlaceId).Where(placesTicked.Contains).ToHashSet(),
               residents.All(r => residentsTicked.Contains(r.ClientId))
               ? null
               : residents.Select(r => r.ClientId).Where(residentsTicked.Contains).ToHashSet());

    /// <summary>
    /// The page's ticks in words, for the title the PDF or PNG plan carries: a house part
    /// (only where there are houses) and a resident count. All houses shown read as
    /// "All houses" or the single house's label; one or two shown read as their labels
    /// and three or more as a count; where no house is shown the title reads
    /// "Whole site" if a place outside any house is, else "Nothing picked". The residents
    /// read as a count of those in shown places, with "n of" when residents are narrowed.
    /// </summary>
    public static string Words(
        Picked p, IReadOnlyList<ApptRosterPlaceDto> places,
        IReadOnlyList<ApptRosterResidentDto> residents)
    {
        // Only places that belong to a house count towards the house part.
        var show = places.Where(pl => pl.HouseId.HasValue).ToList();
        string? house = null;
        if (show.Count > 0)
        {
            // A house counts as shown when it was ticked or when a picked resident lives in it, so
            // an unticked house can still appear.
            var inShow = show.Where(pl => PlaceShown(p, pl.PlaceId, residents)).ToList();
            // When every house is shown, a single house reads as its own label instead of "All
            // houses".
            house = inShow.Count == show.Count
                ? (show.Count > 1 ? "All houses" : show[0].Label)
                : inShow.Count == 0
                    ? (places.Any(pl => !pl.HouseId.HasValue && PlaceShown(p, pl.PlaceId, residents))
                        ? "Whole site" : "Nothing picked")
                : inShow.Count <= 2 ? string.Join(", ", inShow.Select(pl => pl.Label))
                : $"{inShow.Count} of {show.Count} houses";
        }
        // With no houses, every resident is counted whatever the house pick, and the title carries
        // no house part.
        var shown = show.Count == 0
            ? residents.ToList()
            : residents.Where(r => PlaceShown(p, r.PlaceId, residents)).ToList();
        // Only residents in shown places are counted, so a picked resident in a hidden house adds
        // nothing.
        int named = p.Residents is null ? shown.Count
            : shown.Count(r => p.Residents.Contains(r.ClientId));
        // For example, 5 residents in shown places with 2 picked reads "2 of 5 residents".
        string res = named == shown.Count ? Count(shown.Count) : $"{named} of {Count(shown.Count)}";
        return house is null ? res : $"{house} · {res}";
    }

    /// <summary>
    /// 1 gives "1 resident"; 0 and 3 give "0 residents" and "3 residents".
    /// </summary>
    private static string Count(int n) => $"{n} resident{(n == 1 ? "" : "s")}";
}
