/*
 * Holds the export sources and printable documents that pages register, at most one of each per
 * owner, and raises SourcesChanged when either list changes. It also counts open menus, raising
 * MenusChanged only when that count crosses zero.
 */
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Services;

public sealed class ExportHub
{
    /// <summary>One place a page's report can be exported from.</summary>
    public sealed record Source(
        object Owner,
        Func<string> Label,
        Func<string> Note,
        Func<Task<string>> Save,
        Func<ElementReference>? Anchor = null);

    /// <summary>One open document worth printing.</summary>
    public sealed record Document(
        object Owner,
        Func<string> Label,
        Func<Task<string>> Open,
        string? Title = null,
        Func<ElementReference>? Anchor = null);

    private readonly List<Source> _sources = new();
    private readonly List<Document> _documents = new();
    private int _menus;

    public IReadOnlyList<Source> Sources => _sources;
    public IReadOnlyList<Document> Documents => _documents;
    public bool HasMenu => _menus > 0;

    public event Action? SourcesChanged;
    public event Action? MenusChanged;

    public void Register(Source source)
    {
        // Owners compare by reference, and a repeat registration is dropped with no event.
        if (_sources.Any(s => s.Owner == source.Owner))
            return;                          // first come first served, by owner

        _sources.Add(source);
        SourcesChanged?.Invoke();
    }

    public void Register(Document document)
    {
        if (_documents.Any(d => d.Owner == document.Owner))
            return;

        _documents.Add(document);
        SourcesChanged?.Invoke();
    }

    public void Unregister(object owner)
    {
        // The + makes both removals run, so an owner with a source and a document loses both and
        // only one event fires.
        if (_sources.RemoveAll(s => s.Owner == owner) + _documents.RemoveAll(d => d.Owner == owner) > 0)
            SourcesChanged?.Invoke();
    }

    public void MenuArrived()
    {
        _menus++;
        // Going from 0 to 1 raises the event, while going from 1 to 2 stays silent.
        if (_menus == 1) MenusChanged?.Invoke();
    }

    public void MenuLeft()
    {
        // Calls at zero are ignored, which keeps the count from going negative.
        if (_menus == 0) return;

        _menus--;
        if (_menus == 0) MenusChanged?.Invoke();
    }
}
