using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>The kilometre step's words and values: the ids and option values its picker uses, and what it
/// says about the methods offered and the one seen before.</summary>
public static class DetailKm
{
    /// <summary>The id of an offered method's radio, by its place in the list.</summary>
    public static string AvailableId(int index) => "avd-km-opt-" + index.ToString(CultureInfo.InvariantCulture);

    /// <summary>A method as the page's data attributes carry it: its number.</summary>
    public static string Wire(this KmMethod m) => ((int)m).ToString(CultureInfo.InvariantCulture);

    /// <summary>The place list's value for a place: "t:" and the tap's id for a tapped place, else the place's id.</summary>
    public static string AppliedValue(ApptKmAltDto place)
        => place.Tap is { } tap ? "t:" + tap.Id : place.Id.ToString(CultureInfo.InvariantCulture);

    /// <summary>What stands under the methods: none can be taken, or none is decided yet; null when neither.</summary>
    public static string? RankNote(ApptKmOptionsDto k)
        => k.Options.Count > 0 && k.Options.All(o => !o.Available) ? "None of these methods can be taken for this shift."
            : !k.Decided ? "Not decided yet: the km are paid by " + DetailMileage.Method(k.Method).ToLowerInvariant() + " until a method is chosen."
            : null;

    /// <summary>The method seen before, when it is the one paid, with its km: null without km.</summary>
    public static string? Quote(KmMethod m, decimal? km, string? recent)
        => km is { } k ? DetailMileage.Method(m) + (recent is null ? "" : ", as seen " + recent) + ": " + DetailWords.Km(k) : null;

    /// <summary>The method seen before, named with its note: null when there is neither a note nor a time.</summary>
    public static string? Named(KmMethod m, string? note, string? recent)
        => string.IsNullOrWhiteSpace(note) && recent is null ? null
            : "Seen before" + (recent is null ? "" : " " + recent) + ": " + DetailMileage.Method(m) + (string.IsNullOrWhiteSpace(note) ? "" : " · " + note.Trim());
}

/// <summary>The banner a shift's kind asks for above the methods: the standard method the board proposes.</summary>
public sealed record DetailRequirement(int Kind, KmMethod Method)
{
    /// <summary>The proposed method while none is decided; null once one is, or where none is proposed.</summary>
    public static DetailRequirement? Of(int kind, ApptKmOptionsDto k)
        => !k.Decided && k.Options.FirstOrDefault(o => o.Proposed && o.Available) is { } o ? new DetailRequirement(kind, o.Method) : null;

    public static string? Words(DetailRequirement want) => "The standard for this kind of shift is " + DetailMileage.Method(want.Method).ToLowerInvariant() + ".";
}

/// <summary>Where an offered method's km stand among the others that have km: 1 is the shortest.</summary>
public sealed record DetailRanked(int Rank, int Of)
{
    /// <summary>Null for a method without km, or when it is the only one with km.</summary>
    public static DetailRanked? Showing(ApptKmOptionsDto k, ApptKmOptionDto o)
    {
        if (o.Km is not { } km) return null;
        var with = k.Options.Where(x => x.Available && x.Km is not null).ToList();
        return with.Count < 2 ? null : new DetailRanked(with.Count(x => x.Km < km) + 1, with.Count);
    }
}
