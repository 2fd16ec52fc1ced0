namespace EvtaRel.UI.Components;

/// <summary>How a journal entry's photos are counted in words.</summary>
public static class JournalPhotoWords
{
    /// <summary>"1 photo", "3 photos".</summary>
    public static string Count(int photos) => photos == 1 ? "1 photo" : $"{photos} photos";

    /// <summary>The badge an entry with photos carries; none without.</summary>
    public static string? Badge(int photos) => photos > 0 ? Count(photos) : null;
}
