using System;
using System.Diagnostics;
using System.Threading;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Facts about the running process and the machine's clock.
    /// </summary>
    public static class SystemUtility
    {
        /// <summary>The managed id of the current thread.</summary>
        public static int CurrentThreadId
        {
            get { return Environment.CurrentManagedThreadId; }
        }

        /// <summary>A monotonic tick count; <see cref="SystemClockFrequency"/> ticks make a second.</summary>
        public static long NumberOfTicksSinceSystemStartup
        {
            get { return Stopwatch.GetTimestamp(); }
        }

        /// <summary>Ticks per second of <see cref="NumberOfTicksSinceSystemStartup"/>.</summary>
        public static long SystemClockFrequency
        {
            get { return Stopwatch.Frequency; }
        }

        /// <summary>The version of the assembly that declares the type of <paramref name="obj"/>.</summary>
        public static string GetAssemblyVersionAsString(object obj)
        {
            return obj.GetType().Assembly.GetName().Version.ToString();
        }

        /// <summary>Blocks the current thread for <paramref name="milliseconds"/> ms.</summary>
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
