using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Random
{
	/// <summary>
	/// A source of pseudo-random values. Ranges given as (low, high) include both ends.
	/// </summary>
	public interface IRand
	{
		byte UInt8();
		byte UInt8(byte low, byte high);
		short Int16();
		short Int16(short low, short high);
		int Int32();
		int Int32(int low, int high);
		long Int64();
		long Int64(long low, long high);
		float Single();
		float Single(float low, float high);
		double Double();
		double Double(double low, double high);
		bool Boolean();
		Direction Direction();
		Direction Direction(Arc arc);
		Time Time();
		Time Time(Time low, Time high);
		void FillBytes(byte[] buf, int index, int count);
	}
}
