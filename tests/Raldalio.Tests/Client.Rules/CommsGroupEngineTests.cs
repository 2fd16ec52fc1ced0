/*
 * Checks how CommsGroupEngine turns a saved main-screen filter into group rules, and which fields
 * Change sends when a draft is compared with the saved group.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;

namespace Raldalio.Tests.Client.Rules;

/// <summary>How a group saved from the main screen becomes rules, and what a change sends.</summary>
public class CommsGroupEngineTests
{
    [Fact]
    public void A_saved_filter_becomes_one_rule_a_column()
    {
        var filter = new CommsGroupFilterDto
        {
            Picks = new() { ["kind"] = ["Next of kin", "None"], ["team"] = ["Blue"] },
            LeftOut = ["team"],
            Ranges = new() { ["age"] = new() { From = "18", To = "old" } },
        };

        // Each filter column yields one rule. The kind picks become one type rule holding the
        // three contact types shown, and a left-out team becomes a not rule. The age range keeps
        // its numeric From as Min and leaves Max null for the unreadable To.
        var rules = CommsGroupEngine.FromFilter(filter);

        Assert.Collection(rules,
            r => Assert.Equal(("type", "is", "Family or friend,Professional,Other contact"), (r.Field, r.Op, string.Join(",", r.Values))),
            r => Assert.Equal(("team", "not", "Blue"), (r.Field, r.Op, string.Join(",", r.Values))),
            r => Assert.Equal(("age", 18, (int?)null), (r.Field, r.Min, r.Max)));
    }

    [Fact]
    public void A_change_sends_name_and_sharing_only_when_they_changed()
    {
        var saved = new CommsGroupDraft { Id = 1, Name = "Choir", Shared = true };
        var same = CommsGroupEngine.Change(saved, saved.Clone(), []);
        var draft = saved.Clone();
        draft.Name = " Singers ";
        draft.Shared = false;
        var changed = CommsGroupEngine.Change(saved, draft, []);

        // Unchanged name and sharing come back null, so nothing is sent for them, while a changed
        // name is trimmed before it is sent.
        Assert.Equal((null, null), (same.Name, same.IsShared));
        Assert.Equal(("Singers", false), (changed.Name, changed.IsShared));
    }
}
