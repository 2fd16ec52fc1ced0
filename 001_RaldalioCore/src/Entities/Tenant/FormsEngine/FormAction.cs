namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// A recommendation made on a form record, with who is to do it, by when, and whether it was done.
///
/// They gate the closing until they are done unless the filer then says that nothing is missing, and
/// that is the question a form closing is asked.
///
/// Where they come from is the description of what they are for, in the suggested ones it is written
/// in, and in the ones the filer typed it is as they wrote it.
/// </summary>
public class FormAction
{
    /// <summary>
    /// A follow-up action on a form, which holds the form's closing until it is done.
    /// </summary>
    public int Id { get; set; }
    public int FormRecordId { get; set; }
    public string What { get; set; } = "";
    public int? AssigneeUserId { get; set; }
    public DateTime? DueDate { get; set; }
    public bool MustBeDone { get; set; }
    public string? SuggestionKey { get; set; } // the recommendation it was taken from, to show it
    /// <summary>
    /// The return it was made in.
    /// </summary>
    public int? Round { get; set; } // the return it was made in, the later recommendations of each thread

    public DateTime CreatedAt { get; set; }
    public int CreatedByUserId { get; set; }
    /// <summary>
    /// Null until done, which is what the closing checks.
    /// </summary>
    public DateTime? DoneAt { get; set; }
    public int? DoneByUserId { get; set; }
    public string? DoneNote { get; set; }

    /// <summary>
    /// Length limits of What and DoneNote, 300 and 500.
    /// </summary>
    public const int MaxWhatLength = 300;
    public const int MaxNoteLength = 500;
}
