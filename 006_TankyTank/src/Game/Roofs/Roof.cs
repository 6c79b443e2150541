/*
 * Abstract base for a roof. It copies the map roof's key into Type and its position into Rect, and
 * gives the roof a process-wide unique ID from a static counter that starts at int.MinValue. Group
 * stays null until it is assigned later, and Rules looks up this roof's rules by Type.
 */
using System;
using Halfling.Geometry.Dim2;

namespace TankyTank.Game.Roofs
{
    abstract class Roof : IRoof
    {
        static int _nextUniqueID = int.MinValue;

        private Game game;

        public Roof(Game game, Maps.MapRoof mr)
        {
            this.game = game;
            Group = null;
            Type = mr.Key;
            Rect = mr.Position;
            UniqueID = _nextUniqueID++;
        }

        public RoofGroup Group
        {
            get;
            set;
        }

        IRoofGroup IRoof.Group
        {
            get { return Group; }
        }

        public int Type
        {
            get;
            private set;
        }

        public RoofRules Rules
        {
            get { return game.Rules.Roofs[Type]; }
        }

        public Rect Rect
        {
            get;
            private set;
        }

        public int UniqueID
        {
            get;
            private set;
        }
    }
}
