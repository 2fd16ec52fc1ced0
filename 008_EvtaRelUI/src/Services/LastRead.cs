using Raldalio.Client;

namespace EvtaRel.UI.Services;

/// <summary>
/// The last thing read from the service, kept between openings of a screen, so a
/// screen shows what it last knew instead of looking for it.
///
/// This is what makes the app keep going when the service cannot be reached. It asks
/// <see cref="ICacheIsolation"/> rather than checking for a browser, so it does not
/// need to know what kind of app it is in - and in the app where isolation lets
/// nothing in, <see cref="Get{T}"/> never finds anything. Nothing here caches responses.
/// </summary>
public sealed class LastRead
{
    /// <summary>
    /// Asked on every read and keep, so isolation switching on hides what was kept without clearing
    /// it.
    /// </summary>
    private readonly ICacheIsolation _isolation;
    private readonly Dictionary<string, object> _kept = new();
    /// <summary>
    /// Guards the dictionary and the generation together, so a keep never lands between a clear and
    /// its generation bump.
    /// </summary>
    private readonly Lock _gate = new();
    private int _generation;

    public LastRead(ICacheIsolation isolation) => _isolation = isolation;

    public bool TryGet<T>(string key, out T? value) where T : class
    {
        lock (_gate)
        {
            // A value kept under the same key as another type is treated as absent rather than
            // thrown on.
            if (!_isolation.NoStore && _kept.TryGetValue(key, out var found) && found is T typed)
            {
                value = typed;
                return true;
            }
        }
        value = null;
        return false;
    }

    public T? Get<T>(string key) where T : class => TryGet<T>(key, out var value) ? value : null;

    /// <summary>How many times what is kept has been cleared.</summary>
    /// <remarks>
    /// Comparing a read's answer with what is already on screen cannot be what decides
    /// whether a keep may be overtaken: two reads exist precisely because they may
    /// answer differently, so the later screen truth never equals the earlier light
    /// truth even over identical data, and a passive read would always overwrite an
    /// action's result. What separates <i>this</i> light from <i>that</i> one is
    /// whether everything was cleared in between — and only this service knows that.
    /// </remarks>
    public int Generation
    {
        get
        {
            lock (_gate) return _generation;
        }
    }

    public void Keep<T>(string key, T value) where T : class => Keep(key, value, null);

    /// <summary>
    /// Keep the answer to a read that began at <paramref name="generation"/> — or
    /// offer nothing if everything has been cleared since, in which case <i>it</i>
    /// is the stale thing and must not replace the fresher answer an action got.
    /// </summary>
    public void Keep<T>(string key, T value, int? generation) where T : class
    {
        // Under isolation nothing is stored at all, so reads after it switches off start empty.
        if (_isolation.NoStore)
        {
            return;
        }
        lock (_gate)
        {
            // A read that began before a clear is dropped, for example begun at generation 3 after
            // one clear moved it to 4.
            if (generation is { } begot && begot != _generation)
            {
                return;
            }
            // Replaces any earlier value for the key; the last keep wins.
            _kept[key] = value;
        }
    }

    /// <summary>
    /// Whether this screen has been brought up since the last sign-in - and so
    /// whether opening it again should offer what it kept.
    ///
    /// A screen is a component, and bringing one up again is a fresh instance: a
    /// field held on it starts empty, so "show what I had" and "a second screen
    /// knows the first one opened" cannot both be said on that field. It lives
    /// here instead, and <see cref="Clear"/> takes it down with the rest.
    /// </summary>
    public bool Opened { get; set; }

    public void Clear()
    {
        lock (_gate)
        {
            _kept.Clear();
            _generation++;
            // Opened is reset inside the lock along with the lists, so a screen after sign-out
            // never sees kept data as already opened.
            Opened = false;
        }
    }

    /// <summary>
    /// The names lists are kept under. Kept here so two screens can never cache
    /// the same list under different keys and show its records twice or not at all.
    /// </summary>
    public static class Keys
    {
        /// <summary>The person's own form on their site — not the forms list.</summary>
        public const string FormsViewer = "forms.viewer";
        public const string FormsList = "forms.list";
        public const string RosterCentre = "roster.centre";
        public const string CommsCentre = "comms.centre";
        public const string Governance = "governance.centre";
        /// <summary>The residential properties list, and each property's own bed view.</summary>
        public const string HousesCentre = "residential.houses";
        /// <summary>Your organisation's properties, separate to the houses you run.</summary>
        public const string PropertyCentre = "property.centre";
    }
}
