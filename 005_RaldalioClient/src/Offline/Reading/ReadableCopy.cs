
namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// The device's copy where one may be consulted: while a sitting is open or its return
/// is offered, and the user is not viewing as someone else. Every read adapter derives
/// from here whether the copy it holds is still the current one; the adapter holds no
/// state of its own.
/// </summary>
internal static class ReadableCopy
{
    /// <summary>
    /// The copy a read may be served from — the sitting's while it is open or its return
    /// offered — or <see langword="null"/> where none lives or the user is viewing as
    /// someone else, and every read goes on to the server.
    /// </summary>
    public static IOpenedCopy? Of(IOfflineSitting sitting, IViewingAs viewingAs)
    {
        // Any other phase means no copy to serve from, whatever the viewing-as state.
        if (sitting.Phase is not (OfflineSittingPhase.Open or OfflineSittingPhase.ReturnOffered)) return null;
        // A null viewingAs counts as not viewing as anyone.
        return viewingAs?.IsViewingAs == true ? null : sitting.Copy;
    }

    /// <summary>
    /// Whether <paramref name="copy"/> is still the copy a read may be served from. Once
    /// the sitting has ended, or the user views as someone else, it no longer is.
    /// </summary>
    public static bool IsStill(IOpenedCopy copy, IOfflineSitting sitting, IViewingAs viewingAs)
        => ReferenceEquals(Of(sitting, viewingAs), copy);
}
