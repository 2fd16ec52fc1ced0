using System;

namespace Raldalio.Core.Audit
{
    /// <summary>
    /// The shape a stored value has to be shown in: a yes-or-no is words, an enum is words,
    /// a date that was only ever a day is a day.
    /// </summary>
    public static class ProfileFieldValues
    {
        /// <summary>
        /// A value as it reads on screen.
        /// </summary>
        /// <param name="value">A property value as the observer hands it over.</param>
        /// <returns>The words shown, or <c>null</c> when the value is not a value — no value
        /// is no figure, and a figure of zero is not no figure.</returns>
        public static string? Format(object? value) => value switch
        {
            null               => null,
            DateTime d         => d.TimeOfDay == TimeSpan.Zero
                                  ? d.ToString("d MMM yyyy")
                                  : d.ToString("d MMM yyyy HH:mm"),
            bool b             => b ? "Yes" : "No",
            Enum e             => Humanise(e.ToString()),
            _                  => value.ToString() is { Length: > 0 } text ? text : null
        };

        /// <summary>
        /// Pascal case made into words a person would say.
        /// </summary>
        public static string Humanise(string pascal)
        {
            // The extra four characters leave room for a few inserted spaces before the builder
            // has to grow.
            var sb = new System.Text.StringBuilder(pascal.Length + 4);
            for (var i = 0; i < pascal.Length; i++)
            {
                var c = pascal[i];
                // A space goes in only where a capital follows a character that is not a capital.
                // A run of capitals, such as a leading acronym, stays joined. "OnHold" becomes "On
                // hold". Digits are not capitals, so "Level2Care" becomes "Level2 care".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(pascal[i - 1]))
                {
                    sb.Append(' ');
                    // The capital that opens each later word is lowered, so the text reads as one
                    // sentence. The first character keeps its case because it is never at an index
                    // above zero.
                    sb.Append(char.ToLowerInvariant(c));
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
