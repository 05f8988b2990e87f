using System;
namespace SellaNex.SystemCore
{
    /// <summary>
    /// Simple wrapper class to analyse time interval and use it easily.
    /// </summary>
    public class IFWTimeSpan
    {
        /// <summary>
        /// Contains the years included in this interval
        /// </summary>
        public int Years { get; set; }

        /// <summary>
        /// Contains the months included in this interval
        /// </summary>
        public int Months { get; set; }

        /// <summary>
        /// Contains the days included in this interval
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// Contains the hours included in this interval
        /// </summary>
        public int Hours { get; set; }

        /// <summary>
        /// Contains the minutes included in this interval
        /// </summary>
        public int Minutes { get; set; }

        /// <summary>
        /// Contains the seconds included in this interval
        /// </summary>
        public int Seconds { get; set; }

        /// <summary>
        /// Contains the milliseconds included in this interval
        /// </summary>
        public int Milliseconds { get; set; }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public IFWTimeSpan()
        {
        }

        /// <summary>
        /// Constructor that fill automatically years, months, days, hours, minutes, seconds and milliseconds
        /// </summary>
        /// <param name="years">Years</param>
        /// <param name="months">Months</param>
        /// <param name="days">Days</param>
        /// <param name="hours">Hours</param>
        /// <param name="minutes">Minutes</param>
        /// <param name="seconds">Seconds</param>
        /// <param name="milliseconds">Milliseconds</param>
        public IFWTimeSpan(int years,int months, int days, int hours, int minutes, int seconds, int milliseconds) {
            Years = years;
            Months = months;
            Days = days;
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Milliseconds = milliseconds;
        }

        /// <summary>
        /// Compute the date at the end of the time interval, using the starting date given in parameter.
        /// </summary>
        /// <param name="begin">The date at the beginning of the time interval</param>
        /// <returns>The date at the end of the time interval</returns>
        public DateTime GetEndDate(DateTime begin) {
            // The parts are added from largest to smallest, so month-end clamping depends on this
            // order. Example: Jan 31 plus 1 month gives Feb 28 or 29, then plus 1 day gives Mar 1.
            var result = begin;
            try
            {
                result = result.AddYears(Years);
                result = result.AddMonths(Months);
                result = result.AddDays(Days);
                result = result.AddHours(Hours);
                result = result.AddMinutes(Minutes);
                result = result.AddSeconds(Seconds);
                result = result.AddMilliseconds(Milliseconds);
            }
            catch (Exception)
            {
                // If any step goes outside the DateTime range, the whole result falls back to the
                // start date rather than throwing.
                result = begin;
            }
            return result;
        }
        
        /// <summary>
        /// Negate the time interval: years, months, days, hours, minutes, seconds and milliseconds. 
        /// </summary>
        /// <returns>The time interval negated</returns>
        public IFWTimeSpan Negate() {
            // Negating and applying again may not return to the start date, because of month-end
            // clamping. Example: Mar 31 minus 1 month gives Feb 28, and plus 1 month gives Mar 28.
            return new IFWTimeSpan(-Years, -Months, -Days, -Hours, -Minutes, -Seconds, -Milliseconds);
        }
    }
}
