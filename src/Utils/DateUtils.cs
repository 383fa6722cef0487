/*
 * Turns ffmpeg-style time strings into milliseconds for duration or progress values.
 */
using System;
using System.Globalization;

namespace DorveDex.Utils
{
    class DateUtils
    {
        /// <summary>
        /// Converts "h:m:s", "m:s" or "s" to milliseconds; "01:02:03.5" gives 3600000 + 120000 +
        /// 3500 = 3723500. The decimal separator is always a dot, as ffmpeg writes it.
        /// </summary>
        public static double ConvertStringToMillisec(string span)
        {
            // Any part that cannot be parsed, or a null span, lands in the catch and returns -1,
            // so -1 marks failure while "0" gives 0. Four or more colon-separated parts match no
            // branch and return 0.
            try
            {
                String[] times = span.Split(':');
                double result = 0;
                if (times.Length == 3)
                {
                    double hour = Convert.ToDouble(times[0], CultureInfo.InvariantCulture);
                    double min = Convert.ToDouble(times[1], CultureInfo.InvariantCulture);
                    double sec = Convert.ToDouble(times[2], CultureInfo.InvariantCulture);
                    result += (sec * 1000);
                    result += (min * 60000);
                    result += (hour * 60000 * 60);
                }
                else if (times.Length == 2)
                {
                    double min = Convert.ToDouble(times[0], CultureInfo.InvariantCulture);
                    double sec= Convert.ToDouble(times[1], CultureInfo.InvariantCulture);
                    result += (sec * 1000);
                    result += (min * 60000);
                }
                else if (times.Length == 1)
                {
                    double sec = Convert.ToDouble(times[0], CultureInfo.InvariantCulture);
                    result += (sec * 1000);
                }
                return result;
            }
            catch (Exception)
            {
                return -1;
            }

        }
    }
}
