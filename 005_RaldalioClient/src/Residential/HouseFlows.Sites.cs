/*
 * Builds the form specs for creating, editing and reorganising sites and for site notes, and reads
 * back which houses a note covers. SitesFor and SiteNotesFor take an action id and a Ctx, check
 * the viewer's rights on the site or note in it, and return a Spec, or null when the id is not
 * theirs or the check fails. Where a form can start in two ways, a segment field picks the branch,
 * and each branch's fields carry a ShowWhen pair naming that segment value. AlsoFor builds the
 * "also" field from a house's site mates, and AlsoHouses turns its submitted value back into house
 * ids.
 */
using System.Globalization;
using System.Text.Json;
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Client.Residential;

/// <summary>
/// Form <c>Action</c> ids and their form, as Raldalio.Client builds and reads them.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// Every failed permission check breaks out of the switch, so a denied action and an unknown id
    /// both end in the same null.
    /// </summary>
    static Spec? SitesFor(string id, Ctx c)
    {
        // Ids go into option values with the invariant culture so they parse back the same way in
        // AlsoHouses and on submit.
        var inv = CultureInfo.InvariantCulture;
        switch (id)
        {
            case SiteCreate:
                {
                    if (!c.House.Viewer.CanChangeHouse) break;
                    // A null list of loose houses counts as empty, so the join branch simply
                    // disappears.
                    IReadOnlyList<HouseChoiceDto> loose = c.Loose ?? Array.Empty<HouseChoiceDto>();
                    bool create = c.House.Viewer.CanCreateOrClose;
                    // With neither a new house allowed nor a loose house to join there is nothing
                    // to submit, so the form shows only a warning and a single button.
                    if (!create && loose.Count == 0)
                        return new Spec(id, "Add a site", "New site", "Add site",
                            [new("none", Kind.Warn, "Every house you reach shares its site with other houses. Adding a new house needs Manage teams as well.",
                                Tone: "warn")], SoleButton: true);

                    (string, string)? makeCond = create && loose.Count > 0
                        ? ("start", NewHouse) : null;
                    (string, string)? joinCond = create && loose.Count > 0
                        ? ("start", ExistingHouses) : null;
                    // makeCond and joinCond are set only when both branches exist. When only one
                    // branch exists they stay null and its fields show without condition.
                    var f = new List<Field>();
                    // The segment defaults to NewHouse, so a form with both branches opens on the
                    // new-house fields.
                    if (create && loose.Count > 0)
                        f.Add(new("start", Kind.Seg, "Start it with", true, NewHouse,
                            [new(NewHouse, "A new house"), new(ExistingHouses, "Existing houses")]));
                    if (create)
                    {
                        f.AddRange(NewHouseFields(makeCond));
                        f.Add(new("newWarn", Kind.Warn, "The site takes the house's name and address, and the house gets its team under Houses. Add more houses from the site's page.",
                            ShowWhen: makeCond, Tone: "info"));
                    }
                    // Every join field carries joinCond, so flipping the segment swaps the whole
                    // field set. The check list offers each loose house by its invariant id.
                    if (loose.Count > 0)
                    {
                        f.AddRange(
                        [
                            new("name", Kind.Text, "Name", true, null, null, null, "12 Sample Road", joinCond),
                            new("code", Kind.Text, "Short code", false, null, null, null, "12", joinCond, SaveOnBlur: true),
                            AddressOf(null, null, joinCond),
                            new(ExistingHouses, Kind.Check, "Houses on the site", true, null,
                                loose.Select(h => new Option(h.Id.ToString(inv), h.Name)).ToList(),
                                "Each is on a site of its own now, which goes when the house moves.", null, joinCond),
                            new("notes", Kind.Area, "Notes", false, ShowWhen: joinCond),
                            new("warn", Kind.Warn, "Houses on a site share their staff and their cover: a shift at one house, or at the site's own address, covers every house on it.",
                                ShowWhen: joinCond, Tone: "info"),
                        ]);
                    }
                    // Reached whenever at least one branch was added, because the warning-only
                    // case above returned early.
                    return new Spec(id, "Add a site", "New site", "Add site", f, Done: "Site added");
                }

            case SiteEdit:
                {
                    // The property pattern requires a site and the change right together, and
                    // binds it as s for the prefilled values.
                    if (c.Site is not { Viewer.CanChangeHouse: true } s) break;
                    return new Spec(id, "Edit site details", s.Name, "Save details",
                    [
                        new("name", Kind.Text, "Name", true, s.Name),
                        new("code", Kind.Text, "Short code", false, s.ShortCode, SaveOnBlur: true),
                        AddressOf(s.Address, "A shift for the whole site is booked here."),
                        new("notes", Kind.Area, "Notes", false, s.Notes),
                    ], Done: "Site details saved");
                }

            case SiteAddHouse:
                {
                    if (c.Site is not { Viewer.CanChangeHouse: true } s) break;
                    bool create = s.Viewer.CanCreateOrClose;
                    // Mirrors the create case, with the site's Joinable houses in place of the
                    // loose ones and the segment keyed "how" instead of "start".
                    if (!create && s.Joinable.Count == 0)
                        return new Spec(id, "Add a house to the site", s.Name, "Add house",
                            [new("none", Kind.Warn, "Every other house you reach shares its site with other houses. Move one from its site's page; adding a new house needs Manage teams as well.",
                                Tone: "warn")], SoleButton: true);

                    (string, string)? makeCond = create && s.Joinable.Count > 0
                        ? ("how", NewHouse) : null;
                    (string, string)? joinCond = create && s.Joinable.Count > 0
                        ? ("how", ExistingHouses) : null;
                    var f = new List<Field>();
                    if (create && s.Joinable.Count > 0)
                        f.Add(new("how", Kind.Seg, "Add", true, NewHouse,
                            [new(NewHouse, "A new house"), new(ExistingHouses, "An existing house")]));
                    if (create)
                    {
                        f.AddRange(NewHouseFields(makeCond));
                        f.Add(new("newWarn", Kind.Warn, "The house gets its team under Houses, and shares the site's staff and cover.",
                            ShowWhen: makeCond, Tone: "info"));
                    }
                    if (s.Joinable.Count > 0)
                    {
                        // A single pick here, where site creation takes a check list of several
                        // houses.
                        f.Add(new("house", Kind.Pick, "House", true, null, s.Joinable.Select(h => new Option(h.Id.ToString(inv), h.Name)).ToList(),
                            "It leaves its site of its own, which goes.", ShowWhen: joinCond));
                        f.Add(new("warn", Kind.Warn, "Its shifts then count for the site's cover, and its staff are on the site's roster.",
                            ShowWhen: joinCond, Tone: "info"));
                    }
                    return new Spec(id, "Add a house to the site", s.Name, "Add house", f, Done: "House added to the site");
                }

            case SiteMoveHouse:
                {
                    if (c.Site is not { Viewer.CanChangeHouse: true } s) break;
                    // Targets are the other sites from MoveTo. "A site of its own" is added only
                    // when the site has more than one house, because its only house already has a
                    // site to itself.
                    var to = s.MoveTo.Select(t => new Option(t.Id.ToString(inv), t.Name)).ToList();
                    if (s.HouseCount > 1)
                        to.Add(new Option("own", "A site of its own"));
                    // For example HouseCount 1 with an empty MoveTo leaves no target, so only the
                    // warning is shown.
                    if (to.Count == 0)
                        return new Spec(id, "Move a house", s.Name, "Move house",
                            [new("none", Kind.Warn, "There is no other site you reach to move its house to.", Tone: "warn")], SoleButton: true);
                    // The house pick is preselected when the site lists exactly one house. Options
                    // prefer the short code over the name. The warning text switches on
                    // HouseCount, telling that moving the last house removes the site.
                    return new Spec(id, "Move a house", s.Name, "Move house",
                    [
                        new("house", Kind.Pick, "House", true,
                            s.Houses.Count == 1 ? s.Houses[0].Id.ToString(inv) : null,
                            s.Houses.Select(h => new Option(h.Id.ToString(inv), h.ShortCode ?? h.Name)).ToList()),
                        new("to", Kind.Pick, "Move it to", true, null, to,
                            s.HouseCount > 1 ? "A site of its own is named and addressed as the house." : null),
                        new("warn", Kind.Warn, s.HouseCount <= 1
                            ? "This is the site's only house: moving it removes the site."
                            : "The house keeps its own roster and staff; its shifts count for the cover of the site it moves to.",
                            Tone: "warn"),
                    ], Done: "House moved");
                }
        }
        // Reached for ids outside this set and for every break above.
        return null;
    }

    static Spec? SiteNotesFor(string id, Ctx c)
    {
        // Every site-note action needs a site in context, so none of them returns a spec without
        // one.
        if (c.Site is null) return null;
        switch (id)
        {
            case SiteNoteAdd:
                {
                    if (c.Notes is not { CanAdd: true } n) break;
                    // NoteSpec runs twice. The first call gives the heading and subject, and the
                    // second only supplies the field list, which drops the "also" field and gains
                    // an info row keyed WholeSite. The with expression keeps the rest of the first
                    // spec.
                    var extra = NoteSpec(id, "Add a site note", "At " + c.Site.Name, n, null, c.House) with
                    {
                        Fields = NoteSpec(id, "", "", n, null, c.House).Fields
                          .Where(f => f.Key != "also").Concat(
                          [new(WholeSite, Kind.Warn,
                               "Everyone at the site reads it in their briefing, whichever house they are on.", Tone: "info")])
                          .ToArray()
                    };
                    return extra;
                }

            case SiteNoteEdit:
                {
                    // Editing needs both the notes context and a changeable note, and the note
                    // itself is passed in so the fields come prefilled.
                    if (c.Notes is not { } n) break;
                    if (c.Note is not { CanChange: true } note) break;
                    return NoteSpec(id, "Edit site note", note.Title, n, note, c.House);
                }

            case SiteNoteDelete:
                {
                    // Deleting checks only the note's own right, not the notes context, and the
                    // spec is marked Destructive.
                    if (c.Note is not { CanChange: true } note) break;
                    return new Spec(id, "Delete site note", note.Title, "Delete note",
                        [new("warn", Kind.Warn,
                            "It leaves the site's notes and everyone's briefing. Each house's history keeps a row saying it was deleted.",
                            Tone: "error")], Destructive: true, Done: "Note deleted");
                }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the house has no site mates, or when none are left after taking out the
    /// home house.
    /// </summary>
    static Field? AlsoFor(HouseDto h, IReadOnlyList<HouseChoiceDto>? covers = null)
    {
        if (h.SiteHouses.Count == 0) return null;
        var inv = CultureInfo.InvariantCulture;
        // The first entry of covers is the house the note was written at. For example SiteHouses
        // 1, 2, 3 with covers 2, 3 gives home 2, the others 1 and 3, and a preselected "3".
        var home = covers is { Count: > 0 } ? covers[0] : null;
        var others = h.SiteHouses.Where(o => o.Id != home?.Id).ToList();
        if (others.Count == 0) return null;
        // Only site mates already in covers are preselected. With no covers given nothing is.
        var at = covers is null ? [] : others.Where(o => covers.Any(x => x.Id == o.Id))
            .Select(o => o.Id.ToString(inv)).ToList();
        // The options are the site mates plus a whole-site entry. The hint names the home house
        // only when it differs from h.
        return new Field("also", Kind.Suggest, "Also for", false,
            string.Join(",", at),
            others.Select(o => new Option(o.Id.ToString(inv), o.Name))
                  .Concat(new[] { new Option(WholeSite, "Whole site") }).ToList(),
            home is not null && home.Id != h.Id ? "Written at " + home.Name + ", which it always covers." : "Leave these clear for this house alone.");
    }

    /// <summary>
    /// Lets callers spread the field into a list whether or not it exists.
    /// </summary>
    static Field[] AlsoFields(HouseDto h, IReadOnlyList<HouseChoiceDto>? covers = null)
        => AlsoFor(h, covers) is { } f ? [f] : [];

    /// Reads the "also" field into house ids. Naming the whole site picks every house
    /// on it; entries that are not ids are dropped.
    public static List<int>? AlsoHouses(HouseDto h, IReadOnlyDictionary<string, string> values)
    {
        // A missing key gives null, which callers can tell apart from an empty list meaning every
        // box was cleared.
        if (!values.TryGetValue("also", out var raw)) return null;
        var chosen = (raw ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        // One whole-site entry overrides the other choices and returns every site house id.
        if (chosen.Contains(WholeSite))
            return h.SiteHouses.Select(o => o.Id).ToList();
        // Entries that fail to parse become 0 and are filtered out with any non-positive id, so
        // "3,abc,-1" gives [3]. Duplicates are kept.
        return chosen.Select(x => int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0)
                     .Where(id => id > 0).ToList();
    }

    /// <summary>"E1/1, M4/6" from the houses this one site is for, or null for one.</summary>
    public static string? HousesWords(IReadOnlyList<HouseChoiceDto> houses)
        => houses.Count <= 1 ? null : string.Join(", ", houses.Select(x => x.Name));
}
