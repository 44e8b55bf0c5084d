using System;

namespace RalnoTo.Questor.Core
{
    public static class Maths
    {
        /// <summary>
        /// Rounds half away from zero.
        /// </summary>
        public static double Round(double value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
    }
}
