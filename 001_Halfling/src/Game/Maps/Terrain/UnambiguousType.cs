using System;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;
using Halfling.PortableHashing;

namespace Halfling.Game.Maps.Terrain
{
    /// <summary>
    /// An immutable class representing a specific TileType object that draws a specific sprite in a specific orientation.
    /// This class represents a tile type to which a specific image has been assigned, and for which the ambiguous situation code has been resolved to find the drawing orientation.
    /// </summary>
    [AutoPortableHashable]
    public class UnambiguousType<TGeneral> : ITileType, IEquatable<ITileType>, IEquatable<UnambiguousType<TGeneral>> where TGeneral : GeneralType<TGeneral>
    {
        /// <summary>
        /// Used for interpreting texcoord rotation.
        /// </summary>
        protected readonly Vector _source1, _source2, _source3, _source4;

        /// <summary>
        /// The texture of the parent type's sprite.
        /// </summary>
        public virtual Texture Texture { get { return AmbiguousType.Sprite.Texture; } }

        /// <summary>
        /// The texture mode of the parent type's sprite.
        /// </summary>
        public virtual TextureMode TextureMode { get { return AmbiguousType.Sprite.TextureMode; } }

        /// <summary>
        /// The AmbiguousType of which this UnambiguousType is a subtype.
        /// </summary>
        public AmbiguousType<TGeneral> AmbiguousType { get; private set; }

        /// <summary>
        /// The general type of the parent type.
        /// </summary>
        [PortableHash]
        public TGeneral GeneralType { get { return AmbiguousType.GeneralType; } }

        /// <summary>
        /// Describes the appearance of this type in the textual situation code format.
        /// </summary>
        [PortableHash]
        public string SituationCode { get; private set; }

        /// <summary>
        /// Describes the appearance of this type in the integer situation code format.
        /// </summary>
        [PortableHash]
        public int SituationCodeInt { get; private set; }

        /// <summary>
        /// Describes the orientation in which this type is drawn.
        /// </summary>
        public TypeRotation Rotation { get; private set; }

        /// <summary>
        /// Constructs an UnambiguousType with the specified values for its properties.
        /// </summary>
        /// <seealso cref="AmbiguousType"/>
        /// <seealso cref="SituationCode"/>
        /// <seealso cref="Rotation"/>
        public UnambiguousType(AmbiguousType<TGeneral> parentType, string sitCode, TypeRotation rot)
        {
            if (parentType == null) throw new ArgumentNullException("parentType");
            if (sitCode == null) throw new ArgumentNullException("sitCode");

            AmbiguousType = parentType;
            Rotation = rot;
            Rect src = parentType.Sprite.Source;
            switch (rot)
            {
                case TypeRotation.Rot0:
                    SituationCode = sitCode;
                    _source1 = src.TopLeft;  _source2 = src.TopRight;
                    _source3 = src.BottomLeft;  _source4 = src.BottomRight;
                    break;
                case TypeRotation.Rot90:
                    // Rot90 moves the last two characters to the front, so "abcdefgh" becomes
                    // "ghabcdef"; the code must be at least 8 characters long or Substring throws.
                    SituationCode = sitCode.Substring(6, 2) + sitCode.Substring(0, 6);
                    // The four corners are cycled one step for each quarter turn, and this cycle
                    // stays in step with the shift of SituationCode above.
                    _source1 = src.BottomLeft;  _source2 = src.TopLeft;
                    _source3 = src.BottomRight; _source4 = src.TopRight;
                    break;
                case TypeRotation.Rot180:
                    // Rot180 swaps the two halves, so "abcdefgh" becomes "efghabcd".
                    SituationCode = sitCode.Substring(4, 4) + sitCode.Substring(0, 4);
                    _source1 = src.BottomRight; _source2 = src.BottomLeft;
                    _source3 = src.TopRight;    _source4 = src.TopLeft;
                    break;
                case TypeRotation.Rot270:
                    // Rot270 moves the first two characters to the end, so "abcdefgh" becomes
                    // "cdefghab".
                    SituationCode = sitCode.Substring(2, 6) + sitCode.Substring(0, 2);
                    _source1 = src.TopRight;    _source2 = src.BottomRight;
                    _source3 = src.TopLeft;     _source4 = src.BottomLeft;
                    break;
                default:
                    // Rot0 stores sitCode unchanged, so only a rotated code is checked for length
                    // here; SitCodeToInt below checks every code.
                    throw new InvalidOperationException("Unknown TypeRotation.");
            }

            // This runs after the rotation, so the integer describes the rotated code and not
            // sitCode as passed in.
            SituationCodeInt = SitCodeToInt(SituationCode);
        }

