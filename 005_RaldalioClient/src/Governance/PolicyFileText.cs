using System.Text;
using System.Xml;
using Raldalio.Client.Import;

namespace Raldalio.Client.Governance;

/// <summary>The text in a policy document or a PDF, the file itself never stored.</summary>
/// <param name="Problem">
///     Why no text came out. The page says it to the person, so a file that cannot be
///     read says so rather than an empty annex appearing. <see langword="null"/> when the
///     text is there.
/// </param>
/// <param name="Scanned">
///     A PDF of pictures: every page returned nothing, so the file is images of text with
///     no words behind them, and review cannot see its letters. A Word file has no such
///     case, so it defaults to false.
/// </param>
public sealed record PolicyFileRead(
    IReadOnlyList<string>? Pages,
    string? Problem,
    bool Scanned = false)
{
    /// <summary>Whether there is text to refer to.</summary>
    public bool Read => Pages is { Count: > 0 };

    /// <summary>No text, and why.</summary>
    public static PolicyFileRead Failed(string problem) => new(null, problem);
}

/// <summary>Getting the text of a policy document or a PDF, without storing the file.</summary>
/// <remarks>
///     A Word document is a .docx, which is a ZIP of XML; the text is in its
///     word/document.xml, so it is read straight out, no library needed. The old
///     binary .doc format is not .docx, is not a ZIP, and is not supported: the answer is
///     to save it as .docx, said plainly rather than read wrongly.
/// </remarks>
public static class PolicyFileText
{
    /// <summary>The most pages read, so a 300 page PDF cannot be put on hold.</summary>
    public const int MaxPages = 200;

