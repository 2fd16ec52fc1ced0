/*
 * Hosts the training drawer for one person. Open records the request and shows the drawer, and
 * each render passes that request's person, record, file, course and card lists down as the
 * drawer's parameters. Closing only hides the drawer, and a save goes back to the request's own
 * callback.
 */
using Raldalio.Application.DTOs.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Training;

/// <summary>
/// The training drawer as a person's record opens it: <see cref="Open"/> takes a
/// <see cref="TrainingOpen"/> and the drawer is shown for that one person, with the lists of
/// their training card.
/// </summary>
public sealed class TrainingDrawerHost : ComponentBase
{
    /// <summary>
    /// Null until the first Open, and nothing renders until then. It is never cleared, so after a
    /// close the drawer stays in the tree with Open false.
    /// </summary>
    private TrainingOpen? _open;
    private bool _shown;

    public void Open(TrainingOpen open)
    {
        _open = open;
        _shown = true;
        // Open is called from outside any event this component handles, so it must ask for a
        // render itself.
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_open is not { } open)
        {
            return;
        }

        builder.OpenComponent<TrainingDrawer>(0);
        builder.AddComponentParameter(1, "Open", _shown);
        builder.AddComponentParameter(2, "Mode", open.Mode);
        builder.AddComponentParameter(3, "PersonId", (int?)open.UserId);
        builder.AddComponentParameter(4, "FixedUserId", (int?)open.UserId);
        builder.AddComponentParameter(5, "FixedName", open.Name);
        builder.AddComponentParameter(6, "Record", open.Record);
        builder.AddComponentParameter(7, "InitialFile", open.File);
        builder.AddComponentParameter(8, "CourseId", open.CourseId);
        builder.AddComponentParameter(9, "Records", (IReadOnlyList<TrainingRecordDto>)open.Card.Records);
        builder.AddComponentParameter(10, "Courses", (IReadOnlyList<TrainingCourseDto>)open.Card.Courses);
        builder.AddComponentParameter(11, "Clients", (IReadOnlyList<TrainingClientDto>)open.Card.Clients);
        builder.AddComponentParameter(12, "Viewer", open.Card.Viewer);
        // The callback is created with this component as receiver, so once the flag changes the
        // host renders again and the drawer receives Open false.
        builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, () => _shown = false));
        builder.AddComponentParameter(14, "OnSaved", EventCallback.Factory.Create<string>(this, SavedAsync));
        builder.CloseComponent();
    }

    private async Task SavedAsync(string words)
    {
        // When the request has no OnSaved, the save's message is dropped.
        if (_open?.OnSaved is { } saved)
        {
            await saved(words);
        }
    }
}
