using EvtaRel.UI.Appointments.Detail;
using EvtaRel.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Components;

/// <summary>
/// A person's contact line: a button that calls their first usable number and, for a client, how
/// they communicate. Nothing renders while the file is read, or when it is withheld or has no number.
/// </summary>
public class Contact : ComponentBase
{
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>The person whose contact it is.</summary>
    [Parameter] public int Id { get; set; }

    [Parameter] public ContactKind Kind { get; set; }

    [Parameter] public string? ClassName { get; set; }

    private UserDetailDto? _file;
    private int? _readFor;
    private string? _callNote;

    protected override async Task OnParametersSetAsync()
    {
        if (_readFor == Id) return;
        _readFor = Id;
        _file = null;
        _callNote = null;
        // A file you may not read, or no answer: fail shut, so no number shows that should not travel.
        try { _file = Services.GetService<IRaldalioApiClient>() is { } api ? await api.GetUserByIdAsync(Id) : null; }
        catch { _file = null; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_file is not { ContactWithheld: false } file || ContactRing.First(file) is not { } number) return;
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", ClassName);
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "dcancel");
        builder.AddAttribute(5, "title", ContactRing.CallLabel(file, file.FullName) + ", " + number);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CallAsync(number)));
        builder.AddContent(7, ContactRing.CallLabel(file, file.FullName));
        builder.CloseElement();
        if (Kind == ContactKind.Client && CommunicationNeeds.Of(file, false) is { Count: > 0 } needs)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "avd-k");
            builder.AddContent(10, string.Join(" · ", needs));
            builder.CloseElement();
        }
        if (_callNote is { } note)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "avd-k");
            builder.AddAttribute(13, "role", "status");
            builder.AddContent(14, note);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task CallAsync(string number)
        => _callNote = Services.GetService<IContactLauncher>() is { } dial && await dial.CallAsync(number) ? null : $"No calling app on this computer. The number is {number}.";
}
