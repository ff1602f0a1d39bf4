/*
 * Computes a week-of-year number in which a partial first week counts as week 1 only if it holds
 * at least four days. Also converts a DateTime to whole milliseconds since DateTime.MinValue.
 */
using System;
using System.Globalization;

namespace Zalbevan
{
    public static class DateTimeExtensions
    {
        public static Int32 GetWeekOfYear(this DateTime dateTime, CultureInfo cultureInfo = null)
        {
            cultureInfo = cultureInfo ?? CultureInfo.CurrentCulture;

            var dateTimeFormatInfo = cultureInfo.DateTimeFormat;
            var calendar = cultureInfo.Calendar;

            // Counts the days from 1 January to the end of its week: a Thursday gives (8 - 4) % 7
            // = 4 with a Monday start, or 7 - 4 = 3 with a Sunday start.
            Int32 GetDaysInFirstWeek(Int32 year)
            {
                var systemWeekDay = calendar.GetDayOfWeek(new DateTime(year, 1, 1));
                var first = (dateTimeFormatInfo.FirstDayOfWeek == 0)
                    ? 7 - ((Int32)systemWeekDay)
                    : (8 - ((Int32)systemWeekDay)) % 7;

                return first;
            }

            var weekFirstDayOfYear = GetDaysInFirstWeek(dateTime.Year);

            var dayOfYear = dateTime.DayOfYear;
            if (dayOfYear <= weekFirstDayOfYear)
            {
                // Days in a first week shorter than four days belong to the previous year's final
                // week, which is numbered 53 or 52 by the check below.
                if (weekFirstDayOfYear >= 4)
                {
                    return 1;
                }

                var preYear = dateTime.Year - 1;
                var preFirstDayOfYear = GetDaysInFirstWeek(preYear);
                if (4 == preFirstDayOfYear || (5 == preFirstDayOfYear && DateTime.IsLeapYear(preYear)))
                {
                    return 53;
                }
                else
                {
                    return 52;
                }
            }
            else
            {
                // With four days in the first week, day 10 gives ceil(6 / 7) = 1, then 2 once the
                // partial week is counted. A week 53 becomes week 1 when the next year's first
                // week has four or more days.
                var week = (Int32)Math.Ceiling((dayOfYear - weekFirstDayOfYear) / 7d);
                if (weekFirstDayOfYear >= 4)
                {
                    week++;
                }

                if (53 == week && !(GetDaysInFirstWeek(dateTime.Year + 1) < 4))
                {
                    return 1;
                }
                else
                {
                    return week;
                }
            }
        }

        public static Int64 GetTotalMilliseconds(this DateTime dateTime) => dateTime.Ticks / TimeSpan.TicksPerMillisecond;
    }
}
