/*
 * Checks that PlanRoutineGauge.Tells and RuleWords agree. The rule words are exactly "Tracked
 * only, nobody is told" whenever Tells is false.
 */
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.Assessment;

public class PlanRoutineGaugeTests
{
    /// <summary>
    /// The rows read as follows. MustDo always tells. A timed ShouldDo task tells at 8 of 10 but
    /// not at 12 of 10. An AsNeeded task tells when given a count of times, but not when given a
    /// done/out-of pair.
    /// </summary>
    [Theory]
    [InlineData(MyPlanRoutinePriority.MustDo, MyPlanPreferredTime.Morning, null, null, null, true)]
    [InlineData(MyPlanRoutinePriority.ShouldDo, MyPlanPreferredTime.Morning, 8, 10, null, true)]
    [InlineData(MyPlanRoutinePriority.ShouldDo, MyPlanPreferredTime.Morning, 12, 10, null, false)]
    [InlineData(MyPlanRoutinePriority.ShouldDo, MyPlanPreferredTime.AsNeeded, null, null, 2, true)]
    [InlineData(MyPlanRoutinePriority.ShouldDo, MyPlanPreferredTime.AsNeeded, 8, 10, null, false)]
    public void A_task_tells_exactly_when_its_rule_words_name_someone_told(
        MyPlanRoutinePriority priority, MyPlanPreferredTime time, int? done, int? outOf, int? times, bool tells)
    {
        Assert.Equal(tells, PlanRoutineGauge.Tells(priority, time, done, outOf, times));
        Assert.Equal(!tells, PlanRoutineGauge.RuleWords(priority, time, done, outOf, times, null) == "Tracked only, nobody is told");
    }
}
