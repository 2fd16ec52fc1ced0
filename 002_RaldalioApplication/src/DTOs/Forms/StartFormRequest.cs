using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Anmodning om at starte en formular af en given type for en klient,
/// evt. koblet til det der åbnede skemaet, med mulighed for at lede efter
/// eksisterende kladder eller erstatte en kladde.
/// </summary>
public sealed record StartFormRequest(
    string TypeKey,
    int? ClientUserId,
    List<string>? Caused = null,
    StartFormLink? Link = null,
    bool CheckDrafts = false,
    int? ReplaceDraftId = null);
