namespace Raldalio.Core.Roster;

/// <summary>
/// What a README line is about (part-2D Decisions 2D.18 - 2D.19), three values where 2C's were
/// house, area, other (WB179.1's README editor) — Diag-2D-9.1 found the drift;
/// the new-roster screens name Shared house with an H accelerator (Q19.1).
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
