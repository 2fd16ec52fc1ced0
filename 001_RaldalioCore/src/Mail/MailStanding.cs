using System;

namespace Raldalio.Core.Mail;

/// <summary>One person reading a piece of mail: whether it is up to her (<see cref="Listed"/>), when it is up to her (<see cref="Activity"/>), and whether she has not looked at it yet (<see cref="Unread"/>) (in Slovak, «adresát»).</summary>
public readonly record struct MailStanding(bool Listed, DateTime Activity, bool Unread, bool AsksYou, bool YouAsked, bool Pending, bool Away, bool Answered = false, bool Idle = false);
