namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// One phone page.
/// </summary>
public sealed record PfPage(string Key, string Title, string Sub,
    bool Writes, IReadOnlyList<PfPart> Parts);
