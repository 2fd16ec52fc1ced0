using Raldalio.Application.DTOs.Notes;
using Raldalio.Client.Offline;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Everything the hold is asked to keep about a note that could not be answered: the person it
/// is about, whether that is a client or someone on the payee side, WHOSE record it would have been,
/// the book it is filed under and how it goes to people, the request exactly as it would have been
/// sent, and the sign-in it went out on.
/// </summary>
/// <param name="AuthorUserId">The person the note would be read as having written.</param>
/// <param name="SubjectId">The client or the user on the payee side.</param>
/// <param name="SubjectKind">Whether the subject is a client or someone on the payee side.</param>
/// <param name="Whose">WHOSE record it is, readably: the "for" line, named from the record in hand.</param>
/// <param name="Category">The book the note would be filed under, as NAMED (never a ticked number).</param>
/// <param name="Tier">How it goes to people, as NAMED.</param>
/// <param name="Request">What would have been sent: the words, the book, the tick, and the id that
/// holds across a replayed send.</param>
/// <param name="SentOn">The sign-in the note went out on; it is kept only while that is still the one here.</param>
public sealed record HeldNoteToKeep(
    int AuthorUserId,
    int SubjectId,
    UserType SubjectKind,
    string Whose,
    string Category,
    string Tier,
    SavePersonNoteRequest Request,
    HeldNoteSignIn SentOn);
