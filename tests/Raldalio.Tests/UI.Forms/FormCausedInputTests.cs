/*
 * Renders FormCausedInput with one row already of kind damage, then clicks the option marked as
 * on, which is the kind the row already holds. The value reported through Changed must keep the
 * row's text.
 */
using Bunit;
using EvtaRel.UI.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Tests.UI.Forms;

public class FormCausedInputTests
{
    // Picking again the kind a consequence row already has keeps what the row says.
    [Fact]
    public void The_kind_picked_again_keeps_the_row()
    {
        using var ctx = new BunitContext();
        FormValue? kept = null;
        var row = new Dictionary<string, FormValue> { ["kind"] = FormValue.OfKey("damage"), ["what"] = FormValue.OfText("A window") };
        var caused = ctx.Render<FormCausedInput>(p => p
            .Add(c => c.Value, new FormValue { Rows = [row] }).Add(c => c.Changed, v => kept = v));

        caused.Find(".fm-cp-opt[data-on='1']").Click();

        Assert.Equal("A window", kept?.Rows[0]["what"].Text);
    }
}
