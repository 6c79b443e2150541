/*
 * Wraps an optional array of Rect values as a scene property with equality, hashing, a text form
 * and implicit conversions both ways. A null array is the default and prints as FullTextures. Any
 * other array is compared and hashed by reference, so two separate arrays holding the same
 * rectangles count as different.
 */
using System;

namespace Halfling.Scene.Dim2
{
    public class SourcesP : Property, IEquatable<SourcesP>
    {
        public Geometry.Dim2.Rect[] Value
        {
            get;
            private set;
        }

        public SourcesP(Geometry.Dim2.Rect[] value)
        {
            Value = value;
        }

        public static readonly SourcesP Default = new SourcesP(null);
        /// <summary>
        /// Same instance as Default, so Default == FullTextures is true and both hold a null array.
        /// </summary>
        public static readonly SourcesP FullTextures = Default;

        public override bool Equals(object obj)
        {
            return (obj is SourcesP) && Equals((SourcesP)obj);
        }

        public bool Equals(SourcesP sourcesP)
        {
            if (sourcesP == null)
            {
                return false;
            }
            // Arrays have no == overload, so this compares array references, not elements.
            return Value == sourcesP.Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public static bool operator ==(SourcesP sourcesP1, SourcesP sourcesP2)
        {
            // Casting to object keeps this operator from calling itself again.
            if ((object)sourcesP1 != null)
            {
                return sourcesP1.Equals(sourcesP2);
            }
            else
            {
                return (object)sourcesP2 == null;
            }
        }

        public static bool operator !=(SourcesP sourcesP1, SourcesP sourcesP2)
        {
            return !(sourcesP1 == sourcesP2);
        }

        public override string ToString()
        {
            return Value == null ? "FullTextures" : Value.ToString();
        }

        public static implicit operator SourcesP(Geometry.Dim2.Rect[] value)
        {
            return new SourcesP(value);
        }

        public static implicit operator Geometry.Dim2.Rect[](SourcesP sourcesP)
        {
            // Converting a null SourcesP throws NullReferenceException.
            return sourcesP.Value;
        }
    }
}
