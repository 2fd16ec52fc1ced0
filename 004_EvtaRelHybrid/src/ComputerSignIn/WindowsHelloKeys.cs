using System.Runtime;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.ComputerSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.ComputerSignIn;

/// <summary>
/// The computer's Windows Hello keys.
///
/// Made and used in the Microsoft Passport Key Storage Provider; KeyCredentialManager is
/// asked where that provider can't be used or holds no key under the name.
/// </summary>
internal sealed class WindowsHelloKeys(ILogger<WindowsHelloKeys> logger) : IHelloKeys
{
    private static class NCryptStatus
    {
        /// <summary>
        /// Used where the provider reports success but what it gives back can't be used.
        /// </summary>
        public const int BadData = unchecked((int)0x80090005);
    }

    private const int KeyBits = 2048;

    /// <summary>Comfortably larger than a 2048 bit RSA signature.</summary>
    private const int SignatureBuffer = 512;

    private const string MakeWords = "Set up Windows Hello to sign in to Raldalio on this computer.";
    private const string SignWords = "Sign in to Raldalio.";

    /// <inheritdoc />
    public async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // WaitAsync stops waiting after five seconds, while IsSupportedAsync is left running.
            return await KeyCredentialManager.IsSupportedAsync()
                .AsTask(cancellationToken)
                .WaitAsync(SupportedLimit, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException
                                  || !cancellationToken.IsCancellationRequested)
        {
            // A provider that doesn't answer is one the dialog doesn't count on.
            logger.LogInformation(e, "Could not read whether Windows Hello is set up");
            return false;
        }
    }

    /// <summary>
    /// The wait IsAvailableAsync gives the provider to answer before it's counted out.
    /// </summary>
    private static readonly TimeSpan SupportedLimit = TimeSpan.FromSeconds(5);

    /// <inheritdoc />
    public async Task<HelloAnswer> CreateAsync(string keyName,
        CancellationToken cancellationToken = default)
    {
        // The app's window is read first, before the work moves to another thread.
        IntPtr window = await WindowNowAsync();
        // Started before the dialog can appear, so the prompts already open are noted first and
        // only the new one is forwarded.
        using var forward = HelloPromptForward.Start();
        // A null from the provider means it couldn't be used, so KeyCredentialManager is tried;
        // any answer it gives, a decline too, is final.
        return await Task.Run(() => CreateInProvider(ProviderName(keyName), window), cancellationToken)
                         .WaitAsync(cancellationToken)
               ?? await CreateInKeyCredentialManagerAsync(keyName, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HelloAnswer> SignAsync(string keyName, byte[] data,
        CancellationToken cancellationToken = default)
    {
        IntPtr window = await WindowNowAsync();
        using var forward = HelloPromptForward.Start();
        // Same order as creation: an absent key or a provider that can't be opened falls back to
        // KeyCredentialManager.
        return await Task.Run(() => SignInProvider(ProviderName(keyName), data, window), cancellationToken)
                         .WaitAsync(cancellationToken)
               ?? await SignInKeyCredentialManagerAsync(keyName, data, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string keyName, CancellationToken cancellationToken = default)
    {
        // The name is asked in both places it may have been made: the Passport provider and
        // KeyCredentialManager.
        await Task.Run(() => DeleteInProvider(ProviderName(keyName)), cancellationToken);
        // Run even when the provider delete failed, since a key may have been made in either
        // place.
        try
        {
            await KeyCredentialManager.DeleteAsync(keyName).AsTask(cancellationToken);
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
                                  or InvalidOperationException or UnauthorizedAccessException
                                  or FileNotFoundException)
        {
            // Nothing there to forget — the usual case — or a provider that wouldn't say.
            logger.LogDebug(e, "No KeyCredentialManager key was deleted");
        }
    }

    /// <summary>
    /// Starts with the user's SID, so two Windows users on one computer get different key names for
    /// the same keyName.
    /// </summary>
    internal static string ProviderName(string keyName) =>
        WindowsIdentity.GetCurrent().User?.Value + "//EvtaRel/SignIn/" + keyName;

    /// <summary>What the prompt is put over, from whatever the app is showing at that moment.</summary>
    /// <remarks>
    /// 0 for no window, when the app isn't running its dispatcher or shows no owner window.
    /// </remarks>
    private static async Task<IntPtr> WindowNowAsync()
    {
        System.Windows.Threading.Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Once the dispatcher is shutting down it runs no more work, so the prompt gets no owner
        // window.
        if (dispatcher is null || dispatcher.HasShutdownStarted)
        {
            return IntPtr.Zero;
        }

        return await dispatcher.InvokeAsync(() =>
        {
            Window? owner = WindowsPinPrompt.OwnerNow();
            return owner is null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
        });
    }

    #region This platform's own provider

    /// <summary>
    /// Makes the key and says what it is, or null when the provider can't be spoken to
    /// here and KeyCredentialManager is asked instead.
    /// </summary>
    private HelloAnswer? CreateInProvider(string name, IntPtr window)
    {
        // The handle is disposed even when opening fails, so an unopened handle must dispose
        // without harm.
        int status = NCrypt.NCryptOpenStorageProvider(out NCryptHandle provider,
            "Microsoft Passport Key Storage Provider", 0);
        using (provider)
        {
            if (status != 0)
            {
                return NotInProvider("open Windows Hello's key provider", status);
            }

            // 128: overwrite a key already under the name.
            status = NCrypt.NCryptCreatePersistedKey(provider, out NCryptHandle key,
                "RSA", name, 0, 128);
            using (key)
            {
                if (status != 0)
                {
                    return NotInProvider("start a Windows Hello key", status);
                }

                // 2048-bit RSA; SignatureBuffer is sized on that.
                status = NCrypt.SetDword(key, "Length", KeyBits, 0);
                if (status != 0)
                {
                    return NotInProvider("size a Windows Hello key", status);
                }

                // Signing only.
                status = NCrypt.SetDword(key, "Key Usage", 2, 0);
                if (status != 0)
                {
                    return NotInProvider("limit a Windows Hello key's use", status);
                }

                // Both names the property goes by; the second is tried where the first
                // is refused.
                status = NCrypt.SetDword(key, "NgcCacheType", 1, 0);
                if (status != 0)
                {
                    // If both names are refused the key isn't made, rather than being made without
                    // asking every time.
                    status = NCrypt.SetDword(key, "NgcCacheTypeProperty", 1, 0);
                }

                if (status != 0)
                {
                    return NotInProvider("make a Windows Hello key ask every time", status);
                }

                // The window and words must be set before finalize, which is when the creation
                // dialog is shown.
                Present(key, window, MakeWords);
                status = NCrypt.NCryptFinalizeKey(key, 0);
                if (status != 0)
                {
                    return Ended("make a Windows Hello key", status);
                }

                return PublicKey(key);
            }
        }
    }

    /// <summary>
    /// Signs with the key, or null when the provider can't be spoken to or holds no key
    /// under the name and KeyCredentialManager is asked instead.
    /// </summary>
    private HelloAnswer? SignInProvider(string name, byte[] data, IntPtr window)
    {
        int status = NCrypt.NCryptOpenStorageProvider(out NCryptHandle provider,
            "Microsoft Passport Key Storage Provider", 0);
        using (provider)
        {
            if (status != 0)
            {
                return NotInProvider("open Windows Hello's key provider", status);
            }

            // 64: silently.
            status = NCrypt.NCryptOpenKey(provider, out NCryptHandle key, name, 0, 64);
            using (key)
            {
                // Checked before other failures, so a missing key falls back where any other
                // failure ends the sign.
                if (IsAbsent(status))
                {
                    // No key in this provider under that name: the next provider is asked.
                    return null;
                }

                if (status != 0)
                {
                    return Ended("open a Windows Hello key", status);
                }

                Present(key, window, SignWords);

                // Optional: a provider that doesn't know the property ignores it.
                NCrypt.SetDword(key, "PinCacheIsGestureRequired", 1, 0);

                // PKCS#1 padding names the hash algorithm.
                var padding = new NCrypt.Pkcs1PaddingInfo { AlgorithmId = NCrypt.Sha256 };
                // The data is hashed here and only the SHA-256 digest is signed; the
                // KeyCredentialManager path is given the data itself.
                byte[] digest = System.Security.Cryptography.SHA256.HashData(data);
                var signature = new byte[SignatureBuffer];
                // Flag 2 asks for PKCS#1 padding, matching the padding info passed.
                status = NCrypt.NCryptSignHash(key, ref padding,
                    digest, digest.Length,
                    signature, signature.Length, out int written,
                    2);
                if (status != 0)
                {
                    return Ended("sign with a Windows Hello key", status);
                }

                // A count outside the buffer is read as bad data, so no slice runs past the array.
                if (written <= 0 || written > signature.Length)
                {
                    return Ended("sign with a Windows Hello key", NCryptStatus.BadData);
                }

                // Only the written part is copied: a 2048-bit key gives 256 bytes out of the 512
                // held.
                return new HelloAnswer(HelloEnding.Done, [.. signature[..written]]);
            }
        }
    }

    /// <summary>
    /// Forgets what this platform's provider holds under the name.
    /// </summary>
    /// <remarks>
    /// A key that wasn't there is exactly what's asked for.
    /// </remarks>
    private void DeleteInProvider(string name)
    {
        int status = NCrypt.NCryptOpenStorageProvider(out NCryptHandle provider,
            "Microsoft Passport Key Storage Provider", 0);
        using (provider)
        {
            if (status != 0)
            {
                return;
            }

            // Opened without a prompt; an absent key is what delete asks for, so nothing is
            // logged.
            status = NCrypt.NCryptOpenKey(provider, out NCryptHandle key, name, 0, 64);
            using (key)
            {
                if (IsAbsent(status))
                {
                    return;
                }

                // A failure to open or to delete is only logged; delete never reports failure to
                // its caller.
                if (status == 0)
                {
                    // Silently: forgetting asks nothing of the user.
                    status = NCrypt.DeleteKey(key, 64);
                }

                if (status != 0)
                {
                    logger.LogInformation(
                        "A Windows Hello key was not deleted (0x{Status:X8})", status);
                }
            }
        }
    }

    /// <summary>
    /// Hands the provider the app's window to put the coming dialog over, and the words
    /// the dialog shows. A refusal of either is logged and the dialog is shown without it.
    /// </summary>
    private void Present(NCryptHandle key, IntPtr window, string words)
    {
        if (window != IntPtr.Zero)
        {
            // A refusal here only costs the owner window; the dialog is still shown.
            int attached = NCrypt.SetWindow(key, "HWND Handle", window, 0);
            if (attached != 0)
            {
                logger.LogInformation(
                    "Windows Hello did not take the app's window (0x{Status:X8})", attached);
            }
        }

        int byTheWay = NCrypt.SetString(key, "Use Context", words, 0);
        if (byTheWay != 0)
        {
            logger.LogInformation(
                "Windows Hello did not take the prompt's words (0x{Status:X8})", byTheWay);
        }
    }

    /// <summary>Reads the key's public part, or says why it couldn't be read.</summary>
    private HelloAnswer? PublicKey(NCryptHandle key)
    {
        // First call with a null buffer asks only for the size; the second fills a buffer of that
        // size.
        int status = NCrypt.NCryptExportKey(key, IntPtr.Zero, "RSAPUBLICBLOB",
            IntPtr.Zero, null, 0, out int size, 64);

        if (status != 0)
        {
            return Ended("read a Windows Hello key's public half", status);
        }

        var exported = new byte[size];
        status = NCrypt.NCryptExportKey(key, IntPtr.Zero, "RSAPUBLICBLOB",
            IntPtr.Zero, exported, exported.Length, out int written, 64);
        if (status != 0)
        {
            return Ended("read a Windows Hello key's public half", status);
        }

        // 'written' says what the provider filled in; its buffer is never longer than what
        // it was told it had, so the count is trusted only that far.
        byte[]? spki = RsaPublicBlob.ToSubjectPublicKeyInfo(
            exported.AsSpan(0, Math.Min(written, exported.Length)));
        // A blob that can't be turned into SubjectPublicKeyInfo ends the creation as failed, not
        // Said.
        return spki is null
            ? Ended("read a Windows Hello key's public half", NCryptStatus.BadData)
            : new HelloAnswer(HelloEnding.Done, spki);
    }

    /// <summary>
    /// The provider couldn't be used here: logged, and null so KeyCredentialManager is
    /// asked instead.
    /// </summary>
    private HelloAnswer? NotInProvider(string step, int status)
    {
        logger.LogInformation(
            "Could not {Step} (0x{Status:X8}); KeyCredentialManager is used", step, status);
        return null;
    }

    /// <summary>
    /// Ends the attempt with what the status means. Logged only when it means something
    /// went wrong, rather than a decline or a key that isn't there.
    /// </summary>
    private HelloAnswer Ended(string step, int status)
    {
        // A decline or a missing key is the user's choice or a normal state and isn't logged as a
        // warning.
        HelloEnding ending = EndingOf(status);
        if (ending == HelloEnding.Failed)
        {
            logger.LogWarning("Could not {Step} (0x{Status:X8})", step, status);
        }

        return HelloAnswer.Of(ending);
    }

    /// <summary>Reads a provider's HRESULT as how the attempt ends.</summary>
    internal static HelloEnding EndingOf(int status)
    {
        // The ways a provider says the user cancelled read as declined.
        return status switch
        {
            unchecked((int)0x800704C7) or unchecked((int)0x80090036)
                or unchecked((int)0x8010006E)
                => HelloEnding.Cancelled,
            _ when IsAbsent(status) => HelloEnding.KeyMissing,
            _ => HelloEnding.Failed
        };
    }

    /// <summary>A provider's no-key-here readings: it holds no key under the name.</summary>
    private static bool IsAbsent(int status) => status
        is unchecked((int)0x8009000D) or unchecked((int)0x80090011) or unchecked((int)0x80090016);

    #endregion

    #region Windows' own provider — back-compat only

    /// <remarks>
    /// Only where this platform's provider can't be used, or for a key made there
    /// before.
    /// </remarks>
    private async Task<HelloAnswer> CreateInKeyCredentialManagerAsync(string keyName,
        CancellationToken cancellationToken)
    {
        try
        {
            KeyCredentialRetrievalResult result = await KeyCredentialManager
                .RequestCreateAsync(keyName, KeyCredentialCreationOption.ReplaceExisting)
                .AsTask(cancellationToken);
            if (result.Status != KeyCredentialStatus.Success)
            {
                // The new key replaces any key already under the name, like the provider path's
                // overwrite flag.
                return HelloAnswer.Of(EndingOf(result.Status));
            }

            CryptographicBuffer.CopyToByteArray(
                result.Credential.RetrievePublicKey(CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo),
                out byte[] public_);
            return new HelloAnswer(HelloEnding.Done, public_);
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
                                  or InvalidOperationException or UnauthorizedAccessException)
        {
            // A provider that isn't answering either ends the set-up.
            logger.LogWarning(e, "Windows Hello could not make a key");
            return HelloAnswer.Of(HelloEnding.Failed);
        }
    }

    private async Task<HelloAnswer> SignInKeyCredentialManagerAsync(string keyName,
        byte[] data, CancellationToken cancellationToken)
    {
        try
        {
            KeyCredentialRetrievalResult opened = await KeyCredentialManager.OpenAsync(keyName)
                .AsTask(cancellationToken);
            if (opened.Status != KeyCredentialStatus.Success)
            {
                return HelloAnswer.Of(EndingOf(opened.Status));
            }

            // The data itself is passed here, not a digest; the credential does its own hashing.
            KeyCredentialOperationResult signed = await opened.Credential
                .RequestSignAsync(CryptographicBuffer.CreateFromByteArray(data))
                .AsTask(cancellationToken);
            if (signed.Status != KeyCredentialStatus.Success)
            {
                return HelloAnswer.Of(EndingOf(signed.Status));
            }

            CryptographicBuffer.CopyToByteArray(signed.Result, out byte[] signature);
            return new HelloAnswer(HelloEnding.Done, signature);
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
                                  or InvalidOperationException or UnauthorizedAccessException)
        {
            logger.LogWarning(e, "Windows Hello could not sign");
            return HelloAnswer.Of(HelloEnding.Failed);
        }
    }

    private static HelloEnding EndingOf(KeyCredentialStatus status) => status switch
    {
        KeyCredentialStatus.UserCanceled or KeyCredentialStatus.UserPrefersPassword
            => HelloEnding.Cancelled,
        KeyCredentialStatus.NotFound => HelloEnding.KeyMissing,
        _ => HelloEnding.Failed
    };

    #endregion
}
