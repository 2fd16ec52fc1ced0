namespace EvtaRel.Hybrid;

/// <summary>
/// Where <see cref="WebViewPdfExport"/> saves a page as a PDF: the user's Documents folder, under
/// the name the page gives with the characters a file name cannot hold made '_'. A name already
/// there is kept unless the page asked to replace it: the new file takes " (2)", " (3)" ...
/// </summary>
public static class PdfSavePlace
{
    public static string Folder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    public static string PathFor(string folder, string fileName, bool replace)
    {
        var leaf = new string(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        if (leaf.Length == 0)
            leaf = "document.pdf";
        var path = Path.Combine(folder, leaf);
        for (var n = 2; !replace && File.Exists(path); n++)
            path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(leaf)} ({n}){Path.GetExtension(leaf)}");
        return path;
    }
}
