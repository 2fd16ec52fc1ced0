/*
 * Checks what the phone view offers from a form record and its thread bar. A staff review record
 * loses every bar button, and only an open one still has a said move.
 */
using EvtaRel.UI.Forms;
using EvtaRel.UI.Forms.Phone;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Tests.UI.Forms;

public class PfRulesTests
{
    /// <summary>
    /// A bar with only a Save button, shared by every case.
    /// </summary>
    private static readonly ThreadBar SaveBar = new("Open", "", new[] { new ThreadButton(ThreadAct.Save, "Save") });

    /// <summary>
    /// A non-null staff review id is what marks a record as a staff review here.
    /// </summary>
    private static FormRecordDto Record(int? staffReviewId, FormRecordState state) => new()
    {
        Row = new FormListRowDto { Id = 1, Reference = "F-1", AuthorId = 2, StaffReviewId = staffReviewId, State = state },
    };

    [Theory]
    [InlineData(FormRecordState.Open, 1)]
    [InlineData(FormRecordState.Closed, 0)]
    public void A_staff_review_has_no_buttons_on_the_phone(FormRecordState state, int moves)
    {
        var (buttons, said) = PfRules.MovesOf(Record(9, state), SaveBar);
        Assert.Empty(buttons);
        Assert.Equal(moves, said.Count);
    }

    [Fact]
    public void Any_other_form_keeps_its_bar_buttons()
    {
        var (buttons, _) = PfRules.MovesOf(Record(null, FormRecordState.Open), SaveBar);
        Assert.Contains(buttons, b => b.Act == ThreadAct.Save);
    }
}
