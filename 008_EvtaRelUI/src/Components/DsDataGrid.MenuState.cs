using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The open context menu: where it was opened, on which row and column, and whether it lists
    /// the row's actions only (opened from the row's action button) or the copy items too.
    /// </summary>
    private sealed record MenuState(double X, double Y, TRow Row, string ColKey, bool ActionsOnly);
}
