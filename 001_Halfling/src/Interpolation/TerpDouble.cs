using Halfling.Timing;

namespace Halfling.Interpolation
{
	/// <summary>
	/// A number moving linearly in time from StartValue at StartTime to EndValue at EndTime. It
	/// holds StartValue before StartTime and EndValue from EndTime on. A mutable struct: change a
	/// copy and store it back.
	/// </summary>
	public struct TerpDouble
	{
		#region Properties

		public double StartValue { get; private set; }

		public double EndValue { get; private set; }

		public Time StartTime { get; private set; }

		public Time EndTime { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Holds value at all times.
		/// </summary>
		public TerpDouble(double value)
			: this(value, Time.Zero, value, Time.Zero)
		{
		}

		public TerpDouble(double startValue, Time startTime, double endValue, Time endTime)
			: this()
		{
			SetValueRange(startValue, startTime, endValue, endTime);
		}

		#endregion

		#region Public Methods

		public double Interpolate(Time time)
		{
			if (time >= EndTime)
			{
				return EndValue;
			}
			if (time <= StartTime)
			{
				return StartValue;
			}
			return StartValue + (EndValue - StartValue) * ((time - StartTime) / (EndTime - StartTime));
		}

		/// <summary>
		/// Starts a new move at now from the value held at now, reaching endValue at endTime.
		/// </summary>
		public void SetValue(Time now, double endValue, Time endTime)
		{
			SetValueRange(Interpolate(now), now, endValue, endTime);
		}

		public void SetValueRange(double startValue, Time startTime, double endValue, Time endTime)
		{
			StartValue = startValue;
			StartTime = startTime;
			EndValue = endValue;
			EndTime = endTime;
		}

		/// <summary>
		/// Holds value from now on, ending any move.
		/// </summary>
		public void Reset(double value)
		{
			StartValue = value;
			EndValue = value;
		}

		#endregion
	}
}
