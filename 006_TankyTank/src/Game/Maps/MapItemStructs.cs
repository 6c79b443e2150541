using System;
using Halfling.Serialization;
using TankyTank.Game.Doodads;
using Halfling.Geometry.Dim2;

namespace TankyTank.Game.Maps
{
    /// <summary>
    /// Represents an instance of a DoodadClass defined in DoodadRules at a certain location or area in a GameMap.
    /// </summary>
    [AutoSerializable]
    public struct MapDoodad : IEquatable<MapDoodad>
    {
        /// <summary>
        /// The location of the doodad.  For random doodads, this is the center of the area where doodads are created.
        /// </summary>
        [Serial] public readonly Vector Location;

        /// <summary>
        /// The key of the doodad in the DoodadRules database.
        /// </summary>
        [Serial] public readonly int Key;

        /// <summary>
        /// The animation number we're using
        /// </summary>
        [Serial] public readonly int AnimationIndex;

        /// <summary>
        /// The relative scale of the Doodad.
        /// </summary>
        [Serial] public readonly double Scale;
        /// <summary>
        /// The facing of the Doodad
        /// </summary>
        [Serial] public readonly Direction Orientation;

        public MapDoodad(Vector loc, int key, int animIndex, double scale, Direction orientation)
        {
            Location = loc;
            Key = key;
            AnimationIndex = animIndex;
            Scale = scale;
            Orientation = orientation;
        }

        /// <summary>
        /// Rebuilds the location vector from separate X and Y values.
        /// </summary>
        public MapDoodad(OldMapDoodad_v0_8_2 oldDoodad)
        {
            Location = new Vector(oldDoodad.LocationX, oldDoodad.LocationY);
            Key = oldDoodad.Key;
            AnimationIndex = oldDoodad.AnimationIndex;
            Scale = oldDoodad.Scale;
            Orientation = oldDoodad.Orientation;
        }
        /// <summary>
        /// Takes only location and key from this record; animation 0, scale 1 and orientation 0 are
        /// set as defaults.
        /// </summary>
        public MapDoodad(OldMapDoodad_v0_6_0 oldDoodad)
        {
            Location = new Vector(oldDoodad.LocationX, oldDoodad.LocationY);
            Key = oldDoodad.Key;
            AnimationIndex = 0;
            Scale = 1;
            Orientation = 0;
        }


        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            return obj is MapDoodad && Equals((MapDoodad)obj);
        }

        /// <summary>
        /// Equality compares location, key, scale and orientation but not AnimationIndex, so
        /// doodads differing only in animation count as equal. Scale is compared exactly as a
        /// double.
        /// </summary>
        public bool Equals(MapDoodad doodad)
        {
            return Location == doodad.Location &&
                   Key == doodad.Key &&
                   Scale == doodad.Scale &&
                   Orientation == doodad.Orientation;
        }

        /// <summary>
        /// Combines the same fields Equals compares, so equal doodads always hash alike; adding a
        /// field to one needs the same in the other.
        /// </summary>
        public override int GetHashCode()
        {
            return Location.GetHashCode() ^ Key.GetHashCode() ^ Scale.GetHashCode() ^ Orientation.GetHashCode();
        }

        /// <summary>
        /// Collision circle radius is the rule radius times Scale, e.g. radius 10 at scale 1.5
        /// gives 15. Key must index an entry in rules.
        /// </summary>
        public Circle GetPosition(RuleSet<DoodadRules> rules)
        {
            return new Circle(Location, rules[Key].Radius * Scale);
        }
    }

    /// <summary>
    /// Represents an instance of a RoofClass defined in RoofRules at a certain location in a GameMap.
    /// </summary>
    [AutoSerializable]
    public struct MapRoof : IEquatable<MapRoof>
    {
        /// <summary>
        /// The location of the ceiling.
        /// </summary>
        [Serial] public readonly Rect Position;

        /// <summary>
        /// The key of the roof in the RoofRules database.
        /// </summary>
        [Serial] public readonly int Key;

        public MapRoof(Rect pos, int key)
        {
            Position = pos;
            Key = key;
        }

        public override bool Equals(object obj)
        {
            return obj is MapRoof && Equals((MapRoof)obj);
        }

        public bool Equals(MapRoof roof)
        {
            return Position == roof.Position &&
                   Key == roof.Key;
        }

        /// <summary>
        /// Must use the same fields as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ Key.GetHashCode();
        }
    }
}
