namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One answer by the key it has in the form definition, so a form can grow fields without the store
/// changing. The value type follows the field; ValueText holds what is not a number, a date, a time,
/// a pick of one, a reference or a flag, the values longer than that, the option's label on a grid
/// cell, and the commas in whatever the options were.
/// </summary>
public class FormAnswer
{
    /// <summary>
    /// One value, keyed by the definition's field key, so fields can be added without the store
    /// changing.
    /// </summary>
    public int Id { get; set; }
    public int FormRecordId { get; set; }
    public string FieldKey { get; set; } = "";
    public string? SubKey { get; set; } // the sub field, if the field has those
    /// <summary>
    /// -1 means not in a grid; 0 and up is the grid row.
    /// </summary>
    public int RowIndex { get; set; } = -1;
    public int Ordinal { get; set; }
    public string? ValueText { get; set; }
    public decimal? ValueNumber { get; set; }
    public DateTime? ValueDate { get; set; }
    /// <summary>
    /// Local time of day as "hh:mm" text.
    /// </summary>
    public string? ValueTime { get; set; } // local time of day, hh:mm
    public string? ValueKey { get; set; } // an option, a gate or a person, a key
    public int? ValueId { get; set; }
    public bool? ValueFlag { get; set; }
}
