// Stands in for the missing Util of the vendored Chinese-chess engine: the clamp and the clock searches are timed on.
using System;

namespace CSharpCChessEngine
{
    public static class Util
    {
        /// <summary>Nothing to prepare: the clock is the system tick count.</summary>
        public static void init()
        {
        }

        public static long millis()
        {
            return Environment.TickCount64;
        }

        public static int MIN_MAX(int min, int mid, int max)
        {
            return mid < min ? min : mid > max ? max : mid;
        }
    }
}
