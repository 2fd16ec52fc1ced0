using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The keyed face of the shared desk for attenders — the entry faces over the in-proc bridge.
///
/// A sitting attenders do not carry a login. They carry only a token, minted when their code
/// is entered, which names the stance being played and the attender's own place in it. So the
/// identity that opens the door is the same value that names who is inside it — the model
/// notes under "The token carries a base node on purpose". The endpoints that create the
/// tree sit outside the door; the ones that move the decision along sit inside it.
///
/// Join is the one that crosses the two. A phone that joins is authenticated to no one, so
/// the tree answers for it with the account it has itself: the meeting DSL declares what
/// may create a control, and that declaration stands whether the caller is holding an
/// account or only a sitting. The calling service is what lets a request carrying no
/// identity into a phone surface.
/// </summary>
public interface IMeetingRoomService
{
    /// <summary>
    /// The attender's door. The room code at the entry face is the tree id the session is
    /// named by (the model: "the code is the look-up into it"), so this resolves that tree,
    /// names and matches the reader against its list, and only then opens the session keyed
    /// by code. A code that names no live sitting — or a name the list does not carry — is
    /// one concealed answer, so a caller cannot tell which part was wrong.
    /// </summary>
    /// <param name="callerAddress">
    /// The caller's own address, taken at the entry seam and nowhere else. The
    /// POST /observe that records this reader is made by the desk, never by the reader, so the
    /// address observed there belongs to the desk; reading it at /join is what puts the reader's
    /// place on the tree rather than the desk's.
    /// </param>
    Task<JoinMeetingResponse> JoinAsync(JoinMeetingRequest request, string callerAddress);

    /// <summary>The same door by the other read: the attender's own token, not the code beside it.</summary>
    Task<MeetingPlayStateDto> PlayStateAsync(string code, string token);

    /// <summary>
    /// The answer, the extra-time request, the table pick and the question all carry the code
    /// beside the request, so each is resolved against the same sitting the token was minted for.
    /// </summary>
    Task<MeetingPlayStateDto> AnswerAsync(string code, MeetingAnswerRequest request);
    /// <summary>
    /// Like the answer, this step goes through the token-gated door; a code that names no live
    /// sitting is refused the same way as at join.
    /// </summary>
    Task<MeetingPlayStateDto> AskMoreTimeAsync(string code, MeetingTokenRequest request);
    /// <summary>
    /// Picking a table here only records the request against the sitting; the choice itself stays
    /// with the chair.
    /// </summary>
    Task<MeetingPlayStateDto> PickTableAsync(string code, MeetingPickTableRequest request);
    /// <summary>
    /// The phone's own question tick, keyed by code and token like the other steps on this face.
    /// </summary>
    Task<MeetingPlayStateDto> AskAsync(string code, MeetingAskRequest request);

    /// <summary>
    /// The picture of a set survey question, behind the same door as the rest of the entry
    /// surface. A phone has no account, so the manager's GET has nothing to stand on — this is
    /// the face it goes to instead, and it is token-gated the way every other face here is (the
    /// model: the seat is the authority, not the account). The caller's address is taken at the
    /// seam and nowhere else; the desk's viewing is not recorded against the reader.
    /// </summary>
    Task<(byte[] Bytes, string ContentType)?> PictureAsync(string code, int pictureId, string? callerAddress = null);

    /// <summary>
    /// The desk, as the reader looks at it. The explicit face of polling — "the screen pulls
    /// GET /state" — returning the same snapshot a run deals, which is why the room never
    /// keeps a list of its own.
    /// </summary>
    Task<MeetingScreenStateDto> ScreenAsync(string code, string? callerAddress = null);
}
