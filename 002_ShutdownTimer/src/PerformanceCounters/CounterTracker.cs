/*
 * Tracks one named counter instance and turns its two raw cumulative samples into per-refresh
 * differences. CaptureSnapshot needs both counter fields set beforehand and should run before the
 * first Refresh; otherwise the first deltas are measured from zero. Each Refresh overwrites the
 * stored previous values, so the deltas cover only the interval since the last call.
 */
using System;
using System.Diagnostics;

namespace PerformanceCounters
{
	internal class CounterTracker
	{
		private readonly string name;
		internal  PerformanceCounter receivedCounter;
		internal  PerformanceCounter sentCounter;
		private  long currentReceived;
		private  long currentSent;
		private  long previousReceived;
		private  long previousSent;
		internal  CounterTracker( string instanceName ) { name = instanceName; }
		internal  void CaptureSnapshot() { previousReceived = receivedCounter.NextSample().RawValue; previousSent = sentCounter.NextSample().RawValue; }

		private long receivedDelta;
		private long sentDelta;

		internal  void Refresh()
		{
			currentReceived = receivedCounter.NextSample().RawValue;
			receivedDelta = currentReceived - previousReceived;
			previousReceived = currentReceived;

			// The sent counter is sampled after the received counter, so both samples are not taken
			// at the same instant.
			currentSent = sentCounter.NextSample().RawValue;
			sentDelta = currentSent - previousSent;
			previousSent = currentSent;
		}

		public  override String ToString() { return name; }
		public string Name { get { return name; } }
		public long GetReceivedDelta() { return receivedDelta; }
		public long GetSentDelta() { return sentDelta; }
		private void SetReceivedDelta(long value) { receivedDelta = value; }
		private void SetSentDelta(long value) { sentDelta = value; }
		/// <summary>
		/// Floating division keeps the fraction, so a delta of 2048 gives 2.0.
		/// </summary>
		public double GetReceivedKilobytes() { return GetReceivedDelta() / 1024.0; }
		public double GetSentKilobytes() { return GetSentDelta() / 1024.0; }
	}
}
