using System;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Replay;

/// <summary>
/// What a subject note's content reduces to, so two requests to create the same note can be
/// recognised as one.
/// </summary>
/// <remarks>
/// Only what is in the fields is hashed: not the way the note was sent, and not its timestamps,
/// which differ between a phone's outbox, a web call and a resend.
/// </remarks>
public static class NoteContent
{
    /// <summary>
    /// This goes into both the preimage and the prefix, so changing it stops every stored hash from
    /// matching.
    /// </summary>
    public const string Version = "n1";

    public static string Hash(int subjectId, int authorId, int categoryId, int tierId,
        string? title, string? body)
    {
        var t = Title(title);
        var b = Words(body);
        // Lengths PREFIX the variable fields so that no two different create bodies produce
        // the same preimage by moving a character from one into the other.
        var basis = $"{Version}\n{subjectId}\n{authorId}\n{categoryId}\n{tierId}\n{t.Length}:{t}\n{b.Length}:{b}";
        // The result is "n1:" followed by 64 lowercase hex characters.
        return Version + ":" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(basis))).ToLowerInvariant();
    }

    /// <summary>
    /// The comparison is exact and ordinal. A stored value without this version's prefix never
    /// matches.
    /// </summary>
    public static bool Matches(string? stored, int subjectId, int authorId, int categoryId,
        int tierId, string? title, string? body) =>
        stored is not null && stored.StartsWith(Version + ":", StringComparison.Ordinal)
        && string.Equals(stored, Hash(subjectId, authorId, categoryId, tierId, title, body),
            StringComparison.Ordinal);

    /// <summary>
    /// The title is only trimmed, so null and "" hash the same.
    /// </summary>
    public static string Title(string? title) => (title ?? "").Trim();

    // Line endings and surrounding whitespace only: internal words are left as given.
    public static string Words(string? body) => (body ?? "").Replace("\r\n", "\n").Trim();
}
