/*
 * Opens bytes as a file with the given name and content type.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IFileOpener
{
    Task OpenAsync(string fileName, string contentType, byte[] bytes);
}
