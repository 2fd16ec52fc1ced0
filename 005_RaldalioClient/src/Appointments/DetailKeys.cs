namespace Raldalio.Client.Appointments;

// How the arrow keys move among a shift's board cards - up and left back a card, down
// and right on. The list wraps at the ends.
public static class DetailKeys
{
    /// The card an arrow key takes the roster to, or none where it is not one of
    /// those keys. A single card wraps to itself, which is the same thing where
    /// there is nowhere else to go.
    public static int? Step(string key, int count, int at) => count > 0 ? key switch
    {
        "ArrowDown" or "ArrowRight" => (at + 1) % count,
        "ArrowUp" or "ArrowLeft" => (at - 1 + count) % count,
        _ => null
    } : null;
}
