namespace Raldalio.Application.Help;

/// <summary>
/// Words that mean the same thing, because we don't know the words.
///
/// A guide exists and its words are right, and people who need it do not
/// find it, because the words they bring are not the guide's.
///
/// Only words that ASK FOR the same things, not ones that can follow from
/// each other.
/// </summary>
public static class HelpSearchWords
{
    /// <summary>
    /// Keys are what people type and values are the guide's own words; lookup ignores case but is
    /// exact, so only listed spellings are expanded. The expansion goes one way only: typing
    /// "repeat" does not find "recurring".
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string[]> Alike =
        new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["recurring"]    = ["repeat", "series"],
            ["recurrence"]   = ["repeat", "series"],
            ["reoccurring"]  = ["repeat", "series"],
            ["canceled"]     = ["cancel"],
            ["canceling"]    = ["cancel"],
            ["cancelation"]  = ["cancel"],
            ["cancellation"] = ["cancel"],
            ["delete"]       = ["remove"],
            ["deleted"]      = ["remove"],
            ["deleting"]     = ["remove"],
            ["appointment"]  = ["shift"],
            ["appointments"] = ["shift"],
            ["visit"]        = ["shift"],
            ["visits"]       = ["shift"],
            ["clock"]        = ["check"],
            ["mileage"]      = ["km"],
            ["kilometres"]   = ["km"],
            ["kms"]          = ["km"],
            ["login"]        = ["sign"],
            ["logout"]       = ["sign"],
            ["color"]        = ["colour"],
            ["organization"] = ["organisation"],
            ["authorization"] = ["authorisation"],
        };
}
