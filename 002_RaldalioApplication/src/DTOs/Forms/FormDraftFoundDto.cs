namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// En eksisterende kladde til en formular af den valgte type, som brugeren
/// kan fortsætte i.
/// <see cref="StartedAt"/>: hvornår udfyldelsen oprindeligt startede;
/// <see cref="ModifiedAt"/>: hvornår udfyldelsen sidst blev redigeret.
/// </summary>
public sealed record FormDraftFoundDto(
    int Id,
    DateTime StartedAt,
    DateTime ModifiedAt,
    string? ClientName);
