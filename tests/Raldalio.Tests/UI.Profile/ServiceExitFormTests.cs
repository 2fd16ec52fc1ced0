/*
 * Checks that opening the exit form for a service line through the profile editor sets the save
 * label to send the exit for approval.
 */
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
        // The API answers null to every call, so the form is opened only from the service list
        // handed to SetServiceContextAsync.
        var editor = new ProfileEditor(ApiStub.With((_, _) => null)) { CanExitServices = true };
        await editor.SetServiceContextAsync(7, [new ServiceLineListDto { Id = 3, ServiceClientId = 7, ServiceTypeName = "Home support", Status = ServiceLineStatus.Current }]);

        // The key carries the service line's id, 3, the same line that was passed in above.
        Assert.True(editor.Open(new UserDetailDto { Id = 7, FirstName = "Ann", LastName = "Smith" }, "addexit:3"));
        Assert.Equal("Send for approval", editor.SaveLabel);
    }
}
