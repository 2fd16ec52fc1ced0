using Raldalio.Application.DTOs.Documents;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>Holds what the carer attached until the carer saves.</summary>
public sealed record PendingFile(string Name, string ContentType, byte[] Bytes, string? Note = null, string? Category = null)
{
    /// <summary>How big, as a carer reads it.</summary>
    public string SizeLabel => FilesField.Size(Bytes.Length);
}

/// <summary>A field of files on an edit item: those stored already, those attached and not yet stored, and the
/// stored ones marked out.</summary>
public sealed class FilesField : EditItem
{
    /// <summary>Opens a field for the files of <paramref name="documentId"/>.</summary>
    public FilesField(int? documentId, string entity, string category, IReadOnlyList<string>? allowedTypes = null)
    {
        DocumentId = documentId;
        Entity = entity;
        Category = category;
        AllowedTypes = allowedTypes;

        Heading = "Files";
        // An empty text rather than null, so a panel shows no line when there are no files.
        EmptyText = string.Empty;
        AddLabel = "Attach a file";
        Attaches = true;
        // A field for an unwritten record has nothing to read, so it starts loaded; otherwise it
        // stays loading until SetStored or SetLoadFailure.
        IsLoading = documentId is not null;
        Stored = new();
        Pending = new();
        Removed = new();
    }

    /// <summary>The record these files belong to - <c>null</c> when it has not yet been written.</summary>
    public int? DocumentId { get; }
    /// <summary>The kind name the files file under.</summary>
    public string Entity { get; }
    /// <summary>The category the files are stored under.</summary>
    public string Category { get; }
    /// <summary>Types allowed - <c>null</c> means the standard list.</summary>
    public IReadOnlyList<string>? AllowedTypes { get; }

    /// <summary>Why a file was refused.</summary>
    public string? Refusal { get; set; }

    /// <summary>The heading printed over the panel.</summary>
    public string? Heading { get; init; }
    /// <summary>The line shown when there is nothing to show.</summary>
    public string? EmptyText { get; init; }
    /// <summary>The caption on the button to add another.</summary>
    public string? AddLabel { get; init; }
    /// <summary>An extra note shown under the controls - <c>null</c> for none.</summary>
    public string? Hint { get; init; }

    /// <summary>Whether the field is read-only.</summary>
    public bool ReadOnly { get; set; }

    /// <summary>Whether the files already stored are to be kept on saving.</summary>
    public bool KeepsStored { get; set; }

    /// <summary>When the field is shown; <c>null</c> shows it always.</summary>
    public Func<bool>? When { get; init; }

    /// <summary>Collects every category no named group keeps.</summary>
    public bool CatchAll { get; init; }

    /// <summary>Whether the field takes files for the record itself only (attachment level 0), leaving the files of its items out.</summary>
    public bool AcceptsAudience { get; init; }

    /// <summary>The categories this field's box shows - <c>null</c> or empty shows every category.</summary>
    public IReadOnlyList<string>? OnlyCategories { get; set; }

    /// <summary>Restricts this field to one stored file.</summary>
    public Guid? OnlyFileId { get; set; }

    /// <summary>Whether files can be attached here.</summary>
    public bool Attaches { get; set; }

    /// <summary>Whether any are shown - an empty panel is no panel.</summary>
    public bool HasAny => Pending.Count > 0 || Kept.Any();

    /// <summary>The input's own accept list.</summary>
    public string Accept => AllowedTypes is { Count: > 0 } types
        ? string.Join(",", types)
        : ".pdf,.png,.jpg,.jpeg,.doc,.docx,.eml,.msg";

    /// <summary>Whether this panel's files are still being read in.</summary>
    public bool IsLoading { get; private set; }

    /// <summary>Why the files could not be read in - <c>null</c> when they were, or still are being read.</summary>
    public string? LoadFailure { get; private set; }

    /// <summary>The files stored already.</summary>
    public List<DocumentListDto> Stored { get; }
    /// <summary>What the carer has attached, not yet stored.</summary>
    public List<PendingFile> Pending { get; }
    /// <summary>The stored files marked out.</summary>
    public List<Guid> Removed { get; }

    /// <summary>Takes in what was read, and ends the loading.</summary>
    public void SetStored(IEnumerable<DocumentListDto> stored)
    {
        Stored.Clear();
        Stored.AddRange(stored);
        // Setting Stored does not clear LoadFailure, so a failure from an earlier read stays set.
        IsLoading = false;
    }

    /// <summary>Says what went wrong reading these files in, and ends the loading.</summary>
    public void SetLoadFailure(string failure)
    {
        LoadFailure = failure;
        IsLoading = false;
    }

    /// <summary>Attaches what the carer chose.</summary>
    public void Add(PendingFile file) => Pending.Add(file);

    /// <summary>Sends one attached file to the record it is kept on, giving back the stored file's id; set by the form that saves the record.</summary>
    public Func<PendingFile, Task<Guid>>? Upload { get; set; }

    /// <summary>
    /// Stores every attached file in turn through <see cref="Upload"/>; each leaves the attached list once sent. One
    /// sent with no stored id back throws <see cref="Raldalio.Client.Documents.ReceiptMissing"/>: it may be held, so it
    /// is not sent again.
    /// </summary>
    public async Task AttachAllAsync()
    {
        foreach (var file in Pending.ToList())
        {
            var stored = await Upload!(file);
            Pending.Remove(file);
            if (stored == Guid.Empty) throw new Raldalio.Client.Documents.ReceiptMissing();
        }
    }

    /// <summary>The stored files the carer has not marked out.</summary>
    public IEnumerable<DocumentListDto> Kept => Stored.Where(s => !Removed.Contains(s.Id));

    /// <summary>Size as a carer reads it.</summary>
    public static string Size(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        _ => $"{bytes / 1024.0 / 1024.0:0.#} MB",
    };
}
