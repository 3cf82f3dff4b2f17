/*
 * Static helpers for Unix timestamps, random IDs, time formatting and the weekly ranking period.
 */
using System;
using System.Globalization;
namespace play_car.util
{
    public abstract class StringUtil
    {
        public static long GetTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static string GetRandomString(int length = 5)
        {
            var chars = new char[length];
            var random = new Random();
            var charArray = "abcdefghijklmnopqrstuvwxyz0123456789";
            for (var i = 0; i < length; i++)
            {
                // Each character is drawn independently from the 36 lowercase letters and digits;
                // a length of 0 yields an empty string.
                chars[i] = charArray[random.Next(charArray.Length)];
            }

            return new string(chars);
        }


        public static string UnixTimeToString(long unix)
        {
            // Seconds outside the range DateTimeOffset accepts throw, and those calls return an
            // empty string instead.
            try
            {
                return DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime().DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public static string TaskTimeToString(double task)
        {
            // Formats seconds as mm:ss.fff, truncating rather than rounding. For example, 125.25
            // gives 2, 5 and 250, so the result is "02:05.250".
            var minutes = (int)(task / 60);
            var seconds = (int)(task % 60);
            var milliseconds = (int)((task - (int)task) * 1000);
            return $"{minutes:00}:{seconds:00}.{milliseconds:000}";
        }

        /**
         * 获取排行榜周期
         */
        public static int GetRankingCycle()
        {
            return GetCurrentWeek();
        }

        private static int GetCurrentWeek()
        {
            var currentDate = DateTime.Now;

            var calendar = CultureInfo.CurrentCulture.Calendar;

            // 获取当前周数
            return calendar.GetWeekOfYear(currentDate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
