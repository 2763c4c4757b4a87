using System;
using System.Diagnostics;

namespace PerformanceCounters
{
	internal class CounterTracker
	{
		private readonly string name;
		internal  PerformanceCounter valueCounter;
		internal  PerformanceCounter baseCounter;
		private  long currentValue;
		private  long currentBase;
		private  long previousValue;
		private  long previousBase;
		internal  CounterTracker( string p ) { name = p; }
		/// <summary>
		/// Call this before the first Refresh, otherwise the first delta is measured from zero and
		/// equals the whole raw value.
		/// </summary>
		internal  void CaptureSnapshot() { previousValue = valueCounter.NextSample().RawValue; previousBase = baseCounter.NextSample().RawValue; }

		private long delta;
		private long baseDelta;

		internal  void Refresh()
		{
			currentValue = valueCounter.NextSample().RawValue;
			// The delta is the change since the previous Refresh or snapshot, e.g. raw 5120 after
			// 3072 gives 2048, shown as 2.0 kilobytes.
			delta = currentValue - previousValue;
			previousValue = currentValue;

			// The base counter is sampled after the value counter, so both samples are not taken
			// at the same instant.
			currentBase = baseCounter.NextSample().RawValue;
			baseDelta = currentBase - previousBase;
			previousBase = currentBase;
		}

		public  override String ToString() { return name; }
		public string Name { get { return name; } }
		public long GetDelta() { return delta; }
		public long GetBaseDelta() { return baseDelta; }
		private void SetDelta(long value) { delta = value; }
		private void SetBaseDelta(long value) { baseDelta = value; }
		public double GetDeltaKilobytes() { return ((double)GetDelta() / 1024.0); }
		public double GetBaseDeltaKilobytes() { return ((double)GetBaseDelta() / 1024.0); }
	}
}
