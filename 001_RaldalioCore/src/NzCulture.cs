using System.Globalization;

namespace Raldalio.Core;

/// <summary>
/// The culture Raldalio shows and writes dates in, no matter what the machine serving it is set to:
/// New Zealand English.
/// </summary>
public static class NzCulture
{
    private static CultureInfo Build()
    {
        // The cached culture is read-only, so a clone is taken before any change.
        var c = (CultureInfo)CultureInfo.GetCultureInfo("en-NZ").Clone();
        // September is abbreviated "Sep", in both the standalone and the genitive month names.
        var abbrev = (string[])c.DateTimeFormat.AbbreviatedMonthNames.Clone();
        // Index 8 is the ninth month, counting from zero.
        abbrev[8] = "Sep";
        c.DateTimeFormat.AbbreviatedMonthNames = abbrev;
        // Dates with a day number use the genitive names, so both arrays need the change or "d
        // MMM" still shows the old word.
        var genitive = (string[])c.DateTimeFormat.AbbreviatedMonthGenitiveNames.Clone();
        genitive[8] = "Sep";
        c.DateTimeFormat.AbbreviatedMonthGenitiveNames = genitive;
        // Read-only, so no caller can change the shared culture under the others.
        return CultureInfo.ReadOnly(c);
    }

    /// <summary>Shared and read-only — never mutated, so safe to hand to every formatter at once.</summary>
    public static readonly CultureInfo Nz = Build();
}
