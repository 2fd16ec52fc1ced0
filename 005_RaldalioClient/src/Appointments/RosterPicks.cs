using System.Linq;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The roster remembers the last set of people it showed and a list of
/// named views. Everything here is a pure decision on the set it is given.
/// </summary>
public static class RosterPicks
{
    /// <summary>
    /// The views list is copied, so the roster passed in is never changed; only Last is rebuilt.
    /// </summary>
    public static RosterPicksDto WithLast(RosterPicksDto picks, string? title, IEnumerable<int> people) =>
        new()
        {
            Last = new RosterPickDto
            {
                Name = RosterPickRules.CleanName(title) ?? "",
                People = RosterPickRules.CleanPeople(people)
            },
            Views = picks.Views.ToList()
        };

    public static RosterPickDto? Find(RosterPicksDto picks, string? name) =>
        picks.Views.FirstOrDefault(v => RosterPickRules.SameName(v.Name, name));

    /// <summary>
    /// Why a view cannot be saved, in English, or null when it can.
    /// </summary>
    public static string? CannotSave(RosterPicksDto picks, string? name, IReadOnlyCollection<int> people)
    {
        var clean = RosterPickRules.CleanName(name);
        if (clean is null)
        {
            return "Name the view first.";
        }
        if (people.Count == 0)
        {
            return "Tick someone to save a view.";
        }
        // The cap applies only to a new name. With 12 views kept, re-saving one of those names
        // still passes because it replaces rather than adds.
        if (Find(picks, clean) is null && picks.Views.Count >= 12)
        {
            return "You can keep 12 views. Remove one to save another.";
        }
        return null;
    }

    /// <summary>
    /// Save a view, replacing any view of the same name. Re-saving a
    /// name is how one is changed; there is no separate edit.
    /// </summary>
    public static RosterPicksDto Save(RosterPicksDto picks, string? name, IEnumerable<int> people)
    {
        // Save enforces none of the rules in CannotSave, so it will store an empty name or an
        // empty set if it is given them.
        var view = new RosterPickDto { Name = RosterPickRules.CleanName(name) ?? "", People = RosterPickRules.CleanPeople(people) };
        var views = picks.Views.ToList();
        var at = views.FindIndex(v => RosterPickRules.SameName(v.Name, view.Name));
        if (at >= 0)
        {
            // A replaced view keeps its place in the list, so the order of views is stable across
            // edits.
            views[at] = view;
        }
        else
        {
            views.Add(view);
        }
        return new RosterPicksDto { Last = picks.Last, Views = views };
    }

    /// <summary>
    /// Every view matching the name is removed, not only the first.
    /// </summary>
    public static RosterPicksDto Drop(RosterPicksDto picks, string? name) =>
        new()
        {
            Last = picks.Last,
            Views = picks.Views.Where(v => !RosterPickRules.SameName(v.Name, name)).ToList()
        };

    /// <summary>
    /// Whether saving this name would replace a view already kept.
    /// Null when the name is new, so the caller says nothing.
    /// </summary>
    public static string? ReplacesLine(RosterPicksDto picks, string? name)
    {
        var clean = RosterPickRules.CleanName(name);
        RosterPickDto? found;
        if (clean is null || (found = Find(picks, clean)) is null)
        {
            return null;
        }
        // This shows the name as stored, which may differ from what was typed if SameName matches
        // looser spellings.
        return $"Replaces your view {found.Name}.";
    }
}
