using Android.Text;

namespace quavelix.Droid.Services.CardFormatService
{
    /// <summary>
    /// Groups a card number with '-' and an expiry date with '/' as the user types.
    /// </summary>
    public class CardFormatService : ICardFormatService
    {
        public char Space { get; set; } = '-';

        public char SpaceDate { get; set; } = '/';

        /// <summary>
        /// Puts the separator after every (position - 1) characters: with position 5, "41111"
        /// becomes "4111-1"; with position 3, "122" becomes "12/2". A separator out of place or
        /// at the end is removed first.
        /// </summary>
        public void FormatStringForCard(IEditable s, int position, char separator)
        {
            for (var i = 0; i < s.Length();)
            {
                var misplaced = (i + 1) % position != 0 || i + 1 == s.Length();
                if (s.CharAt(i) == separator && misplaced)
                    s.Delete(i, i + 1);
                else
                    i++;
            }

            for (var i = position - 1; i < s.Length(); i += position)
            {
                if (char.IsDigit(s.CharAt(i)))
                    s.Insert(i, separator.ToString());
            }
        }
    }
}
