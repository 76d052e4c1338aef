// Stand-in for the platforms' servers: the call counter of an API limit, a bucket that leaks two calls a second.
using System;

namespace PlatformServer
{
    public class CallBucket
    {
        private double level;
        private DateTime dripped = DateTime.Now;

        /// <summary>Adds this call and gives the calls now in the bucket.</summary>
        public int Drip()
        {
            level = Math.Max(0, level - 2 * (DateTime.Now - dripped).TotalSeconds) + 1;
            dripped = DateTime.Now;
            return (int)Math.Ceiling(level);
        }
    }
}
