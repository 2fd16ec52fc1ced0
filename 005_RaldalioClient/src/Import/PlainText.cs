namespace Raldalio.Client.Import;

/// <summary>
/// Text read off a PDF, made plain: the dashes a document sets (en and em dashes, minus signs,
/// non-breaking and soft hyphens) read as the one plain hyphen.
/// </summary>
public static class PlainText
{
    /// <summary>The text with every dash written as "-"; soft hyphens dropped.</summary>
    public static string Dashes(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        var plain = new System.Text.StringBuilder(text.Length);
        foreach (var c in text)
        {
            switch (c)
            {
                case '\u00AD': break;
                case '\u2010' or '\u2011' or '\u2012' or '\u2013' or '\u2014' or '\u2015' or '\u2212' or '\uFE58' or '\uFE63' or '\uFF0D':
                    plain.Append('-'); break;
                default: plain.Append(c); break;
            }
        }
        return plain.ToString();
    }
}
