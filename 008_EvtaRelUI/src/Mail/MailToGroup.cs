using Raldalio.Application.DTOs.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// A group or team picked into a new thread's To line: who it brought, so the chosen people can
/// show as one chip and be taken off together. People taken off one by one stay listed, as left
/// out.
/// </summary>
public sealed class MailToGroup
{
    /// <summary>"kind:id", as the group pick offers it.</summary>
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public List<MailPersonPickDto> People { get; set; } = [];

    /// <summary>Whether the chip shows who is in it.</summary>
    public bool Open { get; set; }

    /// <summary>How many of the group are among the chosen.</summary>
    public int In(IReadOnlyList<MailPersonPickDto> chosen) =>
        People.Count(p => chosen.Any(c => c.UserId == p.UserId));

    /// <summary>The chosen people no group holds: each gets a chip of their own.</summary>
    public static IEnumerable<MailPersonPickDto> OnTheirOwn(IReadOnlyList<MailPersonPickDto> chosen, IReadOnlyList<MailToGroup> groups) =>
        chosen.Where(c => groups.All(g => g.People.All(p => p.UserId != c.UserId)));

    /// <summary>The chosen less everyone the group brought; the group is no longer recorded.</summary>
    public static List<MailPersonPickDto> Without(IReadOnlyList<MailPersonPickDto> chosen, List<MailToGroup> all, MailToGroup group)
    {
        all.Remove(group);
        return chosen.Where(c => group.People.All(p => p.UserId != c.UserId)).ToList();
    }

    /// <summary>After the chosen change: a group none of whose people is chosen any more goes.</summary>
    public static void Tidy(List<MailToGroup> groups, IReadOnlyList<MailPersonPickDto> chosen) =>
        groups.RemoveAll(g => g.In(chosen) == 0);
}
