using System;
using System.Linq;
using Raldalio.Application.Common;
using Raldalio.Application.DTOs.Services;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Display-format helpers the person-profile screens share. Profile display
/// text reads <see cref="NotRecorded"/> where nothing is recorded — never an
/// em dash or a placeholder GUID. Any text passed here gets HTML-encoded by
/// Blazor, so callers pass display text directly, never a <c>MarkupString</c>.
/// </summary>
internal static class ProfileFormat
{
    /// <summary>Display text for a field nothing is recorded against.</summary>
    public const string NotRecorded = "Not recorded";

    /// <summary>
    /// A known value with status — a card cell or an overview row. Empty
    /// values read <see cref="NotRecorded"/>; a recorded label is never
    /// empty, so a known row is exactly "it has a value".
    /// </summary>
    public static ProfileField Field(string label, string? value) =>
        new(label, Text(value), IsRecorded: value?.Length > 0);

    /// <summary>
    /// An expected field nothing is recorded against — the gap cell the
    /// legacy grid shows to prompt a fill rather than hiding an empty slot.
    /// </summary>
    public static ProfileField Gap(string label) =>
        new(label, NotRecorded, IsRecorded: false, IsSchemaGap: true);

    /// <summary>The value, or <see cref="NotRecorded"/> when it is empty.</summary>
    public static string Text(string? value) =>
        string.IsNullOrEmpty(value) ? NotRecorded : value;

    /// <summary>A date as the screens render it — <c>7 Jan 2024</c>.</summary>
    public static string Day(DateTime date) => date.ToString("d MMM yyyy");

    /// <summary>A month as the screens render it — <c>Jan 2024</c>.</summary>
    public static string Month(DateTime date) => date.ToString("MMM yyyy");

    /// <summary>Age in whole years as of today.</summary>
    public static int Age(DateTime dob)
    {
        // Read today once, so the year difference and the birthday check use the same date.
        var today = DateTime.Today;
        var years = today.Year - dob.Year;
        // The birthday has not come yet this year. For example, born 10 Mar 2000 and checked on 1
        // Mar 2024 gives 24, then 23. A 29 Feb birthday counts as reached on 1 Mar, not on 28 Feb.
        if (dob.Date > today.AddYears(-years))
        {
            years--;
        }

        return years;
    }

    /// <summary>
    /// The date when it's real — the legacy UI's default-date placeholders
    /// (year 1900) and absent values both read as no date.
    /// </summary>
    public static DateTime? RealDate(DateTime? date) =>
        date is { Year: > 1900 } real ? real : null;

    /// <summary>
    /// Joins the parts that exist — the null-aware, middle-dot separated
    /// meta line a header takes, so an absent parent yields a short line
    /// rather than a dangling separator.
    /// </summary>
    public static string? JoinMeta(params string?[] parts) 
        => JoinParts(" · ", parts);

    /// <summary>
    /// Joins the parts that exist — the null-aware, separator-parameterized sibling
    /// of <see cref="JoinMeta"/>, so a dangling separator never shows.
    /// </summary>
    public static string? JoinParts(string separator, params string?[] parts)
    {
        // Null and empty parts are both dropped, so no separator ever sits next to an empty slot.
        var kept = parts.Where(p => p is { Length: > 0 }).ToList();
        // Returns null rather than an empty string when nothing is left, so callers can skip the
        // whole line.
        return kept.Count > 0 ? string.Join(separator, kept) : null;
    }

    /// <summary>Splits a flat token: <c>NonBinary</c> → <c>Non-binary</c>,
    /// <c>CivilUnionPartner</c> → <c>Civil union partner</c>.</summary>
    public static string Humanize(string enumName) => enumName switch
    {
        "NonBinary" => "Non-binary",
        "DDI" => "DDI",
        _ => string.Concat(enumName.Select((c, i) =>
            i > 0 && char.IsUpper(c) ? " " + char.ToLowerInvariant(c) : c.ToString()))
    };

    /// <summary>The first whitespace-delimited word — the given name out of a
    /// full name, the legacy UI's address form word (<c>name?.Split(' ').First()</c>).</summary>
    public static string? FirstWord(string? value) =>
        value?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

    /// <summary>
    /// Splits an alert's free-text note into a headline and the detail under
    /// it — a line break first, then a sentence boundary past a line's worth
    /// of text, so a clinical alert's record of triage steps reads as lead
    /// headline plus structured detail rather than one wall (the figma's
    /// allergy alert). A short note stays a single headline.
    /// </summary>
    public static (string Headline, string? Detail) SplitAlertNote(string note)
    {
        // Trimming first means a leading or trailing line break never splits the note.
        var text = note.Trim();
        var breakAt = text.IndexOfAny(['\r', '\n']);
        // After the trim a break cannot sit at index 0, so this catches every interior line break.
        if (breakAt > 0)
        {
            return (text[..breakAt].Trim(), Detail(text[breakAt..]));
        }

        // Notes of up to 180 characters count as one line's worth and are never split.
        if (text.Length <= 180)
        {
            return (text, null);
        }

        // This searches backwards from index 180, so the headline ends at the last sentence that
        // starts within the first line's worth.
        var sentenceAt = text.LastIndexOf(". ", 180, StringComparison.Ordinal);
        // A break at index 40 or earlier would leave a stub headline, so the note stays whole
        // instead. The headline keeps its full stop.
        return sentenceAt > 40
            ? (text[..(sentenceAt + 1)], Detail(text[(sentenceAt + 1)..]))
            : (text, null);

        static string? Detail(string value)
        {
            // Returns null when only whitespace follows the break, so callers never show an empty
            // detail.
            var detail = value.Trim();
            return detail.Length > 0 ? detail : null;
        }
    }
}
