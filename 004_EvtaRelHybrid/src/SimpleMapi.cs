using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.Hybrid;

/// <summary>
/// Opens a mail draft with one attachment in the user's mail client
/// through Simple MAPI.
/// </summary>
internal static class SimpleMapi
{
    /// <summary>
    /// How long to wait for the mail client's answer before returning;
    /// a later answer goes to the caller's callback.
    /// </summary>
    private static readonly TimeSpan OpenWindow = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Must return at once, which is why the blocking call runs on a thread
    /// of its own. The short wait in <c>Task.WhenAny</c> is only for the
    /// draft window to have come up; a draft still being made when it passes
    /// reports back on its own.
    /// </summary>
    /// <param name="late">
    /// Told what an answer that lands after we stopped waiting came to. Not
    /// for success or a user abort.
    /// </param>
    public static async Task<bool> OpenAsync(IReadOnlyList<string> to, IReadOnlyList<string> cc,
        string subject, string body, string attachmentPath, Action<uint>? late = null)
    {
        // No recipient or no file on disk returns false at once, before any thread is started.
        if (to.Count == 0 || !File.Exists(attachmentPath)) return false;
        // Continuations run asynchronously so the MAPI thread is not held up running the caller's
        // code when it sets the result.
        var answered = new TaskCompletionSource<uint>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try { answered.TrySetResult(Send(to, cc, subject, body, attachmentPath)); }
            // No MAPI here at all: report a failure the caller can fall back from.
            catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
            { answered.TrySetResult(uint.MaxValue); }
        })
        { IsBackground = true, Name = "Raldalio MAPI draft" };
        // Simple MAPI clients expect a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();

        // An answer within three seconds decides the result; success or the user cancelling both
        // count as true.
        if (await Task.WhenAny(answered.Task, Task.Delay(OpenWindow)) == answered.Task)
            return answered.Task.Result is Success or UserAbort;
        // After the wait, true is returned and any later failure goes only to late.
        answered.Task.ContinueWith(t =>
        {
            var r = t.Result;
            if (r is not Success and not UserAbort) late?.Invoke(t.Result);
        }, TaskScheduler.Default);
        return true;
    }

    private const uint MapiLogonUi = 0x1, MapiDialog = 0x8;
    private const uint MapiTo = 1, MapiCc = 2;
    // Simple MAPI's own result codes, not Windows error codes.
    internal const uint Success = 0, UserAbort = 1;

    private static uint Send(IReadOnlyList<string> to, IReadOnlyList<string> cc,
        string subject, string body, string path)
    {
        var owned = new List<nint>();
        try
        {
            // MAPI wants CRLF line ends, and each text field is a
            // zero-terminated UTF-16 buffer in native memory.
            var recipients = to.Select(a => (MapiTo, a)).Concat(cc.Select(a => (MapiCc, a))).ToList();
            // One block holds every recipient struct back to back; entry i sits at addresses + i *
            // size.
            var size = Marshal.SizeOf<MapiRecipDescW>();
            var addresses = Marshal.AllocHGlobal(size * recipients.Count);
            owned.Add(addresses);
            for (var i = 0; i < recipients.Count; i++)
                Marshal.StructureToPtr(new MapiRecipDescW
                {
                    RecipClass = recipients[i].Item1,
                    Name = Allocate(recipients[i].a, ref owned),
                    Address = Allocate("SMTP:" + recipients[i].a, ref owned),
                }, addresses + i * size, false);

            // Position -1 means "leave it where the client puts attachments"
            // rather than a paste point inside the note text.
            var fileSize = Marshal.SizeOf<MapiFileDescW>();
            var file = Marshal.AllocHGlobal(fileSize);
            owned.Add(file);
            Marshal.StructureToPtr(new MapiFileDescW
            {
                Position = uint.MaxValue,
                PathName = Allocate(path, ref owned),
                FileName = Allocate(Path.GetFileName(path), ref owned),
            }, file, false);

            var message = new MapiMessageW
            {
                Subject = Allocate(subject, ref owned),
                NoteText = Allocate(body.Replace("\r\n", "\n").Replace("\n", "\r\n"), ref owned),
                RecipCount = (uint)recipients.Count,
                Recips = addresses,
                FileCount = 1,
                Files = file,
            };
            // Let the client sign in if needed and show its draft dialog.
            return MAPISendMailW(nint.Zero, nint.Zero, ref message, MapiLogonUi | MapiDialog, 0);
        }
        finally
        {
            // The client has copied what it needs by the time the call returns.
            foreach (var pointer in owned) Marshal.FreeHGlobal(pointer);
        }
    }

    private static nint Allocate(string? value, ref List<nint> owned)
    {
        // Null leaves the field as a null pointer, which MAPI takes as absent.
        if (value is null) return nint.Zero;
        var pointer = Marshal.StringToHGlobalUni(value);
        owned.Add(pointer);
        return pointer;
    }

    [DllImport("mapi32.dll", EntryPoint = "MAPISendMailW", ExactSpelling = true)]
    private static extern uint MAPISendMailW(nint session, nint uiParam,
        ref MapiMessageW message, uint flags, uint reserved);

    // Unicode, so the layout is SDK's W form rather than the A one.
    private struct MapiMessageW
    {
        public uint Reserved;
        public nint Subject;
        public nint NoteText;
        public nint MessageType;
        public nint DateReceived;
        public nint ConversationId;
        public uint Flags;
        public nint Originator;
        public uint RecipCount;
        public nint Recips;
        public uint FileCount;
        public nint Files;
    }

    private struct MapiRecipDescW
    {
        public uint Reserved;
        public uint RecipClass;
        public nint Name;
        public nint Address;
        public uint EntryIdSize;
        public nint EntryId;
    }

    private struct MapiFileDescW
    {
        public uint Reserved;
        public uint Flags;
        public uint Position;
        public nint PathName;
        public nint FileName;
        public nint FileType;
    }
}
