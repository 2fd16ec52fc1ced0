using Raldalio.Application.DTOs.Notes;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Offline;

/// <summary>
/// A note the person wrote, while it waits to leave the device: the same request the
/// connected save posts, and when it was written. <see cref="Summary"/> lets the held work
/// be listed without reading the body.
/// </summary>
public sealed record HeldNoteAdd(
    OfflineAccount Account,
    int AuthorUserId,
    int SubjectId,
    UserType SubjectKind,
    string Summary,
    SavePersonNoteRequest Request,
    DateTime WrittenAtUtc,
    DateTime? LastServerSeenUtc);
