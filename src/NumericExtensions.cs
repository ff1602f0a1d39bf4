/*
 * Rounds an Int32 up to a power of two; exact powers stay, so 5 becomes 8 and 8 stays 8.
 */
using System;

namespace Zalbevan
{
    public static class NumericExtensions
    {
        public static Int32 NextPowerOf2(this Int32 number)
        {
            number--;
            number |= number >> 1;
            number |= number >> 2;
            number |= number >> 4;
            number |= number >> 8;
            number |= number >> 16;
            number++;

            return number;
        }
    }
}
