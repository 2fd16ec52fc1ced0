namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// Where someone is among the questions of one sheet: which are answered, which is open now.
///
/// The marks are written to a shared store, so a finished question stays marked when the sheet leaves the
/// screen and comes back.
/// </summary>
public sealed class AsmtProgression
{
    /// <summary>
    /// The store is fetched on every use rather than held, so a list swapped out by its owner is
    /// always the one read.
    /// </summary>
    private readonly Func<List<string>> _store;
    private readonly string _prefix;
    private string _current;
    /// <summary>
    /// A separate flag, because a null current is a valid place (nothing left to do) and must not
    /// fall back to the first open question.
    /// </summary>
    private bool _currentSet;

    /// <param name="store">The list the marks are kept in, shared with whoever needs to know a question is marked.</param>
    /// <param name="prefix">The prefix the store's entries are kept under.</param>
    public AsmtProgression(IEnumerable<string> keys, Func<List<string>> store, string prefix)
    {
        Keys = keys.ToList();
        _store = store;
        _prefix = prefix;
    }

    /// <summary>Say which questions there are, in the order they are walked.</summary>
    /// <remarks>The place is kept, so the question that was open stays open.</remarks>
    public void SetKeys(IEnumerable<string> keys) => Keys = keys.ToList();

    /// <summary>Every question of this sheet, in the order someone would meet them.</summary>
    public IReadOnlyList<string> Keys { get; private set; }

    /// <summary>Whether a question is marked done.</summary>
    public bool IsDone(string key) => _store().Contains(_prefix + key);

    /// <summary>How many of <see cref="Keys"/> are done.</summary>
    public int DoneCount => Keys.Count(IsDone);

    /// <summary>
    /// The question open now - the first question not yet done, until one is opened or completed.
    /// After that it stays where it was put.
    /// </summary>
    public string Current => _currentSet ? _current : Keys.FirstOrDefault(k => !IsDone(k));

    /// <summary>How a heading should say where this question stands.</summary>
    public AsmtFoldState StateOf(string key) =>
        Current == key ? AsmtFoldState.Now : IsDone(key) ? AsmtFoldState.Done : AsmtFoldState.Todo;

    /// <summary>Open a question.</summary>
    public void Open(string key)
    {
        _current = key;
        _currentSet = true;
    }

    /// <summary>The next question after this one that is not done, wrapping round. Without moving the place.</summary>
    public string NextAfter(string key)
    {
        // A key not in the list falls back to the first undone question.
        var i = Keys.ToList().IndexOf(key);
        if (i < 0) return Keys.FirstOrDefault(k => !IsDone(k));
        // Example: keys A B C D with B done, after C: D, then A, B; the key itself is checked last
        // as never, it is skipped.
        return Keys.Skip(i + 1).Concat(Keys.Take(i)).FirstOrDefault(k => !IsDone(k));
    }

    /// <summary>
    /// Mark a question done and open the next one.
    /// <para>Returns whether the question was newly marked.</para>
    /// </summary>
    public bool Complete(string key)
    {
        var store = _store();
        var added = false;
        if (!store.Contains(_prefix + key))
        {
            store.Add(_prefix + key);
            added = true;
        }
        // After completing the last undone question the place becomes null, so no question shows
        // as open now.
        _current = NextAfter(key);
        _currentSet = true;
        return added;
    }

    /// <summary>Take a question's mark back off.</summary>
    public bool Reopen(string key) => _store().Remove(_prefix + key);
}
