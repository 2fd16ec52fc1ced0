using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.UI.Services;

/// <summary>
/// A page left earlier in this visit, as the route it lives at and the word its link gave it.
/// </summary>
public sealed record PageVisit(string Route, string Name);

/// <summary>
/// Where the visit came from, kept where anyone can read it rather than handed up a chain of
/// pages. Dispose it with the page it belongs to.
/// </summary>
public sealed class PageHistory : IDisposable
{
    /// <summary>
    /// How far back the list reaches.
    /// </summary>
    public const int Kept = 30;

    private readonly NavigationManager _nav;
    private readonly List<PageVisit> _left = [];
    private string _route;
    private string _path;
    private string? _name;

    // set when Back navigates, because that is the one navigation that takes a visit off the list
    private int? _backTo;

    /// <summary>
    /// The route open at construction is the present; a name comes only when Here is called.
    /// </summary>
    public PageHistory(NavigationManager nav)
    {
        _nav = nav;
        _route = RouteOf(nav.Uri);
        _path = PathOf(_route);
        nav.LocationChanged += OnLocationChanged;
    }

    /// <summary>The name a link gave to the page now open, when one of its own links did.</summary>
    /// <param name="route">the route the link points at; only questions on the address already open, so another page on the screen - still mounted, or the one behind a waiting overlay - cannot speak for it</param>
    /// <param name="name">what it calls the page there</param>
    public void Here(string route, string? name = null)
    {
        var asked = RouteOf(_nav.ToAbsoluteUri(route).ToString());
        // A call for another path is ignored, so a page still mounted under another one cannot
        // rename the page now open.
        if (!SamePath(PathOf(asked), _path)) return;
        _route = asked;
        if (name is { Length: > 0 }) _name = name;
    }

    /// <summary>The page Back would return to.</summary>
    public PageVisit? Previous => _left.Count > 0 ? _left[^1] : null;

    /// <summary>What Back reads: where it goes and what a link called that page, read together so the name and the destination are of one visit.</summary>
    public string BackLabel(string fallbackName) => "Back to " + (Previous?.Name ?? fallbackName);

    /// <summary>Back the way the visit came.</summary>
    public void Back(string fallbackRoute)
    {
        var previous = Previous;
        if (previous == null)
        {
            // nothing this visit - the open came first, or the page was loaded on its own address
            _nav.NavigateTo(fallbackRoute);
            return;
        }
        // The index is checked in OnLocationChanged; if the navigation lands elsewhere it counts
        // as a forward visit.
        _backTo = _left.Count - 1;
        _nav.NavigateTo(previous.Route);
    }

    /// <summary>Forget the visit; the screen has moved on for a reason that is not a link.</summary>
    public void Clear()
    {
        _left.Clear();
        _backTo = null;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        var route = RouteOf(e.Location);
        var path = PathOf(route);
        // The marker is read and cleared first so it applies only to the navigation right after
        // Back.
        var backTo = _backTo;
        _backTo = null;

        // A change to the query alone keeps the same page; only the route is updated and nothing
        // is added to the list.
        if (SamePath(path, _path))
        {
            _route = route;
            return;
        }
        // Returning to that index takes it and everything after it off the list, so Back twice
        // goes two pages back.
        if (backTo is { } index && index < _left.Count && SamePath(PathOf(_left[index].Route), path))
            // Back: the page it returned to becomes the present and comes off the list,
            // together with anything after it
            _left.RemoveRange(index, _left.Count - index);
        else
        {
            // The page being left is stored under the name a link gave it, or else the name its
            // path suggests.
            _left.Add(new PageVisit(_route, _name ?? NameOf(_path)));
            // The oldest visits go first; the list never holds more than 30.
            if (_left.Count > Kept) _left.RemoveRange(0, _left.Count - Kept);
        }
        _route = route;
        _path = path;
        _name = null;
    }

    /// <summary>Application-relative, without the fragment.</summary>
    private string RouteOf(string uri) => "/" + _nav.ToBaseRelativePath(uri).Split('#')[0];

    private static string PathOf(string route)
    {
        // "/orders/?x=1" and "/orders" both become "/orders", and an empty path becomes "/".
        var path = route.Split('?')[0].TrimEnd('/');
        return path is { Length: > 0 } ? path : "/";
    }

    private static bool SamePath(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The word a link would have used; sections are found by their route, same as the sidebar finds them, with the two that have no section named directly.</summary>
    public static string NameOf(string path)
    {
        // Only the first segment counts: "/orders/12" is named after "orders".
        var first = path.TrimStart('/').Split('/')[0];
        if (first.Length == 0) return "Dashboard";
        if (string.Equals(first, "settings", StringComparison.OrdinalIgnoreCase)) return "Settings";
        return AppLayout.CentreName(first) ?? "the last page";
    }

    /// <summary>Detach from whatever opened this visit; called on dispose.</summary>
    internal Action? Unhook { get; set; }

    public void Dispose()
    {
        // Without unsubscribing, the navigation manager keeps this instance alive and still calls
        // it.
        _nav.LocationChanged -= OnLocationChanged;
        Unhook?.Invoke();
        Unhook = null;
    }
}
