using EvtaRel.UI.Services;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Notes;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One note inside its window: everything the window shows or needs, gathered once, and the
/// route that leads the dock to the same note.
/// </summary>
public sealed record NoteWindowRecord(PersonNoteDto Note, int PersonId, string PersonName, bool IsClient)
{
    public const string Kind = "note";

    /// <summary>The note's facts, with the same labels and the same day the read panel lists.</summary>
    public IReadOnlyList<(string Label, string Value)> Facts
    {
        get
        {
            var rows = new List<(string, string)>
            {
                ("Written by", Note.AuthorName),
                ("Date", ProfileNoteFeed.Day(Note.Date)),
                ("Who can read", string.IsNullOrEmpty(Note.TierName) ? "Everyone" : Note.TierName),
            };
            // The Edited by row appears only once someone has edited the note.
            if (!string.IsNullOrEmpty(Note.EditedBy))
            {
                rows.Add(("Edited by", Note.EditedBy!));
            }

            return rows;
        }
    }

    /// <summary>"Client · Notes" or "Staff · Notes", the identity every window names before its body.</summary>
    public string PersonLine => (IsClient ? "Client" : "Staff") + " · Notes";

    /// <summary>
    /// Where the dock goes: this person's Notes, the note open its way — straight into editing
    /// when its holder asked to edit, into the full read otherwise.
    /// </summary>
    public string Route(bool edit) => $"/people/{PersonId}?tab=notes&open={(edit ? "" : "view:")}note:{Note.Id}";
}
