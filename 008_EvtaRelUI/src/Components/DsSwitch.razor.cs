using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>A labeled on/off control. A real <c>button</c> with <c>role="switch"</c>,
/// not an input: a switch should commit the moment it is flipped, and a button carries
/// <c>disabled</c>, keyboard activation, and screen-reader naming without ceremony.</summary>
public partial class DsSwitch : ComponentBase
{
    /// <summary>The on/off state, reported back through <see cref="OnChanged"/>.</summary>
    [Parameter] public bool On { get; set; }

    /// <summary>Raised with the <em>new</em> state when the switch is toggled. The consumer
    /// applies it; the switch renders whatever it is then given.</summary>
    [Parameter] public EventCallback<bool> OnChanged { get; set; }

    /// <summary>Caption shown while on. Defaults to "On".</summary>
    [Parameter] public string OnLabel { get; set; } = "On";

    /// <summary>Caption shown while off. Defaults to "Off".</summary>
    [Parameter] public string OffLabel { get; set; } = "Off";

    /// <summary>Accessible name. With no <c>LabelledBy</c> either, set this.</summary>
    [Parameter] public string AriaLabel { get; set; }

    /// <summary>Id of an element that names the switch for assistive tech.</summary>
    [Parameter] public string LabelledBy { get; set; }

    /// <summary>Id of an element that describes what the switch does.</summary>
    [Parameter] public string DescribedBy { get; set; }

    /// <summary>Native tooltip.</summary>
    [Parameter] public string Title { get; set; }

    /// <summary>Render the compact size.</summary>
    [Parameter] public bool Small { get; set; }

    /// <summary>Disable the switch.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Appended to the switch's CSS classes.</summary>
    [Parameter] public string Class { get; set; }

    /// <summary>The tour step this switch belongs to, for a guided walk-through.</summary>
    [Parameter] public string Tour { get; set; }

    /// <summary>Any further HTML attributes, applied to the switch element.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object> Extra { get; set; }

    /// <summary>
    /// Disabled is checked here as well as on the element, so a click that still reaches the
    /// handler while disabled raises nothing. The switch never flips On itself: it reports the
    /// negated value and waits for the owner to pass the new state back, so an owner that ignores
    /// OnChanged leaves the switch where it was.
    /// </summary>
    private Task ToggleAsync() => Disabled ? Task.CompletedTask : OnChanged.InvokeAsync(!On);
}
