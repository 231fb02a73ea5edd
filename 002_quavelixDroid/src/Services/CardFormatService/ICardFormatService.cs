/*
 * Formats an editable card string at a position with a given separator and holds two settable
 * separator characters.
 */
using Android.Text;

namespace quavelix.Droid.Services.CardFormatService
{
    public interface ICardFormatService
    {
        char Space { get; set; }

        char SpaceDate { get; set; }

        void FormatStringForCard(IEditable s, int position, char separator);
    }
}
