using System;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One dot in the Status-strip timeline: an instant worth noting between the bucket
/// ticks - a deploy, or a stall that opened during the window. Where the ticks say
/// HOW FAST, marks say WHAT CHANGED.
/// </summary>
/// <param name="Kind">What the mark is - deploy or stall.</param>
/// <param name="AtUtc">The instant, UTC.</param>
/// <param name="Label">Short human text - the build's message, or the stall's headline query.</param>
/// <param name="StallId">The id of the stall row that a STALL mark links to; null on a deploy.</param>
/// <param name="BucketStartUtc">The bucket a DEPLOY mark aligns with (the bucket containing
/// the deploy); null on a stall.</param>
public sealed record ServerMark(
    ServerMarkKind Kind,
    DateTime       AtUtc,
    string         Label,
    long?          StallId,
    DateTime?      BucketStartUtc);
