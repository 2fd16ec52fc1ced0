namespace Raldalio.Core.Forms;

public static class FormPlaces
{
    /// <summary>
    /// Value of a place answer that was written in rather than picked from the list.
    /// </summary>
    public const string SomewhereElse = "elsewhere";

    /// <summary>
    /// A free-text place: no place picked from the list, but some text written.
    /// </summary>
    public static bool IsSomewhereElse(FormValue? value) =>
        value is not null && !value.Id.HasValue && !string.IsNullOrWhiteSpace(value.Text);
}
