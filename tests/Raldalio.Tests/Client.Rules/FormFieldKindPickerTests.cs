/*
 * For staff and survey forms, every kind the picker offers must have its own designer word, and
 * none may fall back to the generic word Field.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The kinds a form designer's Kind picker offers a new field.</summary>
public class FormFieldKindPickerTests
{
    [Theory]
    [InlineData(FormStart.Staff)]
    [InlineData(FormStart.Survey)]
    public void The_picker_names_each_kind_once(FormStart start)
    {
        var words = FormFieldTraits.OfferedOn(new FormDefinitionBody { Settings = new() { Start = start } }).Select(FormDesignWords.Kind).ToList();

        Assert.DoesNotContain("Field", words);
        Assert.Equal(words.Distinct(), words);
    }
}
