using System;
using System.Diagnostics;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Helpers
{
	/// <summary>
	/// A quick utility class for benchmarking specific sections of code for performance - use this like a using statement 
	/// and it will throw debug statements into the log file describing the name of the method and how long the call was.
	/// Use the enabled property to turn the benchmarker off for release builds.
	/// </summary>
    [Obsolete("Use Umbraco.Courier.Core.Logging.CourierBenchmark instead")]
	public class Bench : Stopwatch, IDisposable
	{
		/// <summary>
		/// Static, so toggling it affects every Bench in the process.
		/// </summary>
		private static bool enabled = true;

		public string func;
		public DateTime startTime;


		/// <summary>
		///  Is the benchmarker running?
		/// </summary>
		public static bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Uses the minimum amount of information for output - not that useful for reporting
		/// </summary>
		public Bench()
		{
			Begin("", false, false);
		}

		/// <summary>
		/// Uses the minimum amount of information for output but optionally outputs the stack trace
		/// </summary>
		/// <param name="showStack"></param>
		public Bench(bool showStack)
		{
			Begin("", showStack, false);
		}

        /// <summary>
        /// Uses the minimum amount of information for output but optionally outputs the start of the code section
        /// </summary>
        /// <param name="showStack"></param>
        public Bench(bool showStack, bool showStart)
        {
            Begin("", showStack, showStart);
        }

		/// <summary>
		/// Uses the function name (or any string) to tag the log statement
		/// </summary>
		/// <param name="func"></param>
		public Bench(string func)
		{
			Begin(func, false, false);
		}

        /// <summary>
        /// Uses the function name (or any string) to tag the log statement, and optionally outputs the stack trace at the start of the benchmark
        /// </summary>
        /// <param name="func"></param>
        /// <param name="showStack"></param>
        public Bench(string func, bool showStack)
        {
            Begin(func, showStack, false);
        }

        /// <summary>
        /// Uses the function name (or any string) to tag the log statement, and the flags passed in optionally output stack and start information
        /// </summary>
        /// <param name="func"></param>
        /// <param name="showStack"></param>
        /// <param name="showStart"></param>
        public Bench(string func, bool showStack, bool showStart)
        {
            Begin(func, showStack, showStart);
        }

        private void Begin(string func, bool showStack, bool showStart)
		{
			if (Enabled)
			{
				this.func = func;

                if (showStack || showStart)
                {
                    Timer("Start " + func, 0);
                }

			    if (showStack)
			    {
			        Timer("Stack: " + Environment.StackTrace, 0);
			    }
				// Timing starts after the optional start and stack log lines, so their cost is
				// excluded.
				startTime = System.DateTime.UtcNow;
				Start();
			}
		}

		public void Dispose()
		{
			// Runs when enabled at start or still running. The message is logged only if enabled
			// now.
			if (Enabled || IsRunning)
			{
				DateTime end = System.DateTime.UtcNow;
				Stop();
				// The logged duration comes from UtcNow differences, not from the stopwatch's own
				// elapsed value.
				double ticks = (end - startTime).TotalMilliseconds;

				if (Enabled)
				{
					Timer(func, ticks);
				}
			}
		}

		private static void Timer(string message, double ticks)
		{
		    if (Settings.DebugMode)
		    {
		        // Commas are stripped from the message so the "'name',ms" line stays two
		        // comma-separated fields.
		        CourierLogHelper.Debug<Bench>(() => "'" + message.Replace(",", "") + "'," + ticks.ToString("####"));
		    }
		}
	}
}