    /// <summary>The text of a .pdf, a .docx, or a reason there is not one.</summary>
    public static PolicyFileRead Read(string fileName, byte[] bytes)
    {
        // Only the extension decides the reader, so a PDF renamed to .docx goes to the ZIP reader
        // and falls into the damaged-file answer below.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        try
        {
            return extension switch
            {
                ".pdf" => Pdf(bytes),
                ".docx" => Docx(bytes),
                ".doc" => PolicyFileRead.Failed(
                    "An old Word file (.doc) cannot be read here. Save it as .docx or PDF and add it again."),
                _ => PolicyFileRead.Failed("Only a PDF or a Word file (.docx) can be read.")
            };
        }
        catch (Exception ex) when (ex.GetType().Name.Contains("Password", StringComparison.Ordinal)
            || ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase)
            || ex.Message.Contains("encrypt", StringComparison.OrdinalIgnoreCase))
        {
            // A password failure is recognised by the exception's type name or message, because
            // the readers throw different types; this filter runs first, so a locked file is never
            // reported as damaged.
            return PolicyFileRead.Failed(
                "The file is locked with a password. Save an unlocked copy and add it again.");
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or XmlException
            or InvalidOperationException or ArgumentException or NotSupportedException
            or FormatException or IndexOutOfRangeException)
        {
            // Only these exception types become the damaged-file answer; any other exception still
            // propagates to the caller.
            return PolicyFileRead.Failed(
                "The file could not be read. It may be damaged; open it and save a fresh copy.");
        }
    }

    /// <summary>Whether any page came out with letters worth reading.</summary>
    /// <remarks>
    ///     A PDF of pictures of its pages passes wholly as blank pages, no text and nothing
    ///     to refer to. Letters, not any character, because a page of stray spaces or marks
    ///     is not the words.
    /// </remarks>
    public static bool HasText(IEnumerable<string> pages)
        => pages is not null && pages.Sum(p => p.Count(char.IsLetter)) >= 40;

    /// <summary>
    /// The page count is the highest page number any row carries, so trailing pages with no rows
    /// are neither counted nor returned.
    /// </summary>
    private static PolicyFileRead Pdf(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        // The text comes back as rows of cells tagged with their page, and is rebuilt here as
        // lines joined by tabs within each page.
        var rows = ServiceAuthorisationPdfReader.Read(stream);
        var pages = rows.Count == 0 ? 0 : rows.Max(r => r.Page);
        // The limit is checked after the whole file has been read, so it caps what is returned and
        // held, not the reading work.
        if (pages > MaxPages)
        {
            return PolicyFileRead.Failed($"The file has more than {MaxPages} pages. Split it into its policies and add each.");
        }
        // Page by page, not up to a total: every page must come back empty before the
        // file is said to be pictures.
        var byPage = Enumerable.Range(1, pages)
            .Select(p => string.Join("\n", rows
                .Where(r => r.Page == p)
                .Select(r => string.Join("\t", r.Cells.Select(c => c.Text)))))
            .ToList();
        // A file with no rows at all gives an empty page list, which fails the letter count and is
        // reported as pictures.
        return HasText(byPage)
            ? new PolicyFileRead(byPage, null)
            : PolicyFileRead.Failed(
                "The file is a picture of its pages, with no text in it. It can be read on a PC with Windows' text reader.");
    }


    /// <summary>Reads a .docx straight: paragraphs, tabs and table cells.</summary>
    internal static PolicyFileRead Docx(byte[] bytes)
    {
        // A byte array that is not a ZIP throws InvalidDataException here, which Read turns into
        // the damaged-file answer.
        using var archive = new System.IO.Compression.ZipArchive(new MemoryStream(bytes), System.IO.Compression.ZipArchiveMode.Read);
        var entry = archive.GetEntry("word/document.xml");
        if (entry is null)
        {
            return PolicyFileRead.Failed("The file is not a Word document.");
        }
        // DTDs are refused and no resolver is set, so the document cannot pull in outside files or
        // expand entity definitions.
        using var xml = XmlReader.Create(entry.Open(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
        // Direct text (<w:t>) only, not descendant text: attribute values, comments
        // and other extension content are stored as XML text nodes and would otherwise
        // end up in the review (the Fallback skip below only covers the compatibility
        // block).
        var lines = new List<string>();
        var line = new StringBuilder();
        // Only lines with something besides whitespace are kept, so empty paragraphs leave no
        // blank lines behind.
        static void Flush(List<string> done, StringBuilder pending)
        {
            var text = pending.ToString().Trim();
            if (text.Length > 0)
            {
                done.Add(text);
            }
            pending.Clear();
        }
        var inText = false;
        // This is the depth of open table cells, so nested tables still count as being inside a
        // cell.
        var cells = 0;
        while (xml.Read())
        {
            // Markup Compatibility Fallback blocks exist ONLY under the MC 2006 namespace.
            // Only the MC namespace goes away, never a WordprocessingML or other extension
            // element that happens to be named "Fallback".
            if (xml is { NodeType: XmlNodeType.Element, LocalName: "Fallback", NamespaceURI: "http://schemas.openxmlformats.org/markup-compatibility/2006" }
                && !xml.IsEmptyElement)
            {
                // The subtree is read to its end so the outer reader lands on the Fallback's end
                // tag, skipping everything inside it.
                using var subtree = xml.ReadSubtree();
                while (subtree.Read())
                {
                }
            }
            else if ((xml.NodeType is XmlNodeType.Element or XmlNodeType.EndElement)
                     && xml.NamespaceURI is "http://schemas.openxmlformats.org/wordprocessingml/2006/main"
                     or "http://purl.oclc.org/ooxml/wordprocessingml/main")
            {
                // Only WordprocessingML text (Flat OPC uses the fallback-namespace
                // spelling): a .docx carrying other XML parts (customXml, comments,
                // extensions) must not smuggle them into the review text.
                if (xml.NodeType == XmlNodeType.Element)
                {
                    switch (xml.LocalName)
                    {
                        case "t":
                            // A self-closing <w:t/> never gets an end tag, so it must not switch
                            // text on.
                            inText = !xml.IsEmptyElement;
                            break;
                        case "tab":
                            line.Append(' ');
                            break;
                        // Inside a cell a break becomes a space, so the row stays on one line.
                        case "br" or "cr" when cells > 0:
                            line.Append(' ');
                            break;
                        case "br" or "cr":
                            Flush(lines, line);
                            break;
                        // An empty <w:tc/> has no end tag, so counting it would leave the depth
                        // one too high forever.
                        case "tc" when !xml.IsEmptyElement:
                            cells++;
                            break;
                    }
                }
                else if (xml.NodeType == XmlNodeType.EndElement)
                {
                    switch (xml.LocalName)
                    {
                        case "t":
                            inText = false;
                            break;
                        case "p" when cells > 0:
                            // A cell's paragraph that ends on a tab or space, or is empty, adds
                            // nothing, so two cell paragraphs never get a double gap.
                            if (line.Length == 0 || line[^1] is '\t' or ' ')
                            {
                                // Inside the switch this continues the while loop, skipping the
                                // space for this paragraph.
                                continue;
                            }
                            line.Append(' ');
                            break;
                        case "p":
                            Flush(lines, line);
                            break;
                        case "tc":
                            // Clamped at zero so stray end tags cannot make the depth negative and
                            // end up treating table text as paragraphs.
                            cells = Math.Max(0, cells - 1);
                            // Trailing spaces from the cell's paragraphs are dropped so each cell
                            // ends in exactly one tab.
                            while (line.Length > 0 && line[^1] == ' ')
                            {
                                line.Length--;
                            }
                            line.Append('\t');
                            break;
                        case "tr":
                            Flush(lines, line); // a table row is its own line
                            break;
                    }
                }
            }
            else if (inText
                     && xml.NodeType is XmlNodeType.Text or XmlNodeType.SignificantWhitespace or XmlNodeType.Whitespace)
            {
                // Only text inside <w:t> is kept; text elsewhere, such as field codes, is passed
                // over.
                line.Append(xml.Value);
            }
        }
        // The last paragraph's text is still pending if the document ends without a closing
        // paragraph or row.
        Flush(lines, line);
        var text = string.Join("\n", lines);
        // The same letters-count rule as a PDF's pages.
        return HasText([text])
            ? new PolicyFileRead([text], null)
            : PolicyFileRead.Failed("The Word file has no text in it.");
    }
}
