/*
 * Turns a profile record's access DTO into a view model for a profile section's access requests.
 * Through From, it copies the deciders and the pending or declined request, converts request dates
 * with the supplied function, and indexes section labels, owner text and reason-locked keys by
 * section key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Roles;

namespace EvtaRel.UI.Profile;

public sealed record SectionRequests(
    int Length,
    IReadOnlyList<RequestAccessButton.AccessDecider> Deciders,
    bool EveryDecider,
    string NoDeciders,
    SectionRequests.Waiting? Pending,
    SectionRequests.Refused? Declined)
{
    /// <summary>
    /// Left as an empty map when the record is built without From.
    /// </summary>
    public IReadOnlyDictionary<string, string> Labels { get; init; } = new Dictionary<string, string>();

    public IReadOnlyDictionary<string, string> OwnPeople { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// From fills this with section keys for which access.WantsReason is true, compared ordinally.
    /// </summary>
    public IReadOnlySet<string> ReasonLocked { get; init; } = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// Builds the view of a record's access state, with request dates converted by <paramref name="toLocal"/>.
    /// </summary>
    public static SectionRequests From(ProfileRecordAccessDto access, Func<DateTime, DateTime> toLocal) => new(
        Length: access.Length ?? access.DefaultSpan,
        Deciders: access.Deciders.Select(d => new RequestAccessButton.AccessDecider(d.UserId, d.Name, d.Position)).ToList(),
        EveryDecider: access.EveryDecider,
        NoDeciders: access.NoDeciders,
        Pending: access.Pending is { } p ? new Waiting(p.ToName, toLocal(p.SentOn), p.What, p.Days, p.SectionKeys) : null,
        Declined: access.Declined is { } r ? new Refused(r.ByName, toLocal(r.On), r.SectionKeys) : null)
    {
        // Duplicate section keys keep the first entry's values, since GroupBy keeps source order.
        Labels = access.Sections.GroupBy(s => s.Key).ToDictionary(g => g.Key, g => g.First().Label),
        OwnPeople = access.Sections.GroupBy(s => s.Key).ToDictionary(g => g.Key, g => g.First().OwnPeople),
        ReasonLocked = access.Sections.Select(s => s.Key).Where(access.WantsReason).ToHashSet(StringComparer.Ordinal)
    };

    /// <summary>
    /// When built by From, SentOn is already converted by toLocal.
    /// </summary>
    public sealed record Waiting(string ToName, DateTime SentOn, string What, int Days, IReadOnlyList<string> SectionKeys);

    public sealed record Refused(string ByName, DateTime On, IReadOnlyList<string> SectionKeys);
}
