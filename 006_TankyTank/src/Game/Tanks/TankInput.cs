/*
 * Holds one tank's control state: four movement flags and one fire counter per slot. Counters from
 * several inputs can be added into one, and DiffsWith reports whether an incoming input is worth
 * acting on.
 */
using System;

using Halfling.Serialization;


namespace TankyTank.Game.Tanks
{
	[AutoSerializable]
	class TankInput
	{

		#region Serialized fields

		[Serial] public bool MoveForeward;
		[Serial] public bool MoveBackward;
		[Serial] public bool RotateLeft;
		[Serial] public bool RotateRight;
		[Serial] public int[] FireCounts;

		#endregion // Serialized fields

		/// <summary>
		/// All flags start false and every counter starts at zero, with fireCountLength slots.
		/// </summary>
		public TankInput(int fireCountLength)
		{
			MoveForeward = false;
			MoveBackward = false;
			RotateLeft = false;
			RotateRight = false;
			FireCounts = new int[fireCountLength];
		}

		public TankInput(
			bool moveForeward, bool moveBackward,
			bool rotateLeft, bool rotateRight,
			int[] fireCounts)
		{
			MoveForeward = moveForeward;
			MoveBackward = moveBackward;
			RotateLeft = rotateLeft;
			RotateRight = rotateRight;
			// The array is cloned, so later edits to the caller's array do not reach this input.
			FireCounts = (int[])fireCounts.Clone();
		}




		public void ClearFireCounts()
		{
			for (int c = 0; c < FireCounts.Length; ++c)
			{
				FireCounts[c] = 0;
			}
		}

		/// <summary>
		/// Adds counts slot by slot. For example, [1,0] plus [2,3] gives [3,3]. It throws
		/// ArgumentException, before changing anything, if the lengths differ.
		/// </summary>
		public void IncrementFireCounts(TankInput ti)
		{
			if (FireCounts.Length != ti.FireCounts.Length)
			{
				throw new ArgumentException("Length of FireCounts arrays do not match.");
			}

			for (int c = 0; c < FireCounts.Length; ++c)
			{
				FireCounts[c] += ti.FireCounts[c];
			}
		}

		/// <summary>
		/// Returns true as soon as any count in ti is positive, whatever this input's counts are.
		/// For example, [1] against [1] is true. Otherwise it compares only the four flags.
		/// </summary>
		public bool DiffsWith(TankInput ti)
		{
			if (FireCounts.Length != ti.FireCounts.Length)
			{
				throw new ArgumentException("Length of FireCounts arrays do not match.");
			}

			for (int c = 0; c < ti.FireCounts.Length; ++c)
			{
				if (ti.FireCounts[c] > 0)
				{
					return true;
				}
			}

			return (
				MoveForeward != ti.MoveForeward
				|| MoveBackward != ti.MoveBackward
				|| RotateLeft != ti.RotateLeft
				|| RotateRight != ti.RotateRight);
		}
	}
}
