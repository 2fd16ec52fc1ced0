/*
 * Adds two private nested records to the partial TrainingDrawer class.
 */
namespace EvtaRel.UI.Training;

public partial class TrainingDrawer
{
    private sealed partial record AttachPlan
    {
    }

    /// <summary>
    /// Records compare by value, so two Steps are equal when all four fields match.
    /// </summary>
    private sealed record Step(string Label, string Date, string State, bool On);
}
