/*
 * Answers working-day questions against a fixed Saturday and Sunday weekend plus a configurable
 * holiday text, and derives start and end dates for reporting periods. IsNonWorkingDay combines
 * IsWeekend and IsHoliday, and AddWorkingDays, IsWorkingDay and CountWorkingDays all build on it,
 * so the text set by SetHolidays affects every one of them. GetPeriodRange sends the day and week
 * based kinds to ComputePeriodBounds and the month based kinds to GetHalfMonthBoundary.
 */
using System;
using System.Globalization;
using System.Threading;
using App.Text;

namespace App.Logging
{
    public class BusinessCalendar
    {
        public enum PeriodKind { Day=0, Week, BiWeek, FourWeeks, Month, Quarter };

        public const int iSecondsPerDay = 60 * 60 * 24;

        protected string strCfgHolidays = StringTable.NR();
        public BusinessCalendar()
        {
        }

        public void SetHolidays(string holidays)
        {
            strCfgHolidays = holidays;
        }

        public string GetHolidays()
        {
            return strCfgHolidays;
        }

        public bool IsHoliday(DateTime date)
        {
            // Holidays are matched by substring: the date is formatted with a StringTable pattern
            // under the thread's current culture and searched for anywhere in the configured text,
            // so that text must use the same format.
            string strDt = date.ToString(StringTable.Nr());
            if (strCfgHolidays.Contains(strDt))
            {
                return true;
            }
            
            return false;
        }

        public bool IsWeekend(DateTime date)
        {
            // Sets the calling thread's CurrentCulture, and it stays set after return; because
            // IsNonWorkingDay calls this before IsHoliday, holiday lookups format dates under this
            // culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(StringTable.NS());

            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
            {
                return true;
            }
            
            return false;
        }

        // Monday=0 ... Sunday=6
        public int GetWeekdayIndex(DateTime date)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(StringTable.NS());

