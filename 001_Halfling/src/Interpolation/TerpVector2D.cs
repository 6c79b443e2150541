using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Interpolation
{
	/// <summary>
	/// A point moving in a straight line in time from StartValue at StartTime to EndValue at
	/// EndTime, held at the ends outside that span. A mutable struct.
	/// </summary>
	public struct TerpVector2D
	{
		#region Properties

		public Vector StartValue { get; private set; }

		public Vector EndValue { get; private set; }

		public Time StartTime { get; private set; }

		public Time EndTime { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Holds value at all times.
		/// </summary>
		public TerpVector2D(Vector value)
			: this()
		{
			SetValueRange(value, Time.Zero, value, Time.Zero);
		}

		#endregion

		#region Public Methods

		public Vector Interpolate(Time time)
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
		/// Starts a new move at now from the point held at now, reaching endValue at endTime.
		/// </summary>
		public void SetValue(Time now, Vector endValue, Time endTime)
		{
			SetValueRange(Interpolate(now), now, endValue, endTime);
		}

		public void SetValueRange(Vector startValue, Time startTime, Vector endValue, Time endTime)
		{
			StartValue = startValue;
			StartTime = startTime;
			EndValue = endValue;
			EndTime = endTime;
		}

		/// <summary>
		/// Holds value from now on, ending any move.
		/// </summary>
		public void Reset(Vector value)
		{
			StartValue = value;
			EndValue = value;
		}

		#endregion
	}
}
