using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Interpolation
{
	/// <summary>
	/// A rectangle whose X, Y, Width and Height each move linearly in time; all four share the
	/// same times unless set apart. A mutable struct.
	/// </summary>
	public struct TerpRect
	{
		#region Fields

		private TerpDouble _x;
		private TerpDouble _y;
		private TerpDouble _width;
		private TerpDouble _height;

		#endregion

		#region Properties

		public TerpDouble X { get { return _x; } }

		public TerpDouble Y { get { return _y; } }

		public TerpDouble Width { get { return _width; } }

		public TerpDouble Height { get { return _height; } }

		public Rect StartValue
		{
			get { return new Rect(_x.StartValue, _y.StartValue, _width.StartValue, _height.StartValue); }
		}

		public Rect EndValue
		{
			get { return new Rect(_x.EndValue, _y.EndValue, _width.EndValue, _height.EndValue); }
		}

		public Time StartTime { get { return _x.StartTime; } }

		public Time EndTime { get { return _x.EndTime; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Holds value at all times.
		/// </summary>
		public TerpRect(Rect value)
			: this(value, Time.Zero, value, Time.Zero)
		{
		}

		public TerpRect(Rect startValue, Time startTime, Rect endValue, Time endTime)
			: this()
		{
			SetValueRange(startValue, startTime, endValue, endTime);
		}

		#endregion

		#region Public Methods

		public Rect Interpolate(Time time)
		{
			return new Rect(_x.Interpolate(time), _y.Interpolate(time), _width.Interpolate(time), _height.Interpolate(time));
		}

		/// <summary>
		/// Starts a new move at now from the rectangle held at now, reaching endValue at endTime.
		/// </summary>
		public void SetValue(Time now, Rect endValue, Time endTime)
		{
			_x.SetValue(now, endValue.X, endTime);
			_y.SetValue(now, endValue.Y, endTime);
			_width.SetValue(now, endValue.Width, endTime);
			_height.SetValue(now, endValue.Height, endTime);
		}

		public void SetValueRange(Rect startValue, Time startTime, Rect endValue, Time endTime)
		{
			_x.SetValueRange(startValue.X, startTime, endValue.X, endTime);
			_y.SetValueRange(startValue.Y, startTime, endValue.Y, endTime);
			_width.SetValueRange(startValue.Width, startTime, endValue.Width, endTime);
			_height.SetValueRange(startValue.Height, startTime, endValue.Height, endTime);
		}

		/// <summary>
		/// Holds value from now on, ending any move.
		/// </summary>
		public void Reset(Rect value)
		{
			_x.Reset(value.X);
			_y.Reset(value.Y);
			_width.Reset(value.Width);
			_height.Reset(value.Height);
		}

		#endregion
	}
}
