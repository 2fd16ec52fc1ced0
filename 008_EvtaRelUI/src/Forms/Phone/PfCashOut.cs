using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>The gate's reading of the balance left after the cash-out being recorded.</summary>
/// <param name="Preview">The server's reading; null until one has been worked out.</param>
/// <param name="Loading">True while the first reading is on its way.</param>
/// <param name="Failure">Why the balance could not be read, or null.</param>
/// <param name="Waiting">Why a reading is not yet possible, or null.</param>
public sealed record PfCashOut(
    LeaveCashOutPreviewDto? Preview,
    bool Loading = false,
    string? Failure = null,
    string? Waiting = null);

/// <summary>
/// The reading of a filing that removes balance, re-read whenever the answers that decide it change.
/// </summary>
public static class PfCashOutRules
{
    /// <summary>
    /// Shown when no leave kind has been picked, in place of a reading.
    /// </summary>
    public const string WaitingWords = "Choose the leave to cash out to see your balance.";
    /// <summary>
    /// Used when the server answers with nothing rather than failing, so no earlier picture is
    /// kept.
    /// </summary>
    public const string NoPreviewWords = "The balance could not be read for this form.";

    /// <summary>The filing this reading is for.</summary>
    public static bool IsCashOut(string typeKey) => string.Equals(typeKey, "leavepayout", StringComparison.Ordinal);

    /// <summary>The questions the reading decides on.</summary>
    public static bool Feeds(string key) => key is "type" or "weeks" or "days";

    /// <summary>The parts that reach the server with the picture.</summary>
    public static bool IsPart(string key) => key == "bal";

    /// <summary>
    /// True while a reading has something to base its picture on: the form still being filled in, or the filing
    /// written.
    /// </summary>
    public static bool Previews(FormRecordState state) => state is FormRecordState.Draft or FormRecordState.Submitted;

    /// <summary>
    /// Asks the server what a cash-out built from these answers would leave, or a waiting reading when the form
    /// has nothing to ask about yet. An unreadable balance does not turn the form into an error: the last picture
    /// is kept with the reason beside it.
    /// </summary>
    public static async Task<PfCashOut> ReadAsync(
        IRaldalioApiClient api, FormRecordDto record, IReadOnlyDictionary<string, FormValue> answers,
        PfCashOut? last)
    {
        // Only the first picked key counts; an absent "type" answer or an empty pick gives null
        // here.
        string? kind = answers.GetValueOrDefault("type")?.Keys.FirstOrDefault();
        // Without a known leave kind there is nothing to ask, so no call is made and no earlier
        // picture is carried over.
        if (LeaveCashOutRules.TypeOf(kind) == null)
            return new PfCashOut(null, Waiting: WaitingWords);
        try
        {
            // The null check above guarantees kind is set here, and the filing's own row id goes
            // along with the amount asked.
            var preview = await api.PreviewLeaveCashOutAsync(kind!, LeaveCashOutRules.AskOf(answers).Amount, record.Row.Id);
            return preview == null
                ? new PfCashOut(null, Failure: NoPreviewWords)
                : new PfCashOut(preview);
        }
        catch (Exception ex)
        {
            // Keeps the last picture, if any, so a passing failure leaves the balance on screen
            // with the reason beside it.
            return new PfCashOut(last?.Preview, Failure: "The balance could not be read: " + ex.ToClause());
        }
    }

    /// <summary>A figure as the form words it: the current figure, then the change.</summary>
    public static string Figure(LeaveCashOutLineDto line)
        => line.After == null ? line.Now : line.Now + " → " + line.After;

    /// <summary>The ceiling the filing must stay under, in words.</summary>
    public static string MaxLine(LeaveCashOutPreviewDto p) => "You can cash out up to " + p.MaxWords + ".";
}
