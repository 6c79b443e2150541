using System;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace Halfling.Random
{
	/// <summary>
	/// Blindly uses the System.Random class to produce pseudo-random numbers quickly.
	/// </summary>
	/// <remarks>The accuracy and distribution of its number are undefined. This class is mostly used for testing purposes.</remarks>
	public class SystemRand : IRand
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public SystemRand()
		{
			// The clock seed changes from run to run; use the int constructor to get repeatable
			// output.
			Reseed(DateTime.Now.Ticks.GetHashCode());
		}

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="seed">The intial seed.</param>
		public SystemRand(int seed)
		{
			Reseed(seed);
		}

		public SystemRand(Serializer s, SerialReader stream, ProgressTracker progressTracker)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			// A stored seed of 0 means "seed from the clock", so a generator seeded with exactly 0
			// does not round-trip.
			int seed = (int)s.GenericDeserialize(stream, typeof(int));
			if (seed == 0)
			{
				Reseed(DateTime.Now.Ticks.GetHashCode());
			}
			else
			{
				Reseed(seed);
			}
		}

		/// <summary>
		/// Gets the current seed value of the instance.
		/// </summary>
		public int Seed
		{
			get { return _seed; }
		}

		/// <summary>
		/// Reseeds this instance.
		/// </summary>
		/// <param name="seed">The new seed.</param>
		public void Reseed(int seed)
		{
			_seed = seed;
			// A fresh System.Random is made on each reseed, so the same seed always restarts the
			// same sequence.
			_rand = new System.Random(seed);
		}

		/// <summary>
		/// Produces a random 8-bit unsigned integer on the interval [0, 256).
		/// </summary>
		/// <returns>A value on the interval [0, 255].</returns>
		public byte UInt8()
		{
			return UInt8(byte.MinValue, byte.MaxValue);
		}

		/// <summary>
		/// Produces a random 8-bit unsigned integer on the interval [low, high].
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public byte UInt8(byte low, byte high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return (byte)Int32(low, high);
		}

		/// <summary>
		/// Produces a random 16-bit signed integer on the interval [-32768, 32767].
		/// </summary>
		/// <returns>A value on the interval [-32768, 32767].</returns>
		public short Int16()
		{
			return Int16(short.MinValue, short.MaxValue);
		}

		/// <summary>
		/// Produces a random 16-bit signed integer on the interval [low, high].
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public short Int16(short low, short high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return (short)Int32(low, high);
		}

		/// <summary>
		/// Produces a random non-negative 32-bit signed integer on the interval [0, 2147483647).
		/// </summary>
		/// <returns>A value on the interval [0, 2147483647).</returns>
		public int Int32()
		{
			return _rand.Next();
		}

		/// <summary>
		/// Produces a random 32-bit signed integer on the interval [low, high].
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public int Int32(int low, int high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return _rand.Next(low, high + 1);
		}

		/// <summary>
		/// Produces a random non-negative 64-bit signed integer.
		/// </summary>
		/// <returns>A non-negative 64-bit value.</returns>
		public long Int64()
		{
			// Two non-negative 31-bit draws are combined: the second is shifted up by 32 and OR'd
			// over the first, so bit 31 and bit 63 are always zero.
			return Int32() | ((long)Int32()) << 32;
		}

		/// <summary>
		/// Produces a random 64-bit signed integer on the interval [low, high].
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public long Int64(long low, long high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return ((long)Int64()) % (high - low + 1) + low;
		}

		/// <summary>
		/// Produces a random floating point number on the interval [0.0, 1.0).
		/// </summary>
		/// <returns>A floating point number on the interval [0.0, 1.0).</returns>
		public float Single()
		{
			return (float)Double();
		}

		/// <summary>
		/// Produces a random floating point number on the interval [low, high).
		/// </summary>
		/// <param name="low">Minimum value.</param>
		/// <param name="high">Maximum value.</param>
		/// <returns>A floating point number on the interval [low, high).</returns>
		public float Single(float low, float high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return (float)Double(low, high);
		}

		/// <summary>
		/// Produces a random floating point number on the interval [0.0, 1.0).
		/// </summary>
		/// <returns>A floating point number on the interval [0.0, 1.0).</returns>
		public double Double()
		{
			return _rand.NextDouble();
		}

		/// <summary>
		/// Produces a random floating point number on the interval [low, high).
		/// </summary>
		/// <param name="low">Minimum value.</param>
		/// <param name="high">Maximum value.</param>
		/// <returns>A floating point number on the interval [low, high).</returns>
		public double Double(double low, double high)
		{
			if (low > high)
			{
				throw new ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return Double() * (high - low) + low;
		}

		/// <summary>
		/// Produces a random boolean value.
		/// </summary>
		/// <returns>A random boolean value.</returns>
		public bool Boolean()
		{
			// Inclusive range 0..1, so each result has one chance in two.
			return Int32(0, 1) == 0;
		}

		/// <summary>
		/// Produces a random direction in radians [0.0, 6.2831853071795862).
		/// </summary>
		/// <returns>A random direction in radians.</returns>
		public Direction Direction()
		{
			// The upper bound is lowered by double.Epsilon to keep the result below UpperBound.
			return (Direction)Double(Geometry.Dim2.Direction.LowerBound, Geometry.Dim2.Direction.UpperBound - double.Epsilon);
		}

		/// <summary>
		/// Produces a random direction on an arc.
		/// </summary>
		/// <param name="arc">The arc to use for the random direction.</param>
		/// <returns>A minor direction on the arc.</returns>
		public Direction Direction(Arc arc)
		{
			return arc.NearEdge + this.Double(0, (double)arc.Width);
		}

		/// <summary>
		/// Gets a random positive time in seconds.
		/// </summary>
		/// <returns>A time in seconds.</returns>
		public Timing.Time Time()
		{
			return new Timing.Time(Double());
		}

		/// <summary>
		/// Gets a random timespan between a range of low and high values.
		/// </summary>
		/// <param name="low">The minimum time.</param>
		/// <param name="high">The maximum time.</param>
		/// <returns>A time in seconds.</returns>
		public Timing.Time Time(Timing.Time low, Timing.Time high)
		{
			return new Timing.Time(Double(low.Seconds, high.Seconds));
		}

		/// <summary>
		/// Fills a portion of the buffer with random bytes.
		/// </summary>
		public void FillBytes(byte[] buf, int index, int count)
		{
			if (buf == null) throw new System.ArgumentNullException("buf");
			for (int i = 0; i < count; i++) buf[index + i] = UInt8();
		}

		private System.Random _rand;
		private int _seed;
	}
}
