using System;
using System.Collections.Generic;

namespace Raldalio.Core.Roster;

/// <summary>
/// Whether two places are the same spot, and what travelling between places is taken to
/// cost — nothing, between a place and itself.
/// </summary>
public static class SamePlace
{
	/// <summary>Where someone is based, reduced to what places are compared by.</summary>
	/// <param name="Id">The same Id is always the same place.</param>
	public sealed record Facts(int Id, string Address, double? Lat, double? Lng);

	/// <summary>Whether they are the same place.</summary>
	public static bool Same(Facts a, Facts b)
	{
		// Equal Ids settle it before any coordinates or address are looked at.
		if (a.Id == b.Id)
		{
			return true;
		}
		// The same spot to five decimal places — about a metre — or, lacking that, the same
		// address read the same way: its words, lower-cased, punctuation dropped.
		if (a.Lat is { } latA && a.Lng is { } lngA && b.Lat is { } latB && b.Lng is { } lngB
			&& Math.Round(latA, 5) == Math.Round(latB, 5) && Math.Round(lngA, 5) == Math.Round(lngB, 5))
		{
			return true;
		}
		var ka = AddressKey(a.Address);
		// A blank or punctuation-only address gives null, and null never matches, so two blank
		// addresses are not the same place.
		return ka is not null && ka == AddressKey(b.Address);
	}

	/// <summary>"12/153 The Strand" and "12 153 the strand" are the same address.</summary>
	public static string AddressKey(string address)
	{
		if (string.IsNullOrWhiteSpace(address))
		{
			return null;
		}
		var tokens = new List<string>();
		var word = new System.Text.StringBuilder();
		foreach (var ch in address)
		{
			// Any character that isn't a letter or digit ends a word, which is how "12/153"
			// becomes "12 153".
			if (char.IsLetterOrDigit(ch))
			{
				word.Append(char.ToLowerInvariant(ch));
				continue;
			}
			if (word.Length > 0)
			{
				tokens.Add(word.ToString());
				word.Clear();
			}
		}
		if (word.Length > 0)
		{
			tokens.Add(word.ToString());
		}
		// An address made only of separators has no words and is treated like a blank one.
		return tokens.Count == 0 ? null : string.Join(' ', tokens);
	}

	/// <summary>The same spot at a tenth of a kilometre — what the page treats as the same place.</summary>
	public static bool SameSpot(JourneyRules.Route route) => Math.Round(route.Km, 1) == 0m;

	/// <summary>Nothing driven: no distance and no minutes.</summary>
	public static bool NoDrive(decimal? km, int? driveMinutes) => km == 0m && driveMinutes == 0;

	/// <summary>A route that spends nothing.</summary>
	public static readonly JourneyRules.Route None = new(0m, 0, false);

	/// <summary>
	/// What travelling the route is taken to have spent: nothing, where it ends at the same
	/// spot it began.
	/// </summary>
	public static JourneyRules.Route Counted(JourneyRules.Route route) => SameSpot(route) ? None : route;

	/// <summary>
	/// The same, where the journey is already known. A journey between a place and itself is
	/// answered here; none is given when either end is missing or the journey isn't known.
	/// </summary>
	public static JourneyRules.Route? Between(int? from, int? to, Func<int, int, JourneyRules.Route?> route)
	{
		if (from is not { } a || to is not { } b)
		{
			return null;
		}
		// A place and itself costs nothing even when no route from it to itself has been recorded.
		if (a == b)
		{
			return None;
		}
		// A found route still passes through Counted, so a near-zero distance between different
		// Ids also costs nothing.
		return route(a, b) is { } found ? Counted(found) : null;
	}

	public static JourneyRules.Route? Between(int? from, int? to,
		IReadOnlyDictionary<(int, int), JourneyRules.Route> routes) =>
		Between(from, to, (a, b) => routes.TryGetValue((a, b), out var route) ? route : null);
}
