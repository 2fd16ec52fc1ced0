namespace EvtaRel.UI.Training;

/// <summary>Runs an attach over a batch of rows and reports what stays when one fails.</summary>
public static class TrainingAttachRun
{
    /// <summary>Runs <paramref name="attach"/> over each row, giving it marks it sets as it goes; a failure after a row has been recorded, or after an earlier row got through, surfaces as a <see cref="PartlyAttachedException"/>, any other failure propagates unchanged. Returns how many got through.</summary>
    public static async Task<int> EachAsync<T>(IReadOnlyList<T> rows, Func<T, TrainingAttachMarks, Task> attach, Func<T, string> person)
    {
        // Counts rows that finished, so on a failure it equals the index of the failing row.
        var done = 0;
        // Owners whose new course has been made, shared by every row of the run.
        var saved = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var row in rows)
        {
            // Fresh marks per row, so a row's Recorded or Uploading state never carries into the
            // next row.
            var marks = new TrainingAttachMarks(saved);
            try
            {
                await attach(row, marks);
            }
            catch (Exception ex) when (done > 0 || marks.IsRecorded)
            {
                // Names the person only when this row's record exists although its attach failed.
                var recordedFor = marks.IsRecorded ? person(row) : null;
                // Both wordings are built now because the marks and count are only known here.
                throw new PartlyAttachedException(done, rows.Count, recordedFor, TrainingWords.PartlyAttached(done, rows.Count, recordedFor, ex, other: false, marks.InUpload), TrainingWords.PartlyAttached(done, rows.Count, recordedFor, ex, other: true, marks.InUpload), ex);
            }
            done++;
        }
        return done;
    }
}

/// <summary>What an attach run's callbacks say about their own progress.</summary>
public sealed class TrainingAttachMarks(ISet<object>? saved = null)
{
    readonly ISet<object> _saved = saved ?? new HashSet<object>(ReferenceEqualityComparer.Instance);

    public bool IsRecorded { get; private set; }

    public bool InUpload { get; private set; }

    /// <summary>The record has been made.</summary>
    public void Recorded() => IsRecorded = true;

    /// <summary>The file is going up now.</summary>
    public void Uploading() => InUpload = true;

    /// <summary>The upload landed.</summary>
    public void Uploaded() => InUpload = false;

    /// <summary>The owner row whose course this row is being recorded on, while the scope lasts.</summary>
    public object? Working { get; private set; }

    /// <summary>Notes that this row is being recorded on <paramref name="owner"/>'s course until the scope ends.</summary>
    public IDisposable At(object? owner)
    {
        Working = owner;
        return new Scope(this);
    }

    /// <summary>This row's record is made, and so is <paramref name="owner"/>'s course.</summary>
    public void MarkSaved(object? owner)
    {
        Recorded();
        if (owner is not null) _saved.Add(owner);
    }

    /// <summary>Whether an earlier row of the run has made <paramref name="owner"/>'s course.</summary>
    public bool OwnerSaved(object? owner) => owner is not null && _saved.Contains(owner);

    sealed class Scope(TrainingAttachMarks marks) : IDisposable
    {
        public void Dispose() => marks.Working = null;
    }
}
