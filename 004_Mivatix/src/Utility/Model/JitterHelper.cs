/*
 * Computes an exponential backoff delay in milliseconds, with up to one second of random jitter
 * either way.
 */
using System;

namespace Mivatix.Utility.Model
{
    public class JitterHelper
    {
        private readonly Random Rnd = new Random(Guid.NewGuid().GetHashCode());
        private readonly object Locker = new object();

        public double GetMS(int exponent)
        {
            double jitter;
            // Random is not thread-safe, so both draws happen under one lock.
            lock (Locker)
            {
                jitter = ((Rnd.Next(0, 2) * 2 - 1) * // -1 or 1
                    Rnd.NextDouble() * 1000); // +-up to 1sec  
            }
            // Example: exponent 3 gives 8000 plus a value in (-1000, 1000). Abs keeps small
            // exponents from going negative; exponent -1 gives 500 minus up to 1000.
            var rtn = Math.Pow(2, exponent) * 1000 + jitter;
            return Math.Abs(rtn);
        }
    }
}
