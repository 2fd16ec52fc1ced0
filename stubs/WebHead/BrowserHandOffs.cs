// The web head's hand-offs (stand-ins for 004's ShellFileOpener and ShellContactLauncher): in a
// browser a file opens in a new tab from its bytes, and a call or an email opens the tel: or
// mailto: address, through the browser's own window.open.
using EvtaRel.UI.Services;
using Microsoft.JSInterop;

namespace WebHead;

public sealed class BrowserFileOpener(IJSRuntime js) : IFileOpener
{
    public async Task OpenAsync(string fileName, string contentType, byte[] bytes) =>
        await js.InvokeVoidAsync("open", $"data:{contentType};base64,{Convert.ToBase64String(bytes)}", "_blank");
}

public sealed class BrowserContactLauncher(IJSRuntime js) : IContactLauncher
{
    public Task<bool> CallAsync(string number) => OpenAsync("tel:" + number);

    public Task<bool> EmailAsync(string address) => OpenAsync("mailto:" + address);

    private async Task<bool> OpenAsync(string address)
    {
        try
        {
            await js.InvokeVoidAsync("open", address, "_self");
            return true;
        }
        catch (JSException)
        {
            return false;
        }
    }
}
