namespace Raldalio.Core.Roster;

/// <summary>
/// What a README line is about, three values where 2C's were
/// house, area, other (its README editor);
/// the new-roster screens name Shared house with an H accelerator.
/// </summary>
public enum ClientGroupKind : byte
{
    /// <summary>
    /// Other is the catch-all, last at 3.
    /// </summary>
    House = 1,
    Area = 2,
    Other = 3,
}
