/*
 * Runs a two-team capture-the-flag mode on top of BaseServer, recognising flags and return points
 * by hashed doodad keys. StartGame records where each team's flags stand; those positions later
 * tell home flags from dropped ones and serve as respawn spots. Picking up an enemy flag puts the
 * tank in a carrier list. Update prunes carriers whose tanks are gone, then scores any carrier
 * touching its delivery point and respawns that flag at a free home spot. A killed carrier drops
 * the flag where it died, and the owning team picking it up rescues it home; CTFInfo exposes
 * read-only queries over the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using Halfling.PortableHashing;

namespace TankyTank.Modes
{
	/// <summary>
	/// An instance of a Capture The Flag game.
	/// </summary>
	public class CTFServer : BaseServer
	{
		/// <summary>
		/// Hashes are compared both with map doodad keys in CheckMap and with rule keys from KeyOf
		/// at run time, so both must come from the same string hasher.
		/// </summary>
		public static readonly int CTFFlag1Key = ((PortableHasher)StringHasher.Instance).GetPortableHash("CTFFlag1");
		public static readonly int CTFFlag2Key = ((PortableHasher)StringHasher.Instance).GetPortableHash("CTFFlag2");
		public static readonly int CTFReturn1Key = ((PortableHasher)StringHasher.Instance).GetPortableHash("CTFReturn1");
		public static readonly int CTFReturn2Key = ((PortableHasher)StringHasher.Instance).GetPortableHash("CTFReturn2");
		
		private readonly CTFInfo _info;
		/// <summary>
		/// One entry per team-1 flag doodad present at StartGame. Only StartGame adds to it, and
		/// respawns and CTFInfo read it.
		/// </summary>
		private List<Vector> originalFlags1 = new List<Vector>();
		private List<Vector> originalFlags2 = new List<Vector>();
		/// <summary>
		/// Holds tanks carrying team 1's flag, which are team 2 tanks; tanksWithFlags2 mirrors this
		/// for team 2's flag.
		/// </summary>
		private List<ITank> tanksWithFlags1 = new List<ITank>();
		private List<ITank> tanksWithFlags2 = new List<ITank>();

		public CTFServer(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			_info = new CTFInfo(this);
		}

		[AutoSerializable]
		[DeserializeOnce]
		private class CheckMapStrings
		{
			[Serial]
			public readonly string MapErrorFlag1;
			[Serial]
			public readonly string MapErrorFlag2;
			[Serial]
			public readonly string MapErrorReturn1;
			[Serial]
			public readonly string MapErrorReturn2;
		}

		/// <summary>
		/// Sets one found-flag per required key, adds one localised message per missing kind, and
		/// returns true only when the list ends empty. Any entries already in errors on entry also
		/// make it return false.
		/// </summary>
		public static bool CheckMap(TreeFile file, Serializer ser, IMap map, IList<string> errors)
		{
			CheckMapStrings strs = ser.TreeDeserialize<CheckMapStrings>(file, "Strings");

			bool isCtf1 = false;
			bool isCtf2 = false;
			bool isRet1 = false;
			bool isRet2 = false;

			foreach (MapDoodad doodad in map.Doodads)
			{
				if (doodad.Key == CTFFlag1Key) isCtf1 = true;
				else if (doodad.Key == CTFFlag2Key) isCtf2 = true;
				else if (doodad.Key == CTFReturn1Key) isRet1 = true;
				else if (doodad.Key == CTFReturn2Key) isRet2 = true;
			}

			if (!isCtf1) errors.Add(strs.MapErrorFlag1);
			if (!isCtf2) errors.Add(strs.MapErrorFlag2);
			if (!isRet1) errors.Add(strs.MapErrorReturn1);
			if (!isRet2) errors.Add(strs.MapErrorReturn2);

			return errors.Count == 0;
		}

		/// <summary>
		/// Sets the game in motion.
		/// </summary>
		public override void StartGame(IServerGame game, INode modeSettingsNode)
		{
			base.StartGame(game, modeSettingsNode);

			// Two flags at the same spot add the same vector twice. Contains checks still work,
			// and respawnFlag treats the spot as open twice.
			foreach (IDoodad doodad in game.Doodads)
			{
				if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag1Key)
					originalFlags1.Add(doodad.Location);
				else if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag2Key)
					originalFlags2.Add(doodad.Location);
			}
		}
	
		/// <summary>
		/// Returns the initial data for this mode.
		/// </summary>
		public override byte[] GetInitData()
		{
			CTFInitData initData = new CTFInitData();
			initData.BaseInitData = base.GetInitData();
			// Sends unique IDs instead of tanks so the receiver can rebuild both carrier lists by
			// ID.
			initData.TanksWithFlags1 = new List<int>(tanksWithFlags1.Count);
			initData.TanksWithFlags2 = new List<int>(tanksWithFlags2.Count);

			foreach (ITank tank in tanksWithFlags1)
				initData.TanksWithFlags1.Add(tank.UniqueID);
			foreach (ITank tank in tanksWithFlags2)
				initData.TanksWithFlags2.Add(tank.UniqueID);

			return ser.BinarySerialize(initData);
		}
		
		/// <summary>
		/// Updates the server. No target framerate is enforced;
		/// that is up to the person using the object to regulate.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Remove disconnected tanks from our lists.
			List<ITank> remove = new List<ITank>();
			foreach (ITank tank in tanksWithFlags1)
			{
				if (!game.Tanks.Exists(tank.UniqueID))
					remove.Add(tank);
			}
			// Removal runs in a separate pass because removing from a List<T> inside its own
			// foreach throws InvalidOperationException.
			foreach (ITank tank in remove)
				tanksWithFlags1.Remove(tank);
			remove.Clear();

			foreach (ITank tank in tanksWithFlags2)
			{
				if (!game.Tanks.Exists(tank.UniqueID))
					remove.Add(tank);
			}
			foreach (ITank tank in remove)
				tanksWithFlags2.Remove(tank);

			// Team 2 carriers of flag 1 deliver to return point 2, and team 1 carriers of flag 2
			// deliver to return point 1.
			returnFlags(tanksWithFlags1, originalFlags1, CTFFlag1Key, CTFReturn2Key);
			returnFlags(tanksWithFlags2, originalFlags2, CTFFlag2Key, CTFReturn1Key);
		}

		public override void OnTankKilled(ITank tank, bool killedByZero)
		{
			base.OnTankKilled(tank, killedByZero);

			if (tanksWithFlags1.Contains(tank))
			{
				tanksWithFlags1.Remove(tank);
				// The flag is dropped at the death location with the rules' default orientation.
				// It is usually away from every home spot, so it counts as rescuable.
				game.SpawnNewDoodad(CTFFlag1Key,
					tank.Location,
					false,
					0,
					1.0,
					game.Rules.Doodads[CTFFlag1Key].Orientation);
			}
			else if (tanksWithFlags2.Contains(tank))
			{
				tanksWithFlags2.Remove(tank);
				game.SpawnNewDoodad(CTFFlag2Key,
					tank.Location,
					false,
					0,
					1.0,
					game.Rules.Doodads[CTFFlag2Key].Orientation);
			}
		}

		public override void OnDoodadCollected(ITank tank, IDoodad doodad)
		{
			base.OnDoodadCollected(tank, doodad);

			if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag1Key)
			{
				// Only the opposing team becomes a carrier. Any other tank that got past
				// VerifyDoodadCollect is the owning team picking up a dropped flag, which is a
				// rescue.
				if (tank.Team == 2)
				{
					tanksWithFlags1.Add(tank);
				}
				else
				{
					onFlagRescued(tank, doodad);
				}
			}
			else if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag2Key)
			{
				if (tank.Team == 1)
				{
					tanksWithFlags2.Add(tank);
				}
				else
				{
					onFlagRescued(tank, doodad);
				}
			}
		}

		public override bool VerifyDoodadCollect(ITank tank, IDoodad doodad)
		{
			// If it's a flag, verify.
			int team;

			// team is the team that owns the flag.
			if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag1Key)
			{
				team = 1;
			}
			else if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFFlag2Key)
			{
				team = 2;
			}
			else
			{
				return base.VerifyDoodadCollect(tank, doodad);
			}

			// Don't allow neutral tanks to pick up flags.
			if (tank.Team == 0)
				return false;

			// Don't allow players to pick up their own flag.
			if (tank.Team == team)
			{
				// The check accepts any home location of either team, not only this team's.
				if (originalFlags1.Contains(doodad.Location) || originalFlags2.Contains(doodad.Location))
					return false;
			}

			// Don't allow collection of a flag you already have.
			if (tank.Team != team)
			{
				// A tank carrying either flag cannot take another, so each carrier appears in at
				// most one list through this path.
				if (tanksWithFlags1.Contains(tank) || tanksWithFlags2.Contains(tank))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Returns information about the current game mode.
		/// </summary>
		public override object ModeInfo
		{
			get { return _info; }
		}

		#region CTFInfo

		class CTFInfo : ICTFInfo
		{
			private readonly CTFServer _ctf;

			public CTFInfo(CTFServer ctf)
			{
				_ctf = ctf;
			}

			public IEnumerable<IDoodad> GetFlags(int flagTeam)
			{
				// Because these are iterator methods, the argument check runs only when
				// enumeration starts, not when the method is called.
				if (flagTeam != 1 && flagTeam != 2)
					throw new ArgumentException("Flag team must be either 1 or 2.", "flagTeam");

				int key = flagTeam == 1 ? CTFServer.CTFFlag1Key : CTFServer.CTFFlag2Key;

				foreach(IDoodad doodad in _ctf.game.Doodads)
				{
					if (_ctf.game.Rules.Doodads.KeyOf(doodad.Rules) == key)
						yield return doodad;
				}
			}

			public IEnumerable<IDoodad> GetUncapturedFlags(int flagTeam)
			{
				if (flagTeam != 1 && flagTeam != 2)
					throw new ArgumentException("Flag team must be either 1 or 2.", "flagTeam");

				int key = flagTeam == 1 ? CTFServer.CTFFlag1Key : CTFServer.CTFFlag2Key;
				// A flag is uncaptured when it stands exactly on a recorded home position.
				// GetRescuableFlags takes the complement: same key, off every home position.
				List<Vector> originals = flagTeam == 1 ? _ctf.originalFlags1 : _ctf.originalFlags2;

				foreach (IDoodad doodad in _ctf.game.Doodads)
				{
					if (_ctf.game.Rules.Doodads.KeyOf(doodad.Rules) == key &&
						originals.Contains(doodad.Location))
						yield return doodad;
				}
			}
			
			public IEnumerable<IDoodad> GetRescuableFlags(int flagTeam)
			{
				if (flagTeam != 1 && flagTeam != 2)
					throw new ArgumentException("Flag team must be either 1 or 2.", "flagTeam");

				int key = flagTeam == 1 ? CTFServer.CTFFlag1Key : CTFServer.CTFFlag2Key;
				List<Vector> originals = flagTeam == 1 ? _ctf.originalFlags1 : _ctf.originalFlags2;

				foreach (IDoodad doodad in _ctf.game.Doodads)
				{
					if (_ctf.game.Rules.Doodads.KeyOf(doodad.Rules) == key &&
						!originals.Contains(doodad.Location))
						yield return doodad;
				}
			}

			public IEnumerable<ITank> GetTanksWithFlags(int flagTeam)
			{
				if (flagTeam != 1 && flagTeam != 2)
					throw new ArgumentException("Flag team must be either 1 or 2.", "flagTeam");

				List<ITank> tanks = flagTeam == 1 ? _ctf.tanksWithFlags1 : _ctf.tanksWithFlags2;
				// Yields straight from the live list, so a caller that enumerates across Update or
				// a kill event may hit a modified-collection exception.
				foreach (ITank tank in tanks)
				{
					yield return tank;
				}
			}

			public bool IsTankCarryingFlag(ITank tank)
			{
				return _ctf.tanksWithFlags1.Contains(tank)
					|| _ctf.tanksWithFlags2.Contains(tank);
			}
			
			public IEnumerable<IDoodad> GetReturnPoints(int rpTeam)
			{
				if (rpTeam != 1 && rpTeam != 2)
					throw new ArgumentException("Flag return point team must be either 1 or 2.", "rpTeam");

				int key = rpTeam == 1 ? CTFServer.CTFReturn1Key : CTFServer.CTFReturn2Key;

				foreach (IDoodad doodad in _ctf.game.Doodads)
				{
					if (_ctf.game.Rules.Doodads.KeyOf(doodad.Rules) == key)
						yield return doodad;
				}
			}
		}
		
		#endregion

		private void returnFlags(List<ITank> tanksWithFlags, List<Vector> originalFlags, int flagKey, int returnKey)
		{
			List<ITank> delete = new List<ITank>();

			foreach (ITank tank in tanksWithFlags)
			{
				// A carrier standing on several overlapping enemy return points is added to delete
				// once, and scores and respawns a flag only once.
				foreach (IDoodad doodad in new List<IDoodad>(game.Doodads.FindIntersectsWith(tank.Location)))
				{
					if (game.Rules.Doodads.KeyOf(doodad.Rules) == returnKey)
					{
						delete.Add(tank);
						// Tells client modes which tank, by unique ID, has just delivered.
						game.MessageClientModes(ser.BinarySerialize(tank.UniqueID));
						onFlagDelivered(tank, originalFlags, flagKey, returnKey);
						break;
					}
				}
			}

			// Carriers are removed after the loop for the same reason as in Update.
			foreach (ITank tank in delete)
			{
				tanksWithFlags.Remove(tank);
			}
		}

		protected virtual void onFlagDelivered(ITank tank, List<Vector> originalFlags, int flagKey, int returnKey)
		{
			// The carrier's player and team gain the delivery points, and the other team gains
			// FlagLostPoints under player 0. For example, a team 1 carrier gives team 2 the
			// lost-flag points.
			game.AddPoints(tank.Player, tank.Team, modeSettings.FlagDeliveredPoints);
			if (tank.Team == 1)
				game.AddPoints(0, 2, modeSettings.FlagLostPoints);
			else
				game.AddPoints(0, 1, modeSettings.FlagLostPoints);

			respawnFlag(originalFlags, flagKey);
		}

		protected virtual void onFlagRescued(ITank tank, IDoodad doodad)
		{
			game.AddPoints(tank.Player, tank.Team, modeSettings.FlagRescuedPoints);

			// Each team rescues only its own flag, so the team picks which home positions and key
			// to use. Team 0 never reaches here because VerifyDoodadCollect rejects it.
			if (tank.Team == 1)
				respawnFlag(originalFlags1, CTFFlag1Key);
			else if (tank.Team == 2)
				respawnFlag(originalFlags2, CTFFlag2Key);
		}

		protected void respawnFlag(List<Vector> locations, int flagKey)
		{
			List<Vector> open = new List<Vector>();

			// A home spot is occupied only by a flag of this key at exactly that vector. An
			// intersecting doodad of another kind, or one slightly offset, leaves the spot open.
			foreach (Vector v in locations)
			{
				var doodads = game.Doodads.FindIntersectsWith(v);
				bool ok = false;
				foreach (IDoodad doodad in doodads)
				{
					if (game.Rules.Doodads.KeyOf(doodad.Rules) == flagKey
						&& doodad.Location == v)
					{
						ok = true;
						break;
					}
				}

				if (!ok) open.Add(v);
			}

			// Throws when every home spot already holds a flag. For example, with three home spots
			// and two occupied, open holds one vector and the index is 0.
			if (open.Count == 0) throw new ApplicationException("Flag respawn location not found.");
			Vector val = open[game.Rand.Int32(0, open.Count-1)];

			game.SpawnNewDoodad(flagKey, val, false, 0, 1.0, game.Rules.Doodads[flagKey].Orientation);
		}
	}
}
