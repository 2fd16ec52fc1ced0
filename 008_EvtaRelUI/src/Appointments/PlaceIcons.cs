using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The marks for where a shift starts and where it finishes, kept in one place so every
/// roster card draws them alike: a filled circle for the start, a flag for the finish.
/// </summary>
public static class PlaceIcons
{
    /// <summary>
    /// aria-hidden keeps screen readers off the mark, and currentColor makes it follow the
    /// surrounding text colour.
    /// </summary>
    public static readonly RenderFragment Start =
        b => b.AddMarkupContent(0,
            "<svg class=\"pl-ic\" viewBox=\"0 0 16 16\" fill=\"currentColor\" aria-hidden=\"true\">"
            + "<circle cx=\"8\" cy=\"8\" r=\"4.5\"></circle></svg>");

    /// <summary>
    /// The finish flag is drawn as a stroke with no fill, at the same 16 by 16 size as the start
    /// circle.
    /// </summary>
    public static readonly RenderFragment Finish =
        b => b.AddMarkupContent(0,
            "<svg class=\"pl-ic\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" "
            + "stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
            + "<path d=\"M4 14V2.5h8l-1.6 2.5L12 7.5H4\"></path></svg>");

    /// <summary>The mark of an address typed for one shift only: a map pin.</summary>
    public static readonly RenderFragment Typed =
        b => b.AddMarkupContent(0,
            "<svg class=\"pl-ic\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" "
            + "stroke-width=\"1.7\" aria-hidden=\"true\">"
            + "<path d=\"M8 14.5s4.5-4.2 4.5-7.5a4.5 4.5 0 0 0-9 0c0 3.3 4.5 7.5 4.5 7.5z\"></path>"
            + "<circle cx=\"8\" cy=\"7\" r=\"1.6\"></circle></svg>");

    /// <summary>A saved place's mark: the initials of its name.</summary>
    public static RenderFragment For(string name) =>
        b => b.AddContent(0, Raldalio.Client.Appointments.DrawerSearch.Initials(name));

    /// <summary>The line under an address typed for one shift only.</summary>
    public static string ForAddress(string address) => "Just this shift · " + address;
}
