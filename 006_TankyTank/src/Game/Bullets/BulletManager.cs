using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Application.Bases;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Graphics;
using Halfling.Interpolation;
using TankyTank.Game.Tanks;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// A collection of Bullet objects.
	/// 
	/// Manages the lifetimes of Bullet objects.
	/// </summary>
	class BulletManager : IBullets
	{
	//##################################################################################################################
	//  PROTECTED VARIABLES
	//##################################################################################################################
		/// <summary>
		/// The Game of which this BulletManager is a part.
		/// </summary>
		Game game;

		/// <summary>
		/// The existing bullets, mapped by their IDs.
		/// </summary>
		Dictionary<BulletID, Bullet> bullets = new Dictionary<BulletID, Bullet>();

		/// <summary>
		/// The new bullets, mapped by their IDs.
		/// </summary>
		Dictionary<BulletID, Bullet> newBullets = new Dictionary<BulletID, Bullet>();

		/// <summary>
		/// The bullets that must be removed this update.
		/// </summary>
		List<BulletID> deadBullets = new List<BulletID>();

		/// <summary>
		/// The bullet location map.
		/// </summary>
		IContainer<Bullet, Circle> map;

		/// <summary>
		/// Whether or not we are currently updating the bullets.
		/// </summary>
		bool updating;


	//##################################################################################################################
	//  PUBLIC METHODS
	//##################################################################################################################
		/// <summary>
		/// Constructor.
		/// </summary>
		public BulletManager(Game game)
		{
			// The map is rebuilt from scratch at the end of every Update, so it is only as current
			// as the last completed update.
			this.game = game;
			this.map = new GeoTree<Bullet, Circle>();
		}

		/// <summary>
		/// Adds a bullet to the collection.
		/// </summary>
		public void Add(BulletInit init)
		{
			// An ID is rejected if it is live or already queued for adding, so a bullet queued
			// during an update cannot be added a second time before it is merged.
			if (!this.bullets.ContainsKey(init.BulletID) && !this.newBullets.ContainsKey(init.BulletID))
			{
				// While Update is iterating the bullets dictionary, adding to it would invalidate
				// the enumerator, so new bullets wait in newBullets until the loop is done.
				if (this.updating)
				{
					// If we're updating, but don't want to add this bullet yet,
					// add it to the new dictionary.
					this.newBullets.Add(init.BulletID, this.makeBullet(init));
				}
				else
				{
					// Otherwise, add the bullet normally.
					this.bullets.Add(init.BulletID, this.makeBullet(init));
				}
			}
			else
			{
				// This bullet already exists.  That's bad!
				throw new InvalidOperationException("Bullet '" + init.BulletID + "' already exists.");
			}
		}

		/// <summary>
		/// Adds a range of bullets to the collection.
		/// </summary>
		public void AddRange(IEnumerable<BulletInit> inits)
		{
			foreach (BulletInit init in inits)
			{
				this.Add(init);
			}
		}

		/// <summary>
		/// Removes a bullet from the collection.
		/// </summary>
		public void Remove(BulletID id)
		{
			// Only live bullets can be removed; a bullet still queued in newBullets is not found
			// by Exists and throws here.
			if (this.Exists(id))
			{
				// Removing during iteration would invalidate the enumerator, so the ID is queued
				// and dropped after the update loop.
				if (this.updating)
				{
					// If we're updating, but don't want to remove this bullet yet,
					// mark it dead for next frame.
					if (!this.deadBullets.Contains(id))
					{
						this.deadBullets.Add(id);
					}
				}
				else
				{
					// Otherwise, remove the bullet normally.
					this.bullets.Remove(id);
				}
			}
			else
			{
				// This bullet doesn't exist.  That's bad!
				throw new InvalidOperationException("Bullet '" + id + "' does not exist.");
			}
		}

		/// <summary>
		/// Updates input-dependent aspects of each bullet.
		/// </summary>
		public void UpdateInput()
		{
			foreach (Bullet bullet in this.bullets.Values)
			{
				bullet.UpdateInput();
			}
		}

		/// <summary>
		/// Updates logical aspects of each bullet.
		/// </summary>
		public void Update()
		{
			// Set before the loop so that Add and Remove called from inside bullet.Update are
			// deferred rather than changing the dictionary being enumerated.
			this.updating = true;

			// Update each bullet
			foreach (Bullet bullet in this.bullets.Values)
			{
				bullet.Update();
			}

			// Remove the dead bullets
			foreach (BulletID removeID in this.deadBullets)
			{
				// Dead bullets are removed before new ones are merged, so a bullet that is removed
				// and re-added with the same ID in one update ends up as the new instance.
				this.bullets.Remove(removeID);
			}

			this.deadBullets.Clear();

			// Add the new bullets
			foreach (KeyValuePair<BulletID, Bullet> pair in this.newBullets)
			{
				this.bullets.Add(pair.Key, pair.Value);
			}

			this.newBullets.Clear();

			// Build the bullet location map
			this.map.Clear();
			// The map is filled only after removals and additions, so queries see exactly the
			// bullets that are live after this update.
			foreach (Bullet bullet in this.bullets.Values)
			{
				this.map.Add(bullet, new Circle(bullet.Location, bullet.Rules.Radius));
			}

			// Cleared only at the end, so Add or Remove calls during the merge steps above would
			// still be deferred to the next update.
			this.updating = false;
		}


	//##################################################################################################################
	//  INTERFACE METHODS
	//##################################################################################################################
		#region IBullets Members

		/// <summary>
		/// Returns an enumerable, inoperable, view of the collection.
		/// </summary>
		public IEnumerator<Bullet> GetEnumerator()
		{
			// Enumerating while Add or Remove runs outside an update changes the dictionary and
			// makes this enumerator throw.
			return this.bullets.Values.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerable, inoperable, view of the collection.
		/// </summary>
		IEnumerator<IBullet> IEnumerable<IBullet>.GetEnumerator()
		{
			foreach (IBullet bullet in this)
				yield return bullet;
		}

		/// <summary>
		/// Returns an enumerable, inoperable, view of the collection.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Checks if the specified bullet exists.
		/// </summary>
		public bool Exists(BulletID id) { return this.bullets.ContainsKey(id); }


		/// <summary>
		/// Gets the number of bullets.
		/// </summary>
		public int Count { get { return this.bullets.Count; } }

		/// <summary>
		/// Gets the specified bullet.
		/// </summary>
		public Bullet this[BulletID id]
		{
			get
			{
				if (this.Exists(id))
				{
					return this.bullets[id];
				}
				else
				{
					// This bullet doesn't exist.  That's bad!
					throw new KeyNotFoundException("Bullet '" + id + "' does not exist.");
				}
			}
		}

		/// <summary>
		/// Gets the specified bullet.
		/// </summary>
		IBullet IBullets.this[BulletID id]
		{
			get { return this[id]; }
		}


		/// <summary>
		/// Gets the initialization packets for every bullet in the collection.
		/// </summary>
		public BulletInit[] GetInitData()
		{
			List<BulletInit> inits = new List<BulletInit>(this.Count);

			foreach (Bullet bullet in this)
			{
				inits.Add(bullet.GetInitData());
			}

			return inits.ToArray();
		}


		/// <summary>
		/// Returns all bullets with bounding circles containing the specified location.
		/// </summary>
		public IEnumerable<Bullet> FindAt(IShape pos)
		{
			// The map can hold bullets removed since the last Update, so each hit is checked
			// against the live dictionary before it is returned.
			return from geo in this.map.FindAt(pos)
				   where this.Exists(geo.Object.UniqueID)
				   select geo.Object;
		}

		/// <summary>
		/// Returns all bullets with bounding circles containing the specified location.
		/// </summary>
		IEnumerable<IBullet> IBullets.FindAt(IShape pos)
		{
			return this.FindAt(pos);
		}

		/// <summary>
		/// Returns all bullets with bounding circles contained by the specified area.
		/// </summary>
		public IEnumerable<Bullet> FindWithin(IShape area)
		{
			return from geo in this.map.FindWithin(area)
				   where this.Exists(geo.Object.UniqueID)
				   select geo.Object;
		}

		/// <summary>
		/// Returns all bullets with bounding circles contained by the specified area.
		/// </summary>
		IEnumerable<IBullet> IBullets.FindWithin(IShape area)
		{
			return this.FindWithin(area);
		}

		/// <summary>
		/// Returns all bullets with bounding circles that contain the specified area.
		/// </summary>
		public IEnumerable<Bullet> FindContains(IShape area)
		{
			return from geo in this.map.FindContains(area)
				   where this.Exists(geo.Object.UniqueID)
				   select geo.Object;
		}

		/// <summary>
		/// Returns all bullets with bounding circles that contain the specified area.
		/// </summary>
		IEnumerable<IBullet> IBullets.FindContains(IShape area)
		{
			return this.FindContains(area);
		}

		/// <summary>
		/// Returns all bullets with bounding circles intersecting the specified area.
		/// </summary>
		public IEnumerable<Bullet> FindIntersectsWith(IShape area)
		{
			return from geo in this.map.FindIntersectsWith(area)
				   where this.Exists(geo.Object.UniqueID)
				   select geo.Object;
		}

		/// <summary>
		/// Returns all bullets with bounding circles intersecting the specified area.
		/// </summary>
		IEnumerable<IBullet> IBullets.FindIntersectsWith(IShape area)
		{
			return this.FindIntersectsWith(area);
		}

		/// <summary>
		/// Returns all bullets with bounding circles intersecting the specified area.
		/// </summary>
		public IEnumerable<Bullet> FindIntersectsWith(IShape area, BulletID exception)
		{
			// Same as the overload above, but also leaves out the given ID, so a bullet can query
			// its own surroundings without finding itself.
			return from geo in this.map.FindIntersectsWith(area)
				   where this.Exists(geo.Object.UniqueID) && geo.Object.UniqueID != exception
				   select geo.Object;
		}

		/// <summary>
		/// Returns all bullets with bounding circles intersecting the specified area.
		/// </summary>
		IEnumerable<IBullet> IBullets.FindIntersectsWith(IShape area, BulletID exception)
		{
			return this.FindIntersectsWith(area, exception);
		}

		#endregion


	//##################################################################################################################
	//  PRIVATE METHODS
	//##################################################################################################################
		/// <summary>
		/// Subclasses must override to create the correct type of Bullet.
		/// </summary>
		protected virtual Bullet makeBullet(BulletInit init)
		{
			// Called from Add, so a subclass override must not depend on its own fields being set
			// before the base constructor returns.
			return new Bullet(this.game, init);
		}
	}
}
