/*
 * Checks PayrollFormRead.Compose, which turns a payroll form's read fields into what may be done
 * with them. An IRD number already held by someone on the payroll stops the form. Filing the form
 * among the person's documents depends on the right to file HR paperwork, and ethnicity text is
 * matched to ids.
 */
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Import;

namespace Raldalio.Tests.UI.Profile;

public class PayrollFormReadTests
{
    /// <summary>
    /// The ethnicity ids and names that the form's ethnicity text is matched against.
    /// </summary>
    private static readonly (int, string)[] Ethnicities = [(1, "Samoan"), (2, "Tongan")];

    /// <summary>
    /// The ethnicity text mixes a listed name in lower case with a name not on the list.
    /// </summary>
    private static PayrollFormPdf Form() => new() { FirstName = "Ana", LastName = "Fifita", Ethnicity = "samoan, Other", IrdNumber = "not a number" };

    [Fact]
    public void A_number_held_by_somebody_on_the_payroll_refuses_the_form()
    {
        var form = Form();
        form.IrdNumber = "49091850";
        // The second argument is whoever already holds the number. A non-null holder means the
        // form may not proceed.
        var read = PayrollFormRead.Compose(form, new IrdHolderDto { UserId = 4, Name = "Sam" }, Ethnicities, [], true);
        Assert.False(read.MayProceed);
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]  // who may not file HR paperwork: the form is named as not filed
    public void The_form_is_filed_only_by_who_may_file_it(bool canFileHr, int files)
    {
        // No holder is passed, so only the right to file decides what happens to the form.
        var read = PayrollFormRead.Compose(Form(), null, Ethnicities, [], canFileHr);
        Assert.Equal(files, read.Behind.Count(b => b.Card == "Documents"));
        Assert.Equal(!canFileHr, read.NowhereToGo.Contains(PayrollFormRules.FormNotFiled));
        // "samoan" matches (1, "Samoan") despite the case, and "Other" matches nothing, so only id
        // 1 comes back.
        Assert.Equal([1], read.EthnicityIds);
    }
}
