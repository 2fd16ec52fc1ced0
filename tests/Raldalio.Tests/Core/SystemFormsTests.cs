/*
 * Checks the seeded system forms: their keys are unique and include every staff review, and the
 * induction form has its weekly sections, steps and fields.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Core;

public class SystemFormsTests
{
    /// <summary>
    /// The induction body is looked up on every use; Single throws unless exactly one seed has the
    /// key "induction".
    /// </summary>
    static FormDefinitionBody Induction => SystemForms.All.Single(s => s.Key == "induction").Body;

    static FormSectionDef Section(string key) => Induction.Sections.Single(s => s.Key == key);

    [Fact]
    public void Seeds_have_unique_keys_and_hold_every_staff_review()
    {
        // Keys must be distinct across seeds, and every staff review key must name one of them.
        Assert.Equal(SystemForms.All.Count, SystemForms.All.Select(s => s.Key).Distinct().Count());
        Assert.All(SystemForms.StaffReviews, k => Assert.Contains(SystemForms.All, s => s.Key == k));
    }

    [Fact]
    public void Each_induction_week_has_its_starter_buddy_and_manager_sections()
    {
        // In each week the answers section belongs to the starter's step and the manager section
        // to the manager's step.
        foreach (var w in new[] { "w1", "w2", "w3", "w4" })
        {
            Assert.Equal(SystemForms.InductionStarter, Section(w + "-answers").Step);
            Assert.Equal(SystemForms.InductionManager, Section(w + "-manager").Step);
        }
        // Week 4 has no activity the buddy checks on shift.
        Assert.DoesNotContain(Induction.Sections, s => s.Key == "w4-buddy");
    }

    [Fact]
    public void An_activity_keeps_its_detail_and_goes_to_the_buddy_or_the_manager()
    {
        // The activity's about field keeps its full paragraph of detail and carries a When
        // condition.
        var about = Section("w1-answers").Fields.Single(f => f.Key == "communityprep-about");
        Assert.Contains("your buddy. With your buddy, prepare", about.Paragraphs.Single());
        Assert.NotNull(about.When);
        // The buddy section holds the same activity as a critical field, and the manager section
        // holds the policy field with its standard.
        Assert.Contains(Section("w1-buddy").Fields, f => f.Key == "communityprep" && f.Critical);
        Assert.Contains(Section("w1-manager").Fields, f => f.Key == "policy" && f.Standard!.StartsWith("Worker locates"));
    }

    [Fact]
    public void Topics_lead_the_week_and_only_the_last_week_asks_readiness()
    {
        // Topics lead week 1, week 4 has no topics field, and only week 4's manager section asks
        // "ready".
        Assert.Equal("w1-topics", Section("w1-answers").Fields[0].Key);
        Assert.DoesNotContain(Section("w4-answers").Fields, f => f.Key == "w4-topics");
        Assert.Contains(Section("w4-manager").Fields, f => f.Key == "ready");
        Assert.DoesNotContain(Section("w3-manager").Fields, f => f.Key == "ready");
    }
}
