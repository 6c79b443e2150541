/*
 * Bundles serialized base init bytes with two integer lists, TanksWithFlags1 and TanksWithFlags2,
 * into one payload.
 */
using System.Collections.Generic;

using Halfling.Serialization;

namespace TankyTank.Modes
{
	[AutoSerializable]
	public struct CTFInitData
	{
		[Serial]
		public byte[]				BaseInitData;
		[Serial]
		public List<int>			TanksWithFlags1;
		[Serial]
		public List<int>			TanksWithFlags2;
	}
}
