/*
 * Renders the design editor's level block over a draft with one scale level whose due time on one
 * step is 48 hours. The test then switches the unit picker to hours and checks that the editor's
 * stored value is unchanged. Changing the unit must not rescale the stored number.
 */
using Bunit;
using EvtaRel.UI.Forms.Designs;
using EvtaRel.UI.Forms.Designs.Tabs;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;

namespace Raldalio.Tests.UI.Forms;

public class FeLevelBlockTests
{
    // A step's due time shown in days and switched to hours stands for the same time.
    [Fact]
    public void A_due_time_switched_to_hours_keeps_its_hours()
    {
        using var ctx = new BunitContext();
        // Loose mode lets the component make JavaScript calls that nothing has set up, so the
        // render does not fail on them.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var ed = new FormDraftEditor(new FormDesignDto { Draft = new FormDefinitionBody
        {
            Sections = [new FormSectionDef { Fields = [new FormFieldDef { Key = "lvl", ScaleLevels = [new FormLevelDef { Key = "high", Name = "High" }] }] }],
            Steps = [new FormStepDef { Key = "check", Name = "Check" }],
            Levels = new FormLevelsDef { Field = "lvl", Timings = new() { ["high"] = new FormLevelTiming { DueHours = new() { ["check"] = 48 } } } },
        } });
        var block = ctx.Render<FeLevelBlock>(p => p
            .Add(b => b.Ctx, new FeContext { Ed = ed, Types = [], Changed = () => { }, Open = _ => { }, GoTab = _ => { } }).Add(b => b.Index, 0));

        block.Find("select.fd-in-unit").Change("hours");

        Assert.Equal(48, ed.Timing("high").DueHours["check"]);
    }
}
