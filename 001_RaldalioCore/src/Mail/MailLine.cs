using System;

namespace Raldalio.Core.Mail;

/// <summary>
/// Whose the head line of a piece of mail is (the <c>MessageAdresat</c> table): the one's moment it
/// opened, a reply request has been put on it (in Slovak, «výzva»), the one took it back.
/// </summary>
public readonly record struct MailLine(int Id, int SenderUserId, bool AsksReply, DateTime WrittenAt, DateTime ReleaseAt, DateTime? TakenBackAt);
