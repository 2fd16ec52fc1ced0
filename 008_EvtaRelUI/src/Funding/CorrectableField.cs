using Raldalio.Core.Funding;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One correctable field the operator sees pulled off the invoice: the
/// <paramref name="Field"/> carried onto the panel, plus its key and the raw
/// extracted value.
/// <para>
/// <paramref name="Key"/> is <see langword="null"/> for a field that cannot be
/// corrected, so it stays read-only.
/// </para>
/// </summary>
public sealed record CorrectableField(PanelField Field, string? Key = null, string Raw = "")
{
    /// <summary>Does changing it correct something, or is it shown in case it's wrong?</summary>
    public bool Correctable => Key is not null;
}
