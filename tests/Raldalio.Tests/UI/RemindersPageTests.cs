using System.Reflection;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace Raldalio.Tests.UI;

// /reminders opens inside the shell, as every other centre does.
public class RemindersPageTests
{
    [Fact]
    public void The_reminders_page_names_the_shells_layout() =>
        Assert.Equal(typeof(AppLayout), typeof(RemindersPage).GetCustomAttribute<LayoutAttribute>()?.LayoutType);
}