            // Converts the Sunday-first DayOfWeek to a Monday-first index, so Sunday becomes 6;
            // ComputePeriodBounds subtracts this index to step back to the week's Monday.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday: return 0;
                case DayOfWeek.Tuesday: return 1;
                case DayOfWeek.Wednesday: return 2;
                case DayOfWeek.Thursday: return 3;
                case DayOfWeek.Friday: return 4;
                case DayOfWeek.Saturday: return 5;
                case DayOfWeek.Sunday: return 6;
                default: return 0;
            }
        }

        //假日を含む
        public bool IsNonWorkingDay(DateTime date)
        {
            if (IsWeekend(date) || IsHoliday(date))
            {
                return true;
            }
            
            return false;
        }

        public bool IsWorkingDay(DateTime date)
        {
            if (IsNonWorkingDay(date))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Starts from the current local time and steps forward one calendar day at a time,
        /// counting only working days until the target is reached, so the result keeps the current
        /// time of day. The target is days rounded half up plus offset, e.g. days 2.4 and offset 1
        /// give 3, the third working day after today.
        /// </summary>
        public DateTime AddWorkingDays(double days, int offset)
        {
            DateTime date = System.DateTime.Now;

            int countWorkingDay = 0;

            if (offset < 1 && days < 0.5)
            {
                return date;
            }

            // (int)(days + 0.5) rounds non-negative days to the nearest whole day; a target of
            // zero or less skips the loop and returns now.
            while (countWorkingDay < (int)(days + 0.5) + offset) 
            {
                date = date.AddDays(1);
                if (!IsNonWorkingDay(date))
                {
                    countWorkingDay++;
                }	
            } 

            return date;
        }

        public string FormatWorkingDate(double days, int offset)
        {
            return this.AddWorkingDays(days, offset).ToString(StringTable.No());
        }

        /// <summary>
        /// Without alignStart, periodIndex counts spans ending at baseDate: with 7 days, index 0
        /// runs from baseDate minus 7 days to one second before baseDate, and index 1 starts
        /// exactly at baseDate.
        /// </summary>
        protected void ComputePeriodBounds(DateTime baseDate, int periodDays, int periodIndex, out DateTime start, out DateTime end, bool alignStart)
        {
            if (alignStart)
            {
                DateTime startWeek = baseDate;
                // Spans of a week or more start on a Monday; a 14-day span steps back a further 7
                // days and a 28-day span a further 21, so the current week is the last week of
                // period 0.
                if (periodDays > 6)
                {
                    startWeek = baseDate.AddDays(-1 * this.GetWeekdayIndex(baseDate));
                    if (periodDays > 7)
                    {
                        startWeek = startWeek.AddDays(-1 * (periodDays - 7));
                    }
                }

                TimeSpan startTime = startWeek.TimeOfDay;
                if (startTime.TotalSeconds >= 1)
                {
                    startWeek = startWeek.AddSeconds(-1 * (startTime.TotalSeconds - 0.001));
                }

                start = startWeek.AddDays(periodDays * periodIndex);

                // Period 0 is the period in progress and ends at baseDate; every other index ends
                // one second before the next period starts.
                if (periodIndex == 0)
                {
                    end = baseDate;
                }
                else
                {
                    end = start.AddDays(periodDays).AddSeconds(-1);
                }

                return;
            }

            start = baseDate.AddDays(periodDays * (periodIndex - 1));
            end = baseDate.AddDays(periodDays * periodIndex).AddSeconds(-1);
        }

        public void GetPeriodRange(DateTime baseDate, PeriodKind kind, int periodIndex, out DateTime start, out DateTime end, bool alignStart)
        {
            start = DateTime.MinValue;
            end = baseDate;

            switch (kind)
            {
                case PeriodKind.Day:
                    this.ComputePeriodBounds(baseDate, 1, periodIndex, out start, out end, alignStart);
                    break;
                case PeriodKind.Week:
                    this.ComputePeriodBounds(baseDate, 7, periodIndex, out start, out end, alignStart);
                    break;
                case PeriodKind.BiWeek:
                    this.ComputePeriodBounds(baseDate, 14, periodIndex, out start, out end, alignStart); 
                    break;
                case PeriodKind.FourWeeks:
                    this.ComputePeriodBounds(baseDate, 28, periodIndex, out start, out end, alignStart);
                    break;
                case PeriodKind.Month:
                    start = this.GetHalfMonthBoundary(baseDate, periodIndex, false);
                    end = this.GetHalfMonthBoundary(baseDate, periodIndex, true);
                    break;
                case PeriodKind.Quarter:
                    // A quarter is three consecutive months ending at month offset periodIndex*3,
                    // e.g. index 1 covers offsets 1 to 3 and index 0 covers -2 to 0, counted from
                    // the base month.
                    start = this.GetHalfMonthBoundary(baseDate, periodIndex * 3 - 2, false);
                    end = this.GetHalfMonthBoundary(baseDate, periodIndex * 3, true);
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Moves to the 15th before AddMonths because every month has a 15th, so the day is never
        /// clamped; e.g. day 31 with offset -1 lands on the 15th of the previous month, and only
        /// then is moved to that month's first or last day.
        /// </summary>
        public DateTime GetHalfMonthBoundary(DateTime date, int monthOffset, bool endOfMonth)
        {
            DateTime dt; 
            
            if (date.Day != 15)
            {
                dt = date.AddDays(-1 * (date.Day - 15));
            }
            else
            {
                dt = date;
            }

            dt = dt.AddMonths(monthOffset);
			
            if (endOfMonth) //end of month
            {
                if (dt.Day != DateTime.DaysInMonth(dt.Year, dt.Month))
                {
                    dt = dt.AddDays(DateTime.DaysInMonth(dt.Year, dt.Month) - dt.Day);
                }

                TimeSpan ts = dt.TimeOfDay;

                if (ts.TotalSeconds < iSecondsPerDay - 1)
                {
                    dt = dt.AddSeconds(iSecondsPerDay - 1 - ts.TotalSeconds);
                }
            }
            else //beginning of month
            {
                if (dt.Day > 1)
                {
                    dt = dt.AddDays(-1 * (dt.Day - 1));
                }

                TimeSpan ts = dt.TimeOfDay;

                // Any non-zero time of day is cut back to one second past midnight; a value
                // already at midnight stays there.
                if (ts.TotalSeconds > 0)
                {
                    dt = dt.AddSeconds(-1 * (ts.TotalSeconds - 1));
                }
            }

            return dt;
        }

        public bool IsSameDay(DateTime first, DateTime second)
        {
            if (first.Year == second.Year && first.Month == second.Month && first.Day == second.Day)
            {
                return true;
            }
            
            return false;
        }

        public double CountWorkingDays(DateTime startDate, DateTime endDate)
        {
            double countDays = 0;

            DateTime dtWorkDay;

            DateTime dateTime0 = DateTime.MinValue;
            TimeSpan tsSpanStartDate = startDate.Subtract(dateTime0);
            TimeSpan tsSpaCalDate = endDate.Subtract(dateTime0);
            
            // Counts whole calendar days between the two dates by truncating each one's total days
            // since DateTime.MinValue, so both end days are visited; an end on an earlier day
            // skips the loop and returns 0.
            int totalDay = (int)tsSpaCalDate.TotalDays - (int)tsSpanStartDate.TotalDays;
            
            for (int i = 0; i <= totalDay; i++)
            {
                dtWorkDay = startDate.AddDays(i);

                // Working days add fractions: the start day counts the part after startDate's
                // time, the end day the part before endDate's time, others count 1. E.g. 18:00 on
                // one working day to 06:00 two working days later gives 0.25 + 1 + 0.25 = 1.5.
                if (IsWorkingDay(dtWorkDay))
                {
                    if (IsSameDay(startDate, endDate))
                    {
                        //开始日期 与 截至时间 相同 单独处理
                        countDays = endDate.Subtract(startDate).TotalDays;
                    }
                    else if (IsSameDay(dtWorkDay, startDate))
                    {
                        countDays += 1.0 - startDate.TimeOfDay.TotalDays;
                    }
                    else if (IsSameDay(dtWorkDay, endDate))
                    {
                        countDays += endDate.TimeOfDay.TotalDays;
                    }
                    else
                    {
                        countDays++;
                    }
                }
            }

            return countDays;
        }
    }
}
