namespace Raldalio.Application.Offline.Copy;

/// <summary>What happens to one field when a resident's record is copied off a
/// site server. The decision is made here, at export time, by naming; the
/// writer carries it out and records what it decided. Nothing is guessed from a
/// field's value or its shape, and a field that names nothing raises rather
/// than passing by default.</summary>
public enum CopyFieldFate
{
    /// <summary>Travels as a plain value.</summary>
    Copied = 1,

    /// <summary>Travels as null, and the count withheld is recorded.</summary>
    Withheld = 2,

    /// <summary>Never leaves the box. Used for an employee's own contact detail on a
    /// record that is otherwise copied.</summary>
    Never = 3
}

/// <summary>
/// Gate names are matched as strings by the writer, so renaming a value changes which fields it
/// catches.
/// </summary>
public static class CopyFieldGates
{
    public const string HrRecord = "hr-record";
    public const string ContactDetails = "contact-details";
    public const string ProfileNumbers = "profile-numbers";
}
