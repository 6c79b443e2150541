/*
 * Decides when a repeating action should fire from the times passed to it: the first call fires,
 * the next fires once InitialInterval has passed, and later ones fire every NormalInterval. With
 * intervals 0.5 and 0.1, Tick(0), Tick(0.5) and Tick(0.6) return true, and Tick(0.4) false.
 */
using Halfling.Serialization;

namespace Halfling.Timing
{
	public class Ticker
	{
		public Time InitialInterval { get; set; }
		public Time NormalInterval { get; set; }

		Time _lastTime;

		bool _doReset = true;
		bool _initTick = true;
		
		public Ticker (Time initInterval, Time normInterval)
		{
			InitialInterval = initInterval;
			NormalInterval = normInterval;
		}
		
		public bool Tick(Time ticks)
		{
			// The first call after construction or Reset always fires and records the time as the
			// base.
			if (_doReset)
			{
				_lastTime = ticks;
				_doReset = false;
				return true;
			}
			else
			{
				if (_initTick)
				{
					if (ticks >= _lastTime+InitialInterval)
					{
						_lastTime = ticks;
						_initTick = false;
						return true;
					}
					else
						return false;
				}
				else
				{
					// The base becomes the call's time, not base plus interval, so a late call
					// pushes later ticks back and missed ticks are never made up.
					if (ticks >= _lastTime+NormalInterval)
					{
						_lastTime = ticks;
						return true;
					}
					else
						return false;
				}
			}
		}
		
		public void Reset()
		{
			_doReset = true;
			_initTick = true;
			_lastTime = Time.Zero;
		}
	}
}
