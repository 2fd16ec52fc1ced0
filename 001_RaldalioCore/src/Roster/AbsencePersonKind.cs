namespace Raldalio.Core.Roster;

/// <summary>
/// Who an absence or rule belongs to. Staff are dbo.AcctsUser,
/// clients are dbo.FirmClientRegister — one identity each, same as everywhere else in the roster
/// ("it being a person does not matter: the same persons ID number is used
/// for staff as clients").
/// </summary>
public enum AbsencePersonKind : byte
{
    /// <summary>
    /// Worker and Client are both stored as person identities. The kind tells the two apart.
    /// </summary>
    Worker = 1,
    Client = 2,
}
