using System;

namespace Raldalio.Client;

// Helpers over the raw message string a form catches and shows next to a
// field, for finding or removing the server reference appended to its end.
public static class InlineErrorText
{
    // The reference id that follows "\n\nReference: " at the end of the
    // string, or null when the string carries none. Only the last such marker
    // counts.
    public static string ReferenceIn(string? message)
    {
        if (message == null)
        {
            return null;
        }

        const string marker = "\n\nReference: ";

        // Searching from the end means an earlier marker inside the server's wording is kept as
        // text, not taken as the reference.
        int at = message.LastIndexOf(marker, StringComparison.Ordinal);
        if (at < 0)
        {
            return null;
        }

        // Everything after the marker is the id; trimming drops trailing whitespace, and a marker
        // followed by nothing or only whitespace yields null rather than an empty id.
        string id = message.Substring(at + marker.Length).Trim();
        return id.Length > 0 ? id : null;
    }

    // The same string with the server reference removed. Where there is no
    // reference this hands back what it was given, untouched.
    public static string WithoutReference(string? message)
    {
        if (message == null)
        {
            return null;
        }

        const string marker = "\n\nReference: ";

        int at = message.LastIndexOf(marker, StringComparison.Ordinal);
        // TrimEnd strips whitespace left before the marker, so "Failed.\n\nReference: X" becomes
        // "Failed.".
        return at < 0 ? message : message.Substring(0, at).TrimEnd();
    }
}
