/*
 * Stores a set of days of the month as bits of one uint, with day d in bit d-1, so days 1 to 31
 * fit in one value that can be passed in or read back as Days.
 */
using System;

namespace Telrirex.Scheduler
{
    public class MonthDaysCollection
    {
        private const uint LastMonthDayBitPosition = 31u;
        public uint Days { get; private set; }

        public MonthDaysCollection(uint days)
        {
            Days = days;
        }

        public MonthDaysCollection() { }

        public bool Contains(uint day)
        {
            // Days outside 1 to 31 test false, so the top bit of the uint is never consulted.
            if (day < 1 || day > LastMonthDayBitPosition)
            {
                return false;
            }

            // Day 5 gives 2^4 = 16, which is bit 4.
            uint mask = (uint)Math.Pow(2, day - 1u);
            return ((Days & mask) != 0);
        }

        public void Add(uint day)
        {
            if (day < 1 || day > LastMonthDayBitPosition)
            {
                return; // Days can only be a day between the 1st and the last day of the month.
            }

            uint mask = (uint)Math.Pow(2, day - 1u);
            Days = Days | mask;
        }
    }
}
