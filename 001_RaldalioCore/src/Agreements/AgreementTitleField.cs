namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// One label / value pair in the photo-prefixed title band the agreement opens with.
    /// Carried as data so the renderer can do a two-column layout with the same
    /// JSON-object-with-maxWidth pattern the medium-form agreement opener uses; a future
    /// PDF adapter projects the same pairs, as a small table.
    /// <para>
    /// <see cref="Withheld"/> -- the Withhold identifiers switch: the
    /// value is dropped from JSON at build time and the renderer prints "withheld" in
    /// place of the label/value pair as a whole, rather than rendering the label with no
    /// value.
    /// </para>
    /// </summary>
    public sealed record AgreementTitleField(string Label, string Value, bool Withheld = false);
}
