using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Drawer;

public partial class BookKindSeg
{
    /// <summary>Single, group, supervision or block out, as one <see cref="Mode"/> per option.</summary>
    public enum Mode { Single, Group, Supervision, BlockOut }

    /// <summary>The kind being made.</summary>
    [Parameter] public Mode Value { get; set; }

    /// <summary>Whether supervision is offered.</summary>
    [Parameter] public bool OffersSupervision { get; set; }

    /// <summary>Whether block out time is offered.</summary>
    [Parameter] public bool OffersBlockOut { get; set; }

    /// <summary>A new <see cref="Mode"/> the user chose.</summary>
    [Parameter] public EventCallback<Mode> OnPick { get; set; }

    /// <summary>
    /// Built fresh on each read: Single and Group always come first, and Supervision and Block out
    /// appear only when their flags are set.
    /// </summary>
    private IReadOnlyList<DsSegment.Option> Offered
    {
        get
        {
            // Option values are the enum names, because the segment hands back a string that
            // Enum.Parse turns into a Mode.
            var list = new List<DsSegment.Option>
            {
                new(nameof(Mode.Single), "Single shift"),
                new(nameof(Mode.Group), "Group shift"),
            };
            if (OffersSupervision) { list.Add(new(nameof(Mode.Supervision), "Supervision")); }
            if (OffersBlockOut) { list.Add(new(nameof(Mode.BlockOut), "Block out time")); }
            return list;
        }
    }

    /// <summary>
    /// Picking the kind already shown raises nothing, so the parent never resets the draft for a
    /// click that changes nothing.
    /// </summary>
    private Task PickAsync(Mode m) => m == Value ? Task.CompletedTask : OnPick.InvokeAsync(m);
}
