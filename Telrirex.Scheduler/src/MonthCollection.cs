/*
 * Keeps a set of months as bit flags in one Months value: Add ORs a flag in, and Contains ANDs it
 * and tests for non-zero.
 */
using System;

using Telrirex.Scheduler.Interop.V1;

namespace Telrirex.Scheduler
{
    public class MonthCollection
    {
        public Months Months { get; private set; }

        public MonthCollection(Months months)
        {
            Months = months;
        }

        public MonthCollection() { }

        public bool Contains(Months month)
        {
            return ((Months & month) != 0);
        }

        public bool Contains(int month)
        {
            // Month number n maps to bit n-1, so month 3 becomes 2^2 = 4.
            return Contains((Months)(short)Math.Pow(2, month - 1));
        }

        public void Add(Months month)
        {
            Months = Months | month;
        }

        public void Add(int month)
        {
            Add((Months)(short)Math.Pow(2, month - 1));
        }
    }
}
