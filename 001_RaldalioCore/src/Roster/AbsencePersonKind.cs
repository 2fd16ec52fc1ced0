namespace Raldalio.Core.Roster;

/// <summary>
/// Who an absence or rule belongs to (part-2D Decisions D20.2(c), Q20.3). Staff are dbo.AcctsUser,
/// clients are dbo.FirmClientRegister — one identity each, same as everywhere else in the roster
/// ("it being a person does not matter: the same persons ID number is used
/// for staff as clients", wp21Rostering.txt:68-69).
/// </summary>
public enum AbsencePersonKind : byte
{
    /// <summary>
    /// Worker and Client are both stored as person identities. The kind tells the two apart.
    /// </summary>
    Worker = 1,
    Client = 2,
}
