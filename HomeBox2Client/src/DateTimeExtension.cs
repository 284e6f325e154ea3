using System;

namespace HomeBox2Client
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The first tick of the day, keeping the Kind.
        /// </summary>
        public static DateTime GetMidnightOfTheDay(this DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// The last tick of the day, just before the next midnight.
        /// </summary>
        public static DateTime GetTheLastTickBeforeTheNextDay(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(1).AddTicks(-1);
        }
    }
}
