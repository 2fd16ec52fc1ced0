/*
 * Cancellation signalling an abandoned save, with the message "Nothing was saved."
 */
namespace EvtaRel.UI.Services;

public sealed class SaveCancelledException : OperationCanceledException
{
    public SaveCancelledException() : base("Nothing was saved.") { }
}
