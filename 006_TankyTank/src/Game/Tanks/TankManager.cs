/*
 * Keeps the live tanks in a dictionary keyed by TankID and mirrors their positions in a spatial
 * tree for shape queries. Update sets an updating flag and runs each tank's Update. Add and Remove
 * calls made while the flag is set go into pending lists, which are applied after every tank has
 * updated. Update then rebuilds the tree. The Find methods query the tree and then drop any hit
 * whose UniqueID is no longer a key in the dictionary. Explicit ITanks members forward to the
 * typed versions.
 */
using System;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Graphics;


namespace TankyTank.Game.Tanks
{

	class TankManager : ITanks, IEnumerable<Tank>
	{

		#region Variables

		private Game game;

		// TankID -> Tank
		private Dictionary<int, Tank> tanks = new Dictionary<int, Tank>();
		/// <summary>
		/// Rebuilt only by RefreshBsp. Between rebuilds it can hold old positions and leave out
		/// tanks added since the last rebuild.
		/// </summary>
		private IContainer<Tank, Circle> map;

		private Dictionary<int, Tank> newTanks = new Dictionary<int, Tank>();
		private List<int> deadTanks = new List<int>();
		/// <summary>
		/// True only inside Update. It routes Add and Remove to the pending collections so the
		/// tanks dictionary is not changed while it is being enumerated, which would make the
		/// Dictionary enumerator throw.
		/// </summary>
		private bool updating;

		#endregion // Variables

		public TankManager(Game game)
		{
			this.game = game;
			this.map = new GeoTree<Tank, Circle>();
		}



		#region Manager Items

		/// <summary>
		/// Checking both dictionaries means an ID that is already live, or already pending, throws
		/// InvalidOperationException.
		/// </summary>
		public void Add(TankInit init)
		{
			if (!tanks.ContainsKey(init.TankID) && !newTanks.ContainsKey(init.TankID))
			{
				if (updating)
				{
					newTanks.Add(init.TankID, makeTank(init));
				}
				else
				{
					tanks.Add(init.TankID, makeTank(init));
				}
			}
			else
			{
				throw new InvalidOperationException("Tank '" + init.TankID + "' already exists.");
			}
		}

		public void AddRange(IEnumerable<TankInit> inits)
		{
			foreach (TankInit init in inits)
			{
				Add(init);
			}
		}

		/// <summary>
		/// Exists checks only live tanks, so removing a tank still pending in newTanks throws.
		/// During Update a repeated removal is recorded once.
		/// </summary>
		public void Remove(int id)
		{
			if (Exists(id))
			{
				if (updating)
				{
					if (!deadTanks.Contains(id))
					{
						deadTanks.Add(id);
					}
				}
				else
				{
					tanks.Remove(id);
				}
			}
			else
			{
				throw new InvalidOperationException("Tank '" + id + "' does not exist.");
			}
		}

		public void Update()
		{
			#region Update

			updating = true;

			foreach (Tank tank in tanks.Values)
			{
				tank.Update();
			}

			// Dead tanks are removed before new ones are added. A tank queued for removal is still
			// live while queued, so Add rejects its ID, and the two lists cannot clash on an ID.
			foreach (int id in deadTanks)
			{
				tanks.Remove(id);
			}
			deadTanks.Clear();

			foreach (KeyValuePair<int, Tank> pair in newTanks)
			{
				tanks.Add(pair.Key, pair.Value);
			}
			newTanks.Clear();

			// Rebuilding here lets the queries see this step's moves, additions and removals.
			RefreshBsp();

			updating = false;

			#endregion // Update
		}

		/// <summary>
		/// A full clear and reinsert of each tank at tank.Position. An Add or Remove made outside
		/// Update is reflected in the tree only after this runs.
		/// </summary>
		public void RefreshBsp()
		{
			map.Clear();
			foreach (Tank tank in tanks.Values)
			{
				map.Add(tank, tank.Position);
			}
		}

		#endregion // Manager Items


		#region Enumeration

		public IEnumerator<Tank> GetEnumerator()
		{
			return tanks.Values.GetEnumerator();
		}

