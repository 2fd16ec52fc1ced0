using Raldalio.Client;

namespace EvtaRel.UI.Forms;

/// <summary>The signed-in person's forms owed, counted once and shared, so every
/// screen can show the count without opening the list.</summary>
public sealed class FormsOwed
{
    public int? Count { get; private set; }

    /// <summary>False until the list has been asked for once. A
    /// zero counted is a clean answer; a null that is not counted is one we have
    /// not had yet.</summary>
    public bool Counted { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Listeners fire only on a real change, so repeated refreshes with the same count do not
    /// redraw screens.
    /// </summary>
    public void Set(int? count)
    {
        if (Count == count) return;
        Count = count;
        Changed?.Invoke();
    }

    public void Clear()
    {
        // Counted is reset before Set, so listeners told of the null already see an uncounted
        // state.
        Counted = false;
        Set(null);
    }

    /// <summary>One read of the list, from the page's batch when it carries the
    /// count, otherwise from the API.</summary>
    public async Task RefreshAsync(IRaldalioApiClient api, bool standsThroughOutage = false, ScreenBundle? screen = null)
    {
        // Set before the read, so a failed read still counts as asked and a null means "could not
        // count".
        Counted = true;
        try
        {
            // The batch is used only when it says it holds the count; otherwise this costs a
            // separate API call.
            var owed = screen?.Has("forms-owed") == true
                ? await screen.FormsOwedAsync()
                : await api.GetFormsOwedAsync();
            Set(owed.Count);
        }
        catch (ConnectivityException) when (standsThroughOutage)
        {
            // Left alone, so the count still standing goes on being shown.
        }
        catch
        {
            // A shell that cannot count shows no count, rather than a stale one.
            Set(null);
        }
    }
}
