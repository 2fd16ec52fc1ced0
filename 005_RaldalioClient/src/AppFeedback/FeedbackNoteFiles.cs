using Raldalio.Core.Diagnostics;

namespace Raldalio.Client.AppFeedback;

/// <summary>What decides whether a chosen file may go with a support note, and what the sent line says.</summary>
public static class FeedbackNoteFiles
{
    /// <summary>Why the picked files cannot go with the note, or null when they can.</summary>
    public static string? PickRefusal(IReadOnlyCollection<FeedbackFilePick> already, IReadOnlyCollection<(string Name, long Bytes)> picked)
    {
        var problems = FeedbackFiles.Problems(
            [.. already.Select(f => (f.Name, f.Size)), .. picked]);
        return problems is null || problems.Count == 0 ? null : problems[0];
    }

    public static FeedbackFilePick Pick(string name, byte[] bytes)
        => new(name.Trim(), FeedbackFiles.ContentTypeOf(name) ?? "application/octet-stream", bytes);

    /// <summary>
    /// Sends each file; a call that fails is LISTED, never thrown - the note already exists, and
    /// answering the button with nothing when half the proof failed to go is a lie of silence.
    /// </summary>
    public static async Task<List<string>> SendAsync(IRaldalioApiClient api, int noteId, IEnumerable<FeedbackFilePick> files)
    {
        var missed = new List<string>();
        foreach (var file in files)
        {
            try { await api.UploadDocumentAsync("FeedbackNote", noteId.ToString(), "Attachment", file.Name, file.ContentType, file.Bytes); }
            catch (Exception ex) when (ex is not OperationCanceledException) { missed.Add(file.Name); }
        }
        return missed;
    }

    /// <summary>The line shown once the note is sent: "Sent." / "Sent. 1 file went with it." /
    /// "Sent. 3 files went with it.", then the files that did not go, with "that file" when
    /// only one went wrong.</summary>
    public static string SentLine(string done, int attached, IReadOnlyList<string> missed)
    {
        // Failed files are subtracted from the attempted ones; with none left, only the done text
        // is shown.
        var went = attached - missed.Count;
        var sent = went <= 0 ? done
                 : went == 1 ? done + " 1 file went with it."
                 : $"{done} {went} files went with it.";
        if (missed.Count == 0) return sent;
        var which = string.Join(", ", missed);
        return $"{sent} {which} did not go. Add to it again with {(missed.Count == 1 ? "that file" : "those files")}.";
    }
}
