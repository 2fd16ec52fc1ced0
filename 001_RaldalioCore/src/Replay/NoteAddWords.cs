/*
 * Text a user sees when a replayed note was already sent with different words.
 */
namespace Raldalio.Core.Replay;

public static class NoteAddWords
{
    public const string SentWithOtherWords = "This note was already sent with different words, so it was not added again. Copy your words, then add them as a new note or as an edit of the note that was sent.";
}
