// Stand-in for the maker's GALREVAN.Framework: Vietnamese text without its diacritics ("Hà Nội" to "Ha Noi").
using System.Globalization;
using System.Text;

namespace GALREVAN.Framework.Common;

public static class Utils
{
    public static string RemoveVietnameseSign(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var letters = text.Normalize(NormalizationForm.FormD)
            .Where(x => CharUnicodeInfo.GetUnicodeCategory(x) != UnicodeCategory.NonSpacingMark);
        return new string(letters.ToArray()).Normalize(NormalizationForm.FormC).Replace('đ', 'd').Replace('Đ', 'D');
    }
}
