/*
 * Turns a past local time into a localized label whose form depends on how long ago it was.
 */
namespace quavelix.Data.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToReadableDateTime(this System.DateTime dt)
        {
            var now = System.DateTime.Now;
            var dif = now - dt;

            // Since midnight: under a minute gives the now text, under an hour gives minutes, else
            // whole hours, e.g. 90 minutes ago gives 1.
            if (dt > System.DateTime.Today)
            {
                if (dif < System.TimeSpan.FromMinutes(1))
                    return Res.Strings.Time_Now;

                if (dif < System.TimeSpan.FromHours(1)) //Minutes ago
                    return string.Format(Res.Strings.Time_Minutes_Ago, dif.Minutes);

                return string.Format(Res.Strings.Time_Hours_Ago, dif.Hours); //XX hours ago
            }

            // Any time since midnight yesterday shows the yesterday text with the clock time.
            if (dt > System.DateTime.Today.AddDays(-1)) //Yesterday hh:mm
                return Res.Strings.Time_Yesterday + " " + dt.ToString("HH:mm");

            // Whole days are shown, e.g. 3 days 5 hours ago gives 3.
            if (dif.TotalDays < 10) //X days ago
                return string.Format(Res.Strings.Time_Days_Ago, dif.Days);

            // Within the past year the year is left out.
            if (dt > now.AddYears(-1)) //dd MMMM
                return dt.ToString("dd MMMM");

            //dd MMMM YYYY
            return dt.ToString("dd MMMM yyyy");
        }
    }
}
