using Raldalio.Application.DTOs.Notes;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Which sentence a note's holder is offered, from the one answer the server gave — plus the
/// category and tier lists an editor arrives with.
/// </summary>
public static class NoteEditRules
{
    public const string ChangeLine =
        "Kept exactly as written. Change it only to put right a mistake. This person's History records each change.";

    public const string ReadLine =
        "Kept exactly as written. Only someone whose position may edit notes can change it.";

    /// <summary>
    /// Whether the note's holder may change it, as the server answered.
    /// </summary>
    public static bool Offers(PersonNoteDto note) => note.CanChange;

    /// <summary>The right sentence for a holder, and one for a reader.</summary>
    public static string HeadLine(PersonNoteDto note) => Offers(note) ? ChangeLine : ReadLine;

    /// <summary>The selectable categories, with this note's own kept in place if it no longer appears.</summary>
    public static List<(int Id, string Name)> Categories(PersonNotesDto notes, PersonNoteDto? current)
    {
        var list = notes.Categories.Select(c => (c.Id, c.Name)).ToList();
        // A note whose category was retired still shows it, so opening the editor does not
        // silently move the note to another category.
        if (current is not null && list.All(c => c.Id != current.CategoryId))
        {
            list.Add((current.CategoryId, current.CategoryName));
        }

        return list;
    }

    /// <summary>The options the server lets this viewer choose, with this note's own tier preserved.</summary>
    public static List<(int Id, string Name)> Tiers(PersonNotesDto notes, PersonNoteDto? current)
    {
        // Only tiers the server lets this viewer write are offered, but the note's current tier is
        // appended if absent so saving unchanged keeps it.
        var list = notes.WritableTiers.Select(t => (t.Id, t.Name)).ToList();
        if (current is not null && list.All(t => t.Id != current.TierId))
        {
            list.Add((current.TierId, current.TierName));
        }

        return list;
    }
}
