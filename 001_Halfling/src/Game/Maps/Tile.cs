/*
 * A value type for one map tile that stores its grid coordinates, its world rectangle, its
 * resolved tile type and the key that type came from. One constructor takes every part directly;
 * the other derives the rectangle from the grid cell and tile size and looks the type up in a tile
 * set by key. Equality and hashing use all five fields, and two null types count as equal.
 */
using System;
using Halfling.Geometry.Dim2;

namespace Halfling.Game.Maps
{
    public struct Tile<TKey, TTileType> where TKey : struct
        where TTileType : ITileType
    {
        public int X;
        public int Y;

        public Rect Position;

        public TTileType Type;
        public TKey TypeKey;

        public Tile(int x, int y, Rect pos, TTileType type, TKey typeKey)
            : this()
        {
            X = x;
            Y = y;
            Position = pos;
            Type = type;
            TypeKey = typeKey;
        }
        public Tile(int x, int y, Vector tileSize, TKey typeKey, ITileSet<TKey, TTileType> tileSet)
            : this()
        {
            if (tileSet == null)
                throw new ArgumentNullException("tileSet");

            X = x;
            Y = y;
            // The grid cell times the tile size gives the rectangle: x = 2, y = 3 and tile size
            // (16, 16) give a 16 by 16 rectangle starting at (32, 48).
            Position = new Rect(x * tileSize.X, y * tileSize.Y, tileSize.X, tileSize.Y);
            TypeKey = typeKey;
            Type = tileSet[typeKey];
        }

        public override bool Equals(object obj)
        {
            return obj is Tile<TKey, TTileType> && Equals((Tile<TKey, TTileType>) obj);
        }
        public bool Equals(Tile<TKey, TTileType> t)
        {
            return X == t.X && Y == t.Y && Position == t.Position && ((Type != null && Type.Equals(t.Type))
                || (Type == null && t.Type == null)) && TypeKey.Equals(t.TypeKey);
        }
        public override int GetHashCode()
        {
            // The hash XORs the same fields Equals compares, so equal tiles always hash alike.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Position.GetHashCode()
                ^ (Type != null ? Type.GetHashCode() : 0) ^ TypeKey.GetHashCode();
        }
        public static bool operator ==(Tile<TKey, TTileType> t1, Tile<TKey, TTileType> t2)
        {
            return t1.Equals(t2);
        }
        public static bool operator !=(Tile<TKey, TTileType> t1, Tile<TKey, TTileType> t2)
        {
            return !t1.Equals(t2);
        }
    }
}
