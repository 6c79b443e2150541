/*
 * Wraps a double count of seconds as a value type. Every conversion, comparison and arithmetic
 * step works on that double, so NaN, infinities and signed zeros follow IEEE rules. Unit
 * properties and From methods scale by fixed factors, Parse and TryParse read the double through
 * Double.Parse, and TimeSpan conversions go through 100-nanosecond ticks. The only stored state is
 * the single readonly field.
 */
using System;
using Halfling.Serialization;
namespace Halfling.Timing
{
	[AutoSerializable]
	public struct Time : IComparable, IComparable<Time>, IEquatable<Time>
	{
		/// <summary>
		/// The smallest positive double, about 4.9e-324 seconds, not a clock resolution.
		/// </summary>
		public static readonly Time Epsilon = new Time(Double.Epsilon);
		public static readonly Time MaxValue = new Time(Double.MaxValue);
		public static readonly Time MinValue = new Time(Double.MinValue);
		
		public static readonly Time Zero = new Time(0.0);
		public static readonly Time NaN = new Time(Double.NaN);
		public static readonly Time NegativeInfinity = new Time(Double.NegativeInfinity);
		public static readonly Time PositiveInfinity = new Time(Double.PositiveInfinity);


		[Serial, Alias("")]
		readonly double _seconds;

		/// <summary>
		/// Each unit divides seconds by its length: 172800 seconds gives 2 days, and 90 seconds
		/// gives 1.5 minutes.
		/// </summary>
		public double Days { get { return Seconds/86400.0; } }
		public double Hours { get { return Seconds/3600.0; } }
		public double Minutes { get { return Seconds/60.0; } }
		public double Seconds { get { return _seconds; } }
		public double Milliseconds { get { return Seconds*1000.0; } }


		public Time(double seconds)
		{
			_seconds = seconds;
		}
		
		
		public override bool Equals(object obj)
		{
			return obj is Time && Equals((Time)obj);
		}
		public bool Equals(Time time)
		{
			// Uses double ==, so NaN never equals itself and 0.0 equals -0.0.
			return _seconds == time._seconds;
		}
		public override int GetHashCode()
		{
			return _seconds.GetHashCode();
		}
		
		int IComparable.CompareTo(object obj)
		{
			// A null argument sorts this value after it; an argument of any other type fails at
			// the unboxing cast with InvalidCastException.
			if (obj == null) return 1;
			return CompareTo((Time)obj);
		}
		public int CompareTo(Time time)
		{
			// Double.CompareTo treats NaN as equal to NaN and lower than every other value, which
			// is not how the == operator treats it.
			return _seconds.CompareTo(time._seconds);
		}
		
		public override string ToString()
		{
			// Prints the bare number of seconds with no unit, in the current culture.
			return _seconds.ToString();
		}
		public string ToString(string format)
		{
			return _seconds.ToString(format);
		}
		public string ToString(IFormatProvider provider)
		{
			return _seconds.ToString(provider);
		}
		public string ToString(string format, IFormatProvider provider)
		{
			return _seconds.ToString(format, provider);
		}

		
		public static Time FromDays(double days)
		{
			return new Time(days*86400.0);
		}
		public static Time FromHours(double hours)
		{
			return new Time(hours*3600.0);
		}
		public static Time FromMinutes(double minutes)
		{
			return new Time(minutes*60.0);
		}
		public static Time FromSeconds(double seconds)
		{
			return new Time(seconds);
		}
		public static Time FromMilliseconds(double ms)
		{
			// Divides by 1000: 1500 ms gives 1.5 seconds.
			return new Time(ms/1000.0);
		}
		
		
		public static Time Parse(string s)
		{
			return new Time(Double.Parse(s));
		}
		public static Time Parse(string s, System.Globalization.NumberStyles style)
		{
			return new Time(Double.Parse(s, style));
		}
		public static Time Parse(string s, IFormatProvider provider)
		{
			return new Time(Double.Parse(s, provider));
		}
		public static Time Parse(string s, System.Globalization.NumberStyles style, IFormatProvider provider)
		{
			return new Time(Double.Parse(s, style, provider));
		}
		
		
		public static bool TryParse(string s, out Time result)
		{
			double t;
			bool retVal = Double.TryParse(s, out t);
			// When parsing fails Double.TryParse leaves t at 0, so result becomes Zero and only
			// the return value shows the failure.
			result = new Time(t);
			return retVal;
		}
		public static bool TryParse(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out Time result)
		{
			double t;
			bool retVal = Double.TryParse(s, style, provider, out t);
			result = new Time(t);
			return retVal;
		}


		public static Time Max(Time time1, Time time2)
		{
			// Math.Max and Math.Min return NaN if either input is NaN.
			return new Time(Math.Max(time1._seconds, time2._seconds));
		}
		public static Time Min(Time time1, Time time2)
		{
			return new Time(Math.Min(time1._seconds, time2._seconds));
		}
		
		
		public static explicit operator double(Time time)
		{
			return time._seconds;
		}
		public static explicit operator Time(double seconds)
		{
			return new Time(seconds);
		}
		public static implicit operator TimeSpan(Time time)
		{
			// Seconds times 10,000,000 ticks, cut toward zero by the long cast: 1.23456789 s gives
			// 12345678 ticks, so sub-tick fractions are lost without notice because the conversion
			// is implicit.
			return new TimeSpan((long)(time._seconds*TimeSpan.TicksPerSecond));
		}
		public static implicit operator Time(TimeSpan ts)
		{
			// Divides ticks by 10,000,000 as a double, so 15000000 ticks gives 1.5 seconds.
			return new Time(ts.Ticks/(double)TimeSpan.TicksPerSecond);
		}


		public static Time operator -(Time time)
		{
			return new Time(-time._seconds);
		}
		public static Time operator +(Time time)
		{
			return time;
		}

		public static Time operator -(Time time1, Time time2)
		{
			return new Time(time1._seconds-time2._seconds);
		}
		public static Time operator +(Time time1, Time time2)
		{
			return new Time(time1._seconds+time2._seconds);
		}

		public static Time operator *(Time time, double factor)
		{
			return new Time(time._seconds*factor);
		}
		public static Time operator *(double factor, Time time)
		{
			return new Time(factor*time._seconds);
		}

		public static Time operator /(Time numer, double denom)
		{
			return new Time(numer._seconds/denom);
		}
		public static double operator /(Time numer, Time denom)
		{
			// Dividing one Time by another gives a plain ratio with no unit: 3 s over 1.5 s gives
			// 2.
			return numer._seconds/denom._seconds;
		}
		public static Time operator %(Time numer, Time denom)
		{
			// Uses the double remainder, whose sign follows the numerator: -5 s % 3 s gives -2 s.
			return new Time(numer._seconds % denom._seconds);
		}


		/// <summary>
		/// The comparison operators use the raw doubles, so every comparison involving NaN is false
		/// except !=.
		/// </summary>
		public static bool operator ==(Time time1, Time time2)
		{
			return time1._seconds == time2._seconds;
		}
		public static bool operator !=(Time time1, Time time2)
		{
			return time1._seconds != time2._seconds;
		}
		public static bool operator <(Time time1, Time time2)
		{
			return time1._seconds < time2._seconds;
		}
		public static bool operator <=(Time time1, Time time2)
		{
			return time1._seconds <= time2._seconds;
		}
		public static bool operator >(Time time1, Time time2)
		{
			return time1._seconds > time2._seconds;
		}
		public static bool operator >=(Time time1, Time time2)
		{
			return time1._seconds >= time2._seconds;
		}
	}
}
