/*
 * Computes an age in whole years, months and days from a birth date to a reference day, which
 * defaults to today. The two-argument Calculate returns null when the birth date is after the
 * reference day. Otherwise it picks one of three branches by comparing months. Each branch counts
 * days as those left in the birth month plus the current day of the month, and carries a month
 * once that count fills the birth month.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class AgeCalculator
    {
        /// <summary>
        /// Plain result holder; every branch of Calculate sets all three fields.
        /// </summary>
        public class Age
        {
            public int Years;
            public int Months;
            public int Days;
        }

        public static Age Calculate(DateTime birthDay)
        {
            return Calculate(birthDay, DateTime.Today);
        }

        public static Age Calculate(DateTime birthDay, DateTime currentDay)
        {
            // A birthday after the current day is not supported
            if (birthDay != default(DateTime) && currentDay != default(DateTime) && (currentDay.Year - birthDay.Year <= 0 && (currentDay.Year - birthDay.Year != 0 || birthDay.Month >= currentDay.Month && (birthDay.Month != currentDay.Month || birthDay.Day > currentDay.Day)))) return null;

            int daysInBdayMonth = DateTime.DaysInMonth(birthDay.Year, birthDay.Month);
            // Days left in the birth month plus today's day of the month; e.g. born Jan 10 and
            // today Mar 15 gives 21 + 15 = 36.
            int daysRemain = currentDay.Day + (daysInBdayMonth - birthDay.Day);

            var age = new Age();
            // If we are past the bday month
            if (currentDay.Month > birthDay.Month)
            {
                age.Years = currentDay.Year - birthDay.Year;
                // The division carries a month once the birth day of the month is reached: 36 / 31
                // = 1, so Months = 3 - 2 + 1 = 2 and Days = 36 % 31 = 5.
                age.Months = currentDay.Month - (birthDay.Month + 1) + System.Math.Abs(daysRemain / daysInBdayMonth);
                age.Days = (daysRemain % daysInBdayMonth + daysInBdayMonth) % daysInBdayMonth;
            }
            // If we are in the bday month
            else if (currentDay.Month == birthDay.Month)
            {
                if (currentDay.Day >= birthDay.Day)
                {
                    age.Years = currentDay.Year - birthDay.Year;
                    age.Months = 0;
                    age.Days = currentDay.Day - birthDay.Day;
                }
                else
                {
                    age.Years = currentDay.Year - 1 - birthDay.Year;
                    age.Months = 11;
                    age.Days = DateTime.DaysInMonth(birthDay.Year, birthDay.Month) - (birthDay.Day - currentDay.Day);
                }
            }
            // If we haven't reached out bday month
            else
            {
                age.Years = currentDay.Year - 1 - birthDay.Year;
                age.Months = currentDay.Month + (11 - birthDay.Month) + System.Math.Abs(daysRemain / daysInBdayMonth);
                age.Days = (daysRemain % daysInBdayMonth + daysInBdayMonth) % daysInBdayMonth;
            }
            return age;
        }
    }
}
