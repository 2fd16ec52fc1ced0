using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

public class ServiceExitFormTests
{
    // End service: the exit form's save label is read when the form is painted.
    [Fact]
    public async Task Ending_a_service_opens_its_form_with_its_save_label()
    {
        // The stub returns null for every call, so the label is checked without any service types
        // loaded.
        var editor = new ProfileEditor(ApiStub.With((_, _) => null)) { CanExitServices = true };
        await editor.SetServiceContextAsync(7, [new ServiceLineListDto { Id = 3, ServiceClientId = 7, ServiceTypeName = "Home support", Status = ServiceLineStatus.Current }]);

        Assert.True(editor.Open(new UserDetailDto { Id = 7, FirstName = "Ann", LastName = "Smith" }, "addexit:3"));
        Assert.Equal("Send for approval", editor.SaveLabel);
    }

    // A transfer is sent as one, naming the line the support continues on; a line added in error is sent as that.
    [Theory]
    [InlineData("Transferring to another service", 4, false)]
    [InlineData("Added in error", null, true)]
    public async Task A_transfer_is_sent_with_the_line_it_continues_on_and_an_error_as_added_in_error(string branch, int? successor, bool inError)
    {
        // This holds the request passed to CreateServiceDocumentAsync; if the editor never calls
        // it, the sent! dereference further down throws.
        CreateServiceDocumentRequest? sent = null;
        var editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            if (name == "CreateServiceDocumentAsync") sent = (CreateServiceDocumentRequest)args![0]!;
            return name switch
            {
                "GetServiceLineTypesAsync" => Task.FromResult(new List<ServiceTypeDto>
                {
                    new() { Id = 20, Name = "Home support", IsActive = true, SuccessorServiceTypeId = 21 },
                    new() { Id = 21, Name = "Respite", IsActive = true },
                }),
                "GetServiceLineNascsAsync" => Task.FromResult(new List<NascOptionDto>()),
                "CreateServiceDocumentAsync" => Task.FromResult(50),
                _ => null,
            };
        })) { CanExitServices = true };
        await editor.SetServiceContextAsync(7,
        [
            new ServiceLineListDto { Id = 3, ServiceClientId = 7, ServiceTypeId = 20, ServiceTypeName = "Home support", Status = ServiceLineStatus.Current },
            new ServiceLineListDto { Id = 4, ServiceClientId = 7, ServiceTypeId = 21, ServiceTypeName = "Respite", Status = ServiceLineStatus.Current, HasAuthorisation = true },
        ]);
        Assert.True(editor.Open(new UserDetailDto { Id = 7, FirstName = "Ann", LastName = "Smith" }, "addexit:3"));
        // Flattens every field row into its left and right cells and keeps only the EditField
        // ones, so fields can be looked up by label.
        var fields = editor.Items.OfType<FieldRow>().SelectMany(r => new[] { r.Left, r.Right }).OfType<EditField>().ToList();
        ((SelectField)fields.First(f => f.Label == "What is happening")).Set(branch);
        ((AreaField)fields.First(f => f.Label == "What was wrong")).Set("Loaded on the wrong client.");
        // Adds 7 minus the weekday number, where Sunday is 0, so a Wednesday (3) adds 4 days; on a
        // Sunday it adds 7, never giving today.
        var sunday = DateTime.Today.AddDays(7 - (int)DateTime.Today.DayOfWeek);
        ((DateField)fields.First(f => f.Label == "Last day of service")).Set(sunday.ToString("yyyy-MM-dd"));
        ((SelectField)fields.First(f => f.Label == "Reason")).SelectedIndex = 0;

        await editor.SaveAsync();

        // A null Failure shows the save went through before the request is inspected.
        Assert.Null(editor.Failure);
        Assert.Equal(successor, sent!.SuccessorServiceLineId);
        Assert.Equal(inError, sent.AddedInError);
        // Both rows pick the first Reason entry, yet only the transfer is expected to carry
        // TransferringService; the in-error row is expected to send no reason at all.
        Assert.Equal(inError ? null : ReasonForExit.TransferringService, sent.ReasonForExit);
    }
}
