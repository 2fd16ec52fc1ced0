using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Writing;
using Raldalio.Client;
using Raldalio.Client.Modules;
using Raldalio.Client.Profile;
using Raldalio.Core.Modules;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Forms.Phone;

// The whole of one check done by hand: what is asked, what comes about, when nobody is reachable,
// whether the button shows at all, and what honestly says there is nothing to offer. Here so that
// the field and the document word it the same way.
public static class PhoneGrammar
{
    public const string CheckWords = "Check punctuation and spelling";
    public const string Title = "Punctuation and spelling";
    public const string Reading = "Raldalio is reading the punctuation and spelling…";
    public const string AlreadyRight = "The punctuation and spelling are already right.";
    public const string NoWording = "No wording changed.";
    public const string Stale = "The box has changed since this was read.";
    public const string UndoWords = "Undo the corrections";

    // Whether the check is offered at all, by the writing check permission.
    public static bool MayCheck(UserPermissionsDto me, ModuleLookups? owners = null) =>
        ModuleSurfaces.May(me, "WRITING_CHECK_SEND", owners);

    // Whether it may, asked of the server; no answer counts as no.
    public static async Task<bool> MayCheckAsync(IRaldalioApiClient api)
    {
        try
        {
            // Each call asks the server afresh, so a permission changed meanwhile is seen.
            return MayCheck(await api.GetCurrentUserPermissionsAsync());
        }
        catch
        {
            // Any failure, a dropped connection included, hides the check rather than offering one
            // that cannot run.
            return false;
        }
    }

    // When nobody could answer, the punctuation is still corrected here and the spelling is said
    // to be unchecked.
    public static async Task<DsGrammarProposal> CheckAsync(IRaldalioApiClient api, string text, string label)
    {
        // Too-long text is refused before any call; InvalidOperationException is what FailureWords
        // shows as it stands.
        if (text.Length > 20000)
            throw new InvalidOperationException(
                $"This is longer than {20000:N0} characters, so it was not checked.");

        try
        {
            var r = await api.CheckWritingAsync(new WritingCheckRequest { Text = text, FieldLabel = label });

            // The server's text is put into house style and punctuation-corrected here, and the
            // proposal compares that against the original.
            return DsGrammarProposal.From(text, PlanGrammar.Correct(PlanGrammar.HouseStyle(r.Text)).Text);
        }
        catch
        {
            // Only a failure of the call or of building the result lands here; the length check
            // above is outside the try, so it still throws.
            return DsGrammarProposal.From(text, PlanGrammar.Correct(text).Text,
                "Raldalio could not be reached, so spelling was not checked. Only punctuation and contractions were.");
        }
    }

    // What to say when a check does not answer: refusals are theirs to say, anything else said
    // to have changed nothing.
    public static string FailureWords(Exception ex) =>
        ex.IsRefusal() || ex is InvalidOperationException
            ? ex.Message
            : "Raldalio could not check this just now, so nothing was changed. " + ex.ToUserMessage();

    // What some corrections come to.
    public static string Count(DsGrammarProposal? proposal) => proposal is null
        ? string.Empty
        : proposal.Fixes.Count == 0 ? "Nothing to correct"
        : proposal.Fixes.Count == 1 ? "1 correction"
        : $"{proposal.Fixes.Count} corrections";

    // Whether undoing an earlier answer should still be offered: while the box still holds what
    // that answer put there or gave up.
    public static bool UndoStands(string? undo, string applied, string? value) =>
        undo is { } gave && (value == applied || value == gave);
}
