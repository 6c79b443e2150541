using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Interpolation
{
	/// <summary>
	/// A heading turning at an even rate, the short way round, from StartValue at StartTime to
	/// EndValue at EndTime, held at the ends outside that span. A mutable struct.
	/// </summary>
	public struct TerpDirection
	{
		#region Properties

		public Direction StartValue { get; private set; }

		public Direction EndValue { get; private set; }

		public Time StartTime { get; private set; }

		public Time EndTime { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Holds value at all times.
		/// </summary>
		public TerpDirection(Direction value)
			: this()
		{
			SetValueRange(value, Time.Zero, value, Time.Zero);
		}

		#endregion

		#region Public Methods

		public Direction Interpolate(Time time)
		{
			if (time >= EndTime)
			{
				return EndValue;
			}
			if (time <= StartTime)
			{
				return StartValue;
			}
			return StartValue + StartValue.SignedAngularDistanceTo(EndValue) * ((time - StartTime) / (EndTime - StartTime));
		}

		/// <summary>
		/// Starts a new turn at now from the heading held at now, reaching endValue at endTime.
		/// </summary>
		public void SetValue(Time now, Direction endValue, Time endTime)
		{
			SetValueRange(Interpolate(now), now, endValue, endTime);
		}

		public void SetValueRange(Direction startValue, Time startTime, Direction endValue, Time endTime)
		{
			StartValue = startValue;
			StartTime = startTime;
			EndValue = endValue;
			EndTime = endTime;
		}

		/// <summary>
		/// Holds value from now on, ending any turn.
		/// </summary>
		public void Reset(Direction value)
		{
			StartValue = value;
			EndValue = value;
		}

		#endregion
	}
}
