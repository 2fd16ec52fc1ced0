using System.Globalization;

namespace Raldalio.Core.Comms;

/// <summary>How long a body is, and how many texts it is charged as.</summary>
public sealed record TextLength(int Characters, int Texts, bool Unicode);

/// <summary>
/// Whether a text body fits in one segment of an SMS, counted the way the network
/// counts it.
/// </summary>
public static class TextLengths
{
    // The GSM basic alphabet, one unit each; the extension characters below cost two.
    private const string Basic =
        "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ" +
        " !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿" +
        "abcdefghijklmnopqrstuvwxyzäöñüà";

    /// <summary>
    /// \x0C is the form feed, which is a two-unit extension character.
    /// </summary>
    private const string Extension = "^{}\\[~]|€\x0C";

    /// <param name="text">The body as it would be typed.</param>
    /// <remarks>
    /// An empty body is one text, not nought.
    /// </remarks>
    public static TextLength Of(string text)
    {
        // A null body is counted as empty, so it comes to one text.
        text ??= "";

        // Characters the reader sees, counting an emoji or a combined accent as one.
        var characters = new StringInfo(text).LengthInTextElements;

        var used = 0;
        var basic = true;
        // Walked as UTF-16 units: any unit outside the GSM alphabet makes the whole
        // body unicode.
        foreach (var c in text)
        {
            // Both lines and carriage returns are in the basic set, so a "\r\n" line break costs
            // two units.
            if (Basic.Contains(c)) used += 1;
            else if (Extension.Contains(c)) used += 2;
            else { basic = false; break; }
        }

        if (basic)
            return new TextLength(characters, used == 0 ? 1 : used <= 160 ? 1 : (used + 152) / 153, false);

        // Unicode is counted in UTF-16 units, so an emoji made of a surrogate pair costs two units
        // even though it is one character.
        var units = text.Length;
        return new TextLength(
            characters,
            units == 0 ? 1 : units <= 70 ? 1 : (units + 66) / 67,
            true);
    }
}
