using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// The save affordance's faces, decided in one place rather than
/// wearing the same ternary in each of the dialog's panels.
/// </summary>
public static class DsSaveButtonFace
{
    /// <summary>What the button says while the fields are locked over a save.</summary>
    public const string SavingWord = "Saving";

    /// <summary>The confirmation after a recorded save.</summary>
    public const string SavedWord = "Saved";

    /// <summary>The busy button's content: spinner (in flight only) beside the word.</summary>
    public static RenderFragment Busy(bool saved) => builder =>
    {
        // The spinner appears only while the save is in flight; the saved face shows the word
        // alone.
        if (!saved)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ss-spin");
            // The spinner is decorative; screen readers hear only the word.
            builder.AddAttribute(2, "aria-hidden", "true");
            builder.CloseElement();
        }
        // Sequence 3 is used in both faces, so the text keeps its frame whether or not the spinner
        // was emitted.
        builder.AddContent(3, saved ? SavedWord : SavingWord);
    };
}