		IEnumerator<ITank> IEnumerable<ITank>.GetEnumerator()
		{
			foreach (Tank tank in this)
			{
				yield return tank;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion // Enumeration


		#region READ ONLY PROPERTIES/METHODS

		public bool Exists(int id)
		{
			return tanks.ContainsKey(id);
		}

		/// <summary>
		/// Scans every live tank. It returns an empty array when none has the given player.
		/// </summary>
		public Tank[] GetPlayedBy(int player)
		{
			List<Tank> played = new List<Tank>();

			foreach (Tank tank in tanks.Values)
			{
				if (tank.Player == player)
				{
					played.Add(tank);
				}
			}

			return played.ToArray();
		}
		ITank[] ITanks.GetPlayedBy(int player)
		{
			return GetPlayedBy(player);
		}

		public int Count
		{
			get
			{
				return tanks.Count;
			}
		}

		/// <summary>
		/// Get a tank by its entityID.
		/// </summary>
		public Tank this[int id]
		{
			// Throws KeyNotFoundException instead of the Dictionary's own error, naming the
			// missing ID.
			get
			{
				if (Exists(id))
				{
					return tanks[id];
				}
				else
				{
					throw new KeyNotFoundException("Tank '" + id + "' does not exist.");
				}
			}
		}
		ITank ITanks.this[int id]
		{
			get
			{
				return this[id];
			}
		}

		/// <summary>
		/// Builds one TankInit per live tank, in dictionary enumeration order, by calling each
		/// tank's GetInitData.
		/// </summary>
		public TankInit[] GetInitData()
		{
			List<TankInit> temp = new List<TankInit>(Count);

			foreach (Tank tank in this)
			{
				temp.Add(tank.GetInitData());
			}

			return temp.ToArray();
		}

		/// <summary>
		/// Results are lazy, so the Exists filter runs as the caller enumerates.
		/// </summary>
		public IEnumerable<Tank> FindAt(IShape pos)
		{
			foreach (Geo<Tank, Circle> geo in map.FindAt(pos))
			{
				if (Exists(geo.Object.UniqueID))
				{
					yield return geo.Object;
				}
			}
		}
		IEnumerable<ITank> ITanks.FindAt(IShape pos)
		{
			return FindAt(pos);
		}

		public IEnumerable<Tank> FindWithin(IShape area)
		{
			foreach (Geo<Tank, Circle> geo in map.FindWithin(area))
			{
				if (Exists(geo.Object.UniqueID))
				{
					yield return geo.Object;
				}
			}
		}
		IEnumerable<ITank> ITanks.FindWithin(IShape area)
		{
			return FindWithin(area);
		}

		public IEnumerable<Tank> FindContains(IShape area)
		{
			foreach (Geo<Tank, Circle> geo in map.FindContains(area))
			{
				if (Exists(geo.Object.UniqueID))
				{
					yield return geo.Object;
				}
			}
		}
		IEnumerable<ITank> ITanks.FindContains(IShape area)
		{
			return FindContains(area);
		}

		public IEnumerable<Tank> FindIntersectsWith(IShape area)
		{
			foreach (Geo<Tank, Circle> geo in map.FindIntersectsWith(area))
			{
				if (Exists(geo.Object.UniqueID))
				{
					yield return geo.Object;
				}
			}
		}
		IEnumerable<ITank> ITanks.FindIntersectsWith(IShape area)
		{
			return FindIntersectsWith(area);
		}

		/// <summary>
		/// Same filtering as the one-argument overload, and also skips the tank whose UniqueID
		/// equals exception.
		/// </summary>
		public IEnumerable<Tank> FindIntersectsWith(IShape area, int exception)
		{
			foreach (Geo<Tank, Circle> geo in map.FindIntersectsWith(area))
			{
				if (Exists(geo.Object.UniqueID) && geo.Object.UniqueID != exception)
				{
					yield return geo.Object;
				}
			}
		}
		IEnumerable<ITank> ITanks.FindIntersectsWith(IShape area, int exception)
		{
			return FindIntersectsWith(area, exception);
		}

		#endregion // READ ONLY PROPERTIES/METHODS


		/// <summary>
		/// Every tank added through Add or AddRange is built here. Overriding it changes the Tank
		/// type that gets created.
		/// </summary>
		protected virtual Tank makeTank(TankInit init)
		{
			return new Tank(game, init);
		}
	}
}
