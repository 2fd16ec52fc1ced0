using Raldalio.Client;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// The grammar check behind every widget.
///
/// One place, because the widgets must not drift apart on it.
///
/// **What it is for.** Proofreading - spelling, grammar and punctuation - and nothing else. The text is sent
/// to the server's adjust endpoint with a proofread instruction, and what comes back is put in house style
/// and corrected (<see cref="PlanGrammar.HouseStyle"/>, <see cref="PlanGrammar.Correct"/>).
///
/// **The failure is said in line.** When Raldalio cannot be reached, the field is still corrected locally,
/// and the proposal carries a note saying that spelling was not checked.
/// </summary>
public static class AsmtGrammarCheck
{
    /// <summary>
    /// The instruction forbids rewording so the proposal differs from the input only by
    /// corrections, and the widgets can show it as a proofread.
    /// </summary>
    private const string Proofread =
        "Proofread only. Correct spelling, grammar and punctuation, and nothing else. Do not reword, " +
        "reorder, shorten, lengthen, reformat, split into bullets or change the voice. Keep every word " +
        "that is not an error exactly as it is. Write any contraction out in full (do not, cannot, I am), " +
        "except inside quotation marks.";

    /// <summary>One check of one piece of wording, into the shape every widget understands.</summary>
    public static async Task<Components.DsGrammarProposal> RunAsync(IRaldalioApiClient api, string text, string label)
    {
        try
        {
            var result = await api.AdjustPlanTextAsync(new Raldalio.Application.DTOs.Plan.PlanTextAdjustRequest
            {
                Text = text,
                FieldLabel = label,
                Instruction = Proofread
            });
            // House style runs before the local correction, so the server's output is normalised
            // before contractions and punctuation are applied.
            return Components.DsGrammarProposal.From(text,
                PlanGrammar.Correct(PlanGrammar.HouseStyle(result.Text)).Text, null);
        }
        catch (Exception)
        {
            return Components.DsGrammarProposal.From(text, PlanGrammar.Correct(text).Text,
                "Raldalio could not be reached, so spelling was not checked. Only punctuation and contractions were.");
        }
    }
}
