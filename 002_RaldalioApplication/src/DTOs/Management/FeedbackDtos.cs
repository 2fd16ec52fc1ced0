using Raldalio.Application.DTOs.Common;

namespace Raldalio.Application.DTOs.Management;

/// <summary>The environment + session context captured with a comment.</summary>
public sealed record FeedbackFact(string Label, string Value);

/// <summary>One timestamped step of the comment's reason chain.</summary>
public sealed record FeedbackStep(
    DateTime At,
    string Kind,
    string Text,
    int? Status = null,
    int? Ms = null);

/// <summary>A reference to a specific data record a comment was made against.</summary>
public sealed record FeedbackRecordRef(string Kind, string Id)
{
    /// <summary>
    /// Renders as kind, space, hash, then id; for Kind "order" and Id "42" this gives "order #42".
    /// Empty parts stay empty.
    /// </summary>
    public override string ToString() => Kind + " #" + Id;
}

/// <summary>A drawn comment marker.</summary>
public sealed record FeedbackBox(double X, double Y, double W, double H);
