namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One word or phrase the checker is asked never to let a participant's message through over,
/// added and removed by a team member rather than being fixed in a word list or a data file.
///
/// Stored as the phrase itself in one column rather than split into word/phrase rows of its
/// own.
/// </summary>
public class CommunityBlockedWord
{
    /// <summary>
    /// Store key; a phrase is taken off the list by removing its row.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The word or phrase as a team member entered it, kept exactly as typed rather than lower-cased or otherwise tidied.</summary>
    public string Phrase { get; set; } = string.Empty;

    /// <summary>
    /// When the phrase was added; CreatedBy stays null where no team member was recorded.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
}
