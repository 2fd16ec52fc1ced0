namespace Raldalio.Core.Validation;

/// <summary>
/// The National Health Index number's shape and check character: three letters (never I or O),
/// then either four digits whose last is a mod-11 check digit, or two digits, a letter and a
/// mod-23 check letter.
/// </summary>
public static class NhiFormat
{
    private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";

    public static bool IsValid(string? text)
    {
        var nhi = text?.Trim().ToUpperInvariant();
        if (nhi is not { Length: 7 }) return false;
        var sum = 0;
        for (var i = 0; i < 6; i++)
        {
            var value = i < 3 || (i == 5 && char.IsLetter(nhi[5])) ? Letters.IndexOf(nhi[i]) + 1 : nhi[i] - '0';
            if (i < 3 ? value < 1 : i == 5 && char.IsLetter(nhi[5]) ? value < 1 : !char.IsDigit(nhi[i])) return false;
            sum += value * (7 - i);
        }
        if (char.IsDigit(nhi[5]))
        {
            var check = 11 - sum % 11;
            return sum % 11 != 0 && char.IsDigit(nhi[6]) && (check == 10 ? 0 : check) == nhi[6] - '0';
        }
        return sum % 23 != 0 && Letters.IndexOf(nhi[6]) + 1 == 23 - sum % 23;
    }
}
