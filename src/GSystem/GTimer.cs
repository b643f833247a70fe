/*
 * Wraps System.Timers.Timer so that each elapse calls the advise's Timeout with this timer's id on
 * the Xamarin.Forms main thread.
 */
namespace GSystem
{
	using System;
	using Xamarin.Forms;

	public class GTimer
	{
		int m_id;
		IGTimerAdvise m_pAdvise;
		System.Timers.Timer m_timer;

		public GTimer(IGTimerAdvise pAdvise = null, int id = -1)
		{
			m_id = id;
			m_pAdvise = pAdvise;
			m_timer = new System.Timers.Timer();
			m_timer.Elapsed += OnTimedEvent;
		}

		~GTimer()
		{
			if (m_timer != null)
				m_timer.Dispose();
		}

		public void Dispose()
		{
			m_timer.Dispose();
			m_timer = null;
		}

		void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
		{
			if (m_pAdvise != null)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					// The advise is read again on the main thread, so clearing it before this runs
					// skips the call.
					m_pAdvise?.Timeout(this, m_id);
				});
			}
		}
		public GResult SetAdvise(IGTimerAdvise pAdvise)
		{
			m_pAdvise = pAdvise;
			return GResult.Ok;
		}
		public void Start(double time, bool repeat)
		{
			// time is in seconds, e.g. 0.25 gives a 250 ms interval, and fractions of a
			// millisecond are dropped by the int cast.
			m_timer.Interval = (int)(time * 1000);
			m_timer.AutoReset = repeat;
			m_timer.Start();
		}
		public void Stop()
		{
			m_timer.Stop();
		}
	}
}
