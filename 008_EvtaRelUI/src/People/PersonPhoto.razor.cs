using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.People;

/// <summary>
/// The <see cref="DsAvatar"/> of a person. It shows their photo, fetched from
/// <see cref="IRaldalioApiClient.GetUserPhotoAsync"/> for <see cref="UserId"/>.
/// Without a photo the avatar is muted. The shape comes from <see cref="Square"/>,
/// which is square by default.
/// </summary>
public class PersonPhoto : ComponentBase
{
    // The user id last fetched for, so the request runs once per UserId.
    private int _loadedFor = -1;
    /// <summary>
    /// A data URI, or null when there is no photo to show.
    /// </summary>
    private string? _src;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The user to load the photo of.</summary>
    [Parameter, EditorRequired] public int UserId { get; set; }

    /// <summary>Avatar size in pixels.</summary>
    [Parameter] public int Size { get; set; } = 28;

    /// <summary>
    /// Whether the avatar is square instead of a circle; square by default.
    /// </summary>
    [Parameter] public bool Square { get; set; } = true;

    /// <summary>
    /// The person's name, passed on to the avatar.
    /// </summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>Native tooltip on the avatar, usually the name.</summary>
    [Parameter] public string? Title { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        if (_loadedFor == UserId)
            return;
        _loadedFor = UserId;
        var requested = UserId;
        // Clears the previous person's photo, so a render during the fetch never shows the wrong
        // face.
        _src = null;

        // _loadedFor is set before the await. A later parameter set for another UserId starts its
        // own request, and the stale one drops its result in the check below.
        try
        {
            var bytes = await Api.GetUserPhotoAsync(requested);
            // A later UserId landed while this request was out — leave it clean.
            if (_loadedFor != requested)
                return;
            // Uses PNG only when the first four bytes match the PNG signature, and treats every
            // other non-empty payload as JPEG. A null or empty array leaves _src null, so the
            // muted avatar shows.
            _src = bytes is { Length: > 0 } ? "data:" + (bytes.Length >= 4 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47 ? "image/png" : "image/jpeg") + ";base64," + Convert.ToBase64String(bytes) : null;
        }
        catch (Exception)
        {
            if (_loadedFor == requested)
                _src = null; // no photo service, or none for this user
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Components.DsAvatar>(0);
        __builder.AddComponentParameter(1, "Name", (object?)Name);
        __builder.AddComponentParameter(2, "Size", Size);
        __builder.AddComponentParameter(3, "Square", Square);
        // Muted follows _src alone, so no photo and a failed fetch look the same.
        __builder.AddComponentParameter(4, "Muted", _src == null);
        __builder.AddComponentParameter(5, "Title", Title);
        __builder.AddComponentParameter(6, "ImageSrc", _src);
        __builder.CloseComponent();
    }
}
