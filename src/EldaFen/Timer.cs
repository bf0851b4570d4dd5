using System;

namespace EldaFen {
	/// <summary>
	/// Timer utility.
	/// </summary>
	public class Timer {
		private long start_time;
		private double _time;

		/// <summary>
		/// Creates a new Timer.
		/// </summary>
		public Timer() {
			reset();
		}

		/// <summary>
		/// Start or resumes time measurement.
		/// </summary>
		public void start() {
			start_time = getTime();
		}

		/// <summary>
		/// Pause or stops time measurement.
		/// </summary>
		public void stop() {
			// Adds the milliseconds since the last start, divided by 1000.0 to get seconds, so
			// 1500 ms adds 1.5; repeated start/stop pairs keep summing.
			_time += (getTime() - start_time) / 1000.0;
		}

		/// <summary>
		/// Resets the current time to 0 (pause).
		/// </summary>
		public void reset() {
			// Only clears the total; start_time is kept.
			_time = 0.0;
		}

		/// <summary>
		/// Getter of the current time.
		/// </summary>
		/// <returns>The current time in seconds.</returns>
		public double time() {
			return _time;
		}

		/// <summary>
		/// Static helper to get the current machine time.
		/// </summary>
		public static long getTime() {
			// Ticks are 100-nanosecond units, so dividing by TicksPerMillisecond gives whole
			// milliseconds; UTC avoids local clock offset changes.
			return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
		}
	}
}
