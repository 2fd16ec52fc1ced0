namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// Another record: a form that belongs in the journey, a leave request, a timesheet. The form is the
/// one that brings them together.
///
/// Whether the link must be filed is set when the link is made.
/// </summary>
public class FormLink
{
    /// <summary>
    /// Values of LinkKind; a link to another form uses Form.
    /// </summary>
    public const string Form = "form";
    public const string Visit = "visit";
    public const string Absence = "absence";
    public const string Journal = "journal";

    public int Id { get; set; }
    public int FormRecordId { get; set; }
    public string LinkKind { get; set; } = ""; // an info key: visit, absence, journal, or another form (Form)
    /// <summary>
    /// The Id in the target's own table, so the table is chosen by LinkKind.
    /// </summary>
    public int TargetId { get; set; } // their own table's id
    public bool MustFile { get; set; }

    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null means the filer made the link.
    /// </summary>
    public int? CreatedByUserId { get; set; } // null, the filer
}
