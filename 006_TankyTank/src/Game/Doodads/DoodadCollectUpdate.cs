using Halfling.Serialization;

namespace TankyTank.Game.Doodads
{
	/// <summary>
	/// Message telling clients that a doodad was collected
	/// </summary>
	[AutoSerializable]
	class DoodadCollectUpdate
	{
		/// <summary>
		/// The tank that collected the doodad
		/// </summary>
		[Serial]
		public readonly int TankID;

		/// <summary>
		/// The doodad that was collected
		/// </summary>
		[Serial]
		public readonly int DoodadID;

		/// <summary>
		/// Creates a doodad collect update message
		/// </summary>
		/// <param name="tankID">The tank that collected the doodad</param>
		/// <param name="doodadID">The doodad that was collected</param>
		public DoodadCollectUpdate(int tankID, int doodadID)
		{
			// Both IDs are needed so that clients can remove the doodad and link the pickup to the
			// right tank.
			TankID = tankID;
			DoodadID = doodadID;
		}
	}
}
