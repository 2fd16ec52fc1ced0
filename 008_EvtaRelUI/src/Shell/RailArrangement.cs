using Raldalio.Client;
using Raldalio.Core.Rail;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The member's rail layout, held here, read synchronously everywhere, and
/// announced on change. It is cleared on sign-out so that a shared device
/// does not keep one member's layout for the next.
/// </summary>
public sealed class RailArrangement
{
    /// <summary>The kept layout. Null means nothing is kept, so the default
    /// order applies.</summary>
    public RailLayout? Kept { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Pulls the member's kept layout. A failure leaves the layout as it was.
    /// </summary>
    public async Task LoadAsync(Raldalio.Client.IRaldalioApiClient api)
    {
        // Any failure, not only network ones, keeps the current layout and raises no Changed.
        try { Set(await api.GetMyRailAsync()); }
        catch (Exception) { }
    }

    public void Clear() => Set(null);

    /// <summary>The rail in order from what is offered now and what is kept.</summary>
    public IReadOnlyList<RailSlot> Arrange(IReadOnlyList<string> available)
        => RailLayoutRules.Arrange(available, Kept);

    /// <summary>
    /// Applies an arrange request and saves the result at once. If the save
    /// fails, the layout goes back to what it was before and a message is
    /// returned.
    /// </summary>
    public async Task<string?> ApplyAsync(
        Raldalio.Client.IRaldalioApiClient api, DsShellRail.RailArrange ask,
        IReadOnlyList<string> available)
    {
        var before = Kept;
        if (ask.Kind == "reset")
        {
            // The reset shows at once; if the server call fails, the earlier layout is put back.
            Set(null);
            try { await api.ResetMyRailAsync(); return null; }
            catch (Exception) { Set(before); return "Your rail was not put back. Try again in a moment."; }
        }

        var current = RailLayoutRules.Complete(available, Kept);
        // Every part by its own key, so a group may name a reading already in
        // it: answered in place, nothing held twice.
        var already = RailLayoutRules.Arrange(available, Kept).SelectMany(s => s.IsGroup
                ? s.Members.Append(s.GroupId)
                : (IEnumerable<string>)[s.Key])
            .ToHashSet(StringComparer.Ordinal);
        // A kind that is unknown, or one missing its name or group, falls back to current, so
        // nothing is saved.
        var next = ask.Kind switch
        {
            "new-group" when ask.Name is { } name
                => RailLayoutRules.NewGroup(current, ask.Id, name, RailLayoutRules.NewGroupId()),
            "add-to-group" when ask.Group is { } group
                => RailLayoutRules.MoveToGroup(current, ask.Id, group),
            "take-out" => RailLayoutRules.TakeOut(current, ask.Id),
            "ungroup" => RailLayoutRules.Ungroup(current, ask.Id),
            "rename" when ask.Name is { } name => RailLayoutRules.Rename(current, ask.Id, name),
            "pin" => RailLayoutRules.PinToTop(current, ask.Id),
            "up" => RailLayoutRules.Move(current, ask.Id, -1, already),
            "down" => RailLayoutRules.Move(current, ask.Id, +1, already),
            "place" when ask.Group is { } group => RailLayoutRules.Place(current, ask.Id, group),
            _ => current
        };
        // This relies on the rules returning the same instance when nothing changes, so a no-op
        // move makes no save call.
        if (ReferenceEquals(next, current)) return null;
        Set(next);
        // Setting first shows the change at once. The server's reply then replaces it, and each
        // Set raises Changed.
        try { Set(await api.SetMyRailAsync(next)); return null; }
        catch (Exception) { Set(before); return "Your rail was not saved. Try again in a moment."; }
    }

    private void Set(RailLayout? layout)
    {
        Kept = layout;
        // Changed fires on every Set, including a rollback to the same value.
        Changed?.Invoke();
    }
}
