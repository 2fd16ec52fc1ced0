namespace EvtaRel.UI.Training;

/// <summary>Runs an attach over a batch of rows and reports what stays when one fails.</summary>
public static class TrainingAttachRun
{
    /// <summary>Runs <paramref name="attach"/> over each row, giving it marks it sets as it goes; a failure after a row has been recorded, or after an earlier row got through, surfaces as a <see cref="PartlyAttachedException"/>, any other failure propagates unchanged. Returns how many got through.</summary>
    public static async Task<int> EachAsync<T>(IReadOnlyList<T> rows, Func<T, TrainingAttachMarks, Task> attach, Func<T, string> person)
    {
        // Counts rows that finished, so on a failure it equals the index of the failing row.
        var done = 0;
        foreach (var row in rows)
        {
            // Fresh marks per row, so a row's Recorded or Uploading state never carries into the
            // next row.
            var marks = new TrainingAttachMarks();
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
public sealed class TrainingAttachMarks
{
    public bool IsRecorded { get; private set; }

    public bool InUpload { get; private set; }

    /// <summary>The record has been made.</summary>
    public void Recorded() => IsRecorded = true;

    /// <summary>The file is going up now.</summary>
    public void Uploading() => InUpload = true;

    /// <summary>The upload landed.</summary>
    public void Uploaded() => InUpload = false;
}