        /// <returns>true iff the specified object is an UnambiguousType and has the same values for its properties.</returns>
        public override bool Equals(object obj)
        {
            return obj is UnambiguousType<TGeneral> && Equals((UnambiguousType<TGeneral>)obj);
        }

        /// <returns>Equals((UnambiguousType)tileType).</returns>
        bool IEquatable<ITileType>.Equals(ITileType tileType)
        {
            return tileType is UnambiguousType<TGeneral> && Equals((UnambiguousType<TGeneral>)tileType);
        }

        /// <returns>true iff the specified UnambiguousType has the same values for its properties.</returns>
        public bool Equals(UnambiguousType<TGeneral> unambiguousType)
        {
            // AmbiguousType is compared by reference and Rotation is included, so two rotations
            // that give the same SituationCode still count as different.
            return unambiguousType != null && AmbiguousType == unambiguousType.AmbiguousType &&
                SituationCode == unambiguousType.SituationCode && Rotation == unambiguousType.Rotation;
        }

        /// <returns>The hashcode of the AmbiguousType field, XORed with the hashcode of the SituationCode field, XORed
        /// with the hashcode of the Rotation field.</returns>
        public override int GetHashCode()
        {
            // This uses the same three fields as Equals, so equal objects always get equal hashes.
            return AmbiguousType.GetHashCode() ^ SituationCode.GetHashCode() ^ Rotation.GetHashCode();
        }

        /// <summary>
        /// Takes the physical position of this tile within a level, and produces a TileDrawInfo object that contains all information needed to draw this type.
        /// </summary>
        /// <seealso cref="TileDrawInfo"/>
        public virtual TileDrawInfo? MakeDrawInfo(Rect tilePos)
        {
            TileDrawInfo? baseInfo = AmbiguousType.MakeDrawInfo(tilePos);

            // A null from the parent means there is nothing to draw; only the texture coordinates
            // are overridden and the position comes from the parent.
            if (baseInfo != null)
            {
                TileDrawInfo info = baseInfo.Value;
                // TileDrawInfo is a struct, so info is a copy that can be changed here.
                info.Quad.V1.Tex = _source1;
                info.Quad.V2.Tex = _source2;
                info.Quad.V3.Tex = _source3;
                info.Quad.V4.Tex = _source4;
                return info;
            }
            else
                return null;
        }

        /// <summary>
        /// Takes the physical position of this tile within a level, and draws itself.
        /// </summary>
        public virtual void Draw(Display dis, Rect pos)
        {
            if (dis == null) throw new ArgumentNullException("dis");

            TileDrawInfo? baseInfo = MakeDrawInfo(pos);
            if (baseInfo != null)
            {
                dis.State.SetTo(baseInfo.Value.Texture);
                Quad quad = baseInfo.Value.Quad;
                dis.Draw(ref quad);
            }
        }

        /// <summary>
        /// Converts a situation code string to a situation code integer.
        /// </summary>
        public static int SitCodeToInt(string sitCode)
        {
            if (sitCode == null) throw new ArgumentNullException("sitCode");
            if (sitCode.Length != 8) throw new ArgumentException("The specified situation code must have length 8.");

            int x = 0;
            int multiplier = 1;
            // The string is read most significant bit first, so the last character is worth 1 and
            // the first is worth 128; "00000101" gives 5.
            for (int i = sitCode.Length - 1; i >= 0; i--)
            {
                switch (sitCode[i])
                {
                    case '0': break;
                    case '1':
                        x += multiplier;
                        break;
                    // Only '0' and '1' are accepted, so the result always falls between 0 and 255.
                    default:
                        throw new ArgumentException("Unknown situation code character: " + sitCode[i]);
                }
                multiplier *= 2;
            }

            return x;
        }

        /// <summary>
        /// Converts a situation code integer to a situation code string.
        /// </summary>
        public static string IntToSitCode(int sitCodeInt)
        {
            if (sitCodeInt < 0 || sitCodeInt > 0xFF) throw new ArgumentOutOfRangeException("sitCodeInt", "The specified situation code integer must be between 0 and 255.");

            System.Text.StringBuilder sitCodeString = new System.Text.StringBuilder(8);
            // This is the inverse of SitCodeToInt and always gives eight characters with leading
            // zeros; 5 gives "00000101".
            for (int base2 = 128; base2 > 0; base2 /= 2)
            {
                if (sitCodeInt >= base2)
                {
                    sitCodeString.Append('1');
                    sitCodeInt -= base2;
                }
                else
                    sitCodeString.Append('0');
            }
            return sitCodeString.ToString();
        }
    }
}
