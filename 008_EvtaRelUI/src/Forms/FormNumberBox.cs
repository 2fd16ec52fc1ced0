using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The live character filters a numeric box runs from its <c>oninput</c>:
/// strip what a number here cannot be, before the typed value ever reaches the
/// server. One template each — no dynamic code built from the form's own words.</summary>
public static class FormNumberBox
{
    /// <summary>Money and the like: digits and one decimal point.</summary>
    public const string Money = "this.value=this.value.replace(/[^0-9.]/g,'').replace(/(\\..*)\\./g,'$1')";

    /// <summary>Counts and numbers: digits, one decimal point, one leading minus. The
    /// filter only stops the wrong keys being typed at all.</summary>
    public const string Number = "this.value=this.value.replace(/[^0-9.-]/g,'').replace(/(?!^)-/g,'').replace(/(\\..*)\\./g,'$1')";

    /// <summary>
    /// Any kind other than Money gets the Number filter, which also allows a leading minus.
    /// </summary>
    public static string For(FormFieldKind kind) => kind == FormFieldKind.Money ? Money : Number;
}
