using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Random
{
	/// <summary>
	/// Evaluates random numbers using a combined xorshift and multiply-with-carry generator.
	/// </summary>
	[AutoSerializable]
	public class CurranRand : IRand, ICloneable<CurranRand>, System.ICloneable
	{
		#region GOOD STUFF HAPPENS

		/// <summary>
		/// The Alias names are the serialized field names; renaming the fields does not change the
		/// stored format while the aliases stay.
		/// </summary>
		[Serial][Alias("A")]
		private ulong _a;

		[Serial][Alias("B")]
		private ulong _b;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public CurranRand()
		{
			// Seeding from the clock makes each default instance differ from run to run; pass a
			// seed to get repeatable output.
			Reseed((ulong)System.DateTime.Now.Ticks);
		}

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="seed">The intial seed.</param>
		public CurranRand(ulong seed)
		{
			Reseed(seed);
		}

		/// <summary>
		/// Constructs a new instance with a known state.
		/// </summary>
		/// <param name="a">The first portion of the state as returned from GetState.</param>
		/// <param name="b">The second portion of the state as returned from GetState.</param>
		public CurranRand(ulong a, ulong b)
		{
			// Restores an exact state from GetState without reseeding, so the sequence continues
			// where it left off.
			_a = a; _b = b;
		}

		/// <summary>
		/// Gets the current seed state of the random number generator.
		/// </summary>
		/// <param name="a">Receives a part of the state.</param>
		/// <param name="b">Receives a part of the state.</param>
		public void GetState(out ulong a, out ulong b)
		{
			a = _a;
			b = _b;
		}

		/// <summary>
		/// Sets the seed state of the random number state.
		/// </summary>
		/// <param name="a">A part of the state as returned by GetState.</param>
		/// <param name="b">A part of the state as returned by GetState.</param>
		public void SetState(ulong a, ulong b)
		{
			_a = a;
			_b = b;
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Returns a copy of this instance.
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public CurranRand Clone()
		{
			ulong a, b;
			GetState(out a, out b);
			// The copy has the same state, so it yields the same sequence as this instance from
			// here on.
			return new CurranRand(a, b);
		}

		/// <summary>
		/// Reseeds the random number generator.
		/// </summary>
		/// <param name="seed">The new seed.</param>
		public void Reseed(ulong seed)
		{
			// _b is set to 1 before Next runs so the multiply-with-carry half starts from a known
			// nonzero value whatever the seed.
			_b = 1;
			_a = 4101842887655102017 ^ seed;
			// Two Next calls mix the seed into both halves; _b takes its value first, so the order
			// of these lines sets the sequence for a given seed.
			_b = Next();
			_a = Next();
		}

		/// <summary>
		/// Produces a random 8-bit unsigned integer on the interval [0, 256)
		/// </summary>
		/// <returns>A value on the interval [0, 255].</returns>
		public byte UInt8()
		{
			// The cast keeps the low 8 bits of a full 64-bit draw.
			return (byte)Int64();
		}

		/// <summary>
		/// Produces a random 8-bit unsigned integer on the interval [low, high]
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public byte UInt8(byte low, byte high)
		{
			if (low > high)
			{
				throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else
			{
				// range is inclusive; for example low 10 and high 12 give range 3, so Double()*3
				// truncates to 0, 1 or 2 and then has 10 added.
				int range = high - low + 1;
				return (byte)((int)(Double() * range) + low);
			}
		}

		/// <summary>
		/// Produces a random 16-bit signed integer on the interval [-32768, 32767]
		/// </summary>
		/// <returns>A value on the interval [-32768, 32767].</returns>
		public short Int16()
		{
			return (short)Int64();
		}

		/// <summary>
		/// Produces a random 16-bit signed integer on the interval [low, high]
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public short Int16(short low, short high)
		{
			if (low > high)
			{
				throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else
			{
				int range = high - low + 1;
				return (short)((int)(Double() * range) + low);
			}

		}

		/// <summary>
		/// Produces a random 32-bit signed integer on the interval [-2147483648, 2147483647]
		/// </summary>
		/// <returns>A value on the interval [-2147483648, 2147483647].</returns>
		public int Int32()
		{
			return (int)Int64();
		}

		/// <summary>
		/// Produces a random 32-bit signed integer on the interval [low, high]
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public int Int32(int low, int high)
		{
			if (low > high)
			{
				throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else
			{
				// The range is computed in long, because for low = int.MinValue and high =
				// int.MaxValue it is 2^32, which does not fit in an int.
				long range = (long)high - low + 1;
				return (int)((long)(Double() * range) + low);
			}
		}

		/// <summary>
		/// Produces a random 64-bit signed integer on the interval [-9223372036854775808, 9223372036854775807]
		/// </summary>
		/// <returns>A value on the interval [-9223372036854775808, 9223372036854775807].</returns>
		public long Int64()
		{
			return (long)Next();
		}

		/// <summary>
		/// Produces a random 64-bit signed integer on the interval [low, high]
		/// </summary>
		/// <param name="low">Minimum return value.</param>
		/// <param name="high">Maximum return value.</param>
		/// <returns>A value on the interval [low, high].</returns>
		public long Int64(long low, long high)
		{
			if (low > high)
			{
				throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else
			{
				ulong range = (ulong)(high - low) + 1;
				if (range == 0) return Int64();
				return (long)(ulong)(Double() * range) + low;
			}
		}

		/// <summary>
		/// Produces a random floating point number on the interval [0.0, 1.0).
		/// </summary>
		/// <returns>A floating point number on the interval [0.0, 1.0).</returns>
		public float Single()
		{
			// Divides by ulong.MaxValue. Float rounding can make Next()==MaxValue give exactly
			// 1.0, so the upper end is not strictly excluded.
			return (float)Next() / (float)ulong.MaxValue;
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
				throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			}
			else return (Single() * (high - low)) + low;
		}

		/// <summary>
		/// Produces a random floating point number on the interval [0.0, 1.0).
		/// </summary>
		/// <returns>A floating point number on the interval [0.0, 1.0).</returns>
		public double Double()
		{
			return Next() / (double)ulong.MaxValue;
		}

		/// <summary>
		/// Produces a random floating point number on the interval [low, high).
		/// </summary>
		/// <param name="low">Minimum value.</param>
		/// <param name="high">Maximum value.</param>
		/// <returns>A floating point number on the interval [low, high).</returns>
		public double Double(double low, double high)
		{
			if (low > high) throw new System.ArgumentOutOfRangeException("low", "Low is greater than high.");
			else return (Double() * (high - low)) + low;
		}

		/// <summary>
		/// Produces a random boolean value.
		/// </summary>
		/// <returns>A random boolean value.</returns>
		public bool Boolean()
		{
			// Tests the sign bit, the top bit of the draw.
			return Int64() < 0;
		}

		/// <summary>
		/// Produces a random direction in radians [0.0, 6.2831853071795862).
		/// </summary>
		/// <returns>A random direction in radians.</returns>
		public Direction Direction()
		{
			// The upper bound is lowered by double.Epsilon to keep the result below UpperBound.
			return (Direction)Double((double)Geometry.Dim2.Direction.LowerBound, (double)Geometry.Dim2.Direction.UpperBound - double.Epsilon);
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
		/// <returns>The value in seconds.</returns>
		public Time Time()
		{
			return new Time(Double());
		}

		/// <summary>
		/// Gets a random timespan between a range of low and high values.
		/// </summary>
		/// <param name="low">The minimum time.</param>
		/// <param name="high">The maximum time.</param>
		/// <returns>The time between low and high.</returns>
		public Time Time(Time low, Time high)
		{
			return new Time(Double(low.Seconds, high.Seconds));
		}

		/// <summary>
		/// Fills a portion of the buffer with random bytes.
		/// </summary>
		public void FillBytes(byte[] buf, int index, int count)
		{
			if (buf == null) throw new System.ArgumentNullException("buf");
			// index and count are not checked beyond the array's own bounds check; each byte costs
			// one 64-bit draw.
			for (int i = 0; i < count; i++) buf[index + i] = UInt8();
		}
		#endregion

		# region INTERNAL IMPLEMENTATION DETAILS

		/// <summary>
		/// One step of the generator. _a is a 64-bit xorshift (shifts 17, 31, 8), _b is a
		/// multiply-with-carry whose low 32 bits are the value and whose high 32 bits are the
		/// carry, and the output is their XOR.
		/// </summary>
		private ulong Next()
		{
			const ulong A_MUL = 4294957665;
			_a ^= _a >> 17;
			_b = A_MUL * (_b & 0xfffffffful) + (_b >> 32);
			_a ^= _a << 31;
			_a ^= _a >> 8;
			return _a ^ _b;
		}

		#endregion
	}
}
