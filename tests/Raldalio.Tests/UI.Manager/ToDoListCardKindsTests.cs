using EvtaRel.UI.Manager;

namespace Raldalio.Tests.UI.Manager;

// The dashboard's To do list card (job 8): its heading and face, narrowed to the kinds a cell keeps.
public class ToDoListCardKindsTests
{
    /// <summary>
    /// A null count reads as not counted yet, which is different from zero. Counts get thousands
    /// separators. Past two kinds, Line names the first two and counts the rest, so four kinds read
    /// Forms, Leave and 2 more.
    /// </summary>
    [Theory]
    [InlineData(null, null, "Not counted yet")]
    [InlineData(0, null, "Nothing waiting for you")]
    [InlineData(1, null, "1 thing waiting for you")]
    [InlineData(1234, null, "1,234 things waiting for you")]
    [InlineData(0, "Forms", "None waiting: Forms")]
    [InlineData(3, "Forms|Leave", "3 waiting: Forms and Leave")]
    [InlineData(2, "Forms|Leave|Mail|Plans", "2 waiting: Forms, Leave and 2 more")]
    public void The_face_counts_what_waits_and_names_the_kinds_it_is_narrowed_to(int? count, string? kinds, string line)
    {
        Assert.Equal(line, ToDoListCardKinds.Line(count, kinds?.Split('|')));
    }

    /// <summary>
    /// Only a single kind replaces the default heading; no kinds, or two or more, keep To do list.
    /// </summary>
    [Theory]
    [InlineData(null, "To do list")]
    [InlineData("Forms", "Forms")]
    [InlineData("Forms|Leave", "To do list")]
    public void A_card_narrowed_to_one_kind_takes_its_name(string? kinds, string title)
    {
        Assert.Equal(title, ToDoListCardKinds.Title(kinds?.Split('|')));
    }
}
