/*
 * Builds a hash code from the members of an object marked with HashableAttribute or
 * EnumerableHashableAttribute, read from the object's runtime type. Each marked value is folded
 * into a running total with res = (res + 1) ^ hash, so both the values and the order in which
 * members are visited affect the result. A marked sequence is first reduced to one number by
 * HashEnumerable, which applies the same fold to its elements. A null member or element adds one
 * instead of a hash, but only where the matching flag allows it.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Halfling.Auto
{
    public static class AutoHasher
    {
        public static int HashAttributedObject(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Type type = obj.GetType();
            int res = 0;

            FieldInfo[] fieldInfos = type.GetFields(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                Object[] attrs;

                // The second test is needed because a lookup for HashableAttribute also returns
                // the derived EnumerableHashableAttribute.
                if ((attrs = fieldInfo.GetCustomAttributes(typeof(HashableAttribute), false)).Length > 0
                    && !(attrs[0] is EnumerableHashableAttribute))
                {
                    HashableAttribute hAttr = (HashableAttribute)attrs[0];
                    object val = fieldInfo.GetValue(obj);

                    // With two marked members hashing to 5 and 3, res goes from 0 to (0 + 1) ^ 5 =
                    // 4, then to (4 + 1) ^ 3 = 6. A null value without NullOkay reaches
                    // val.GetHashCode() and throws NullReferenceException.
                    if (hAttr.NullOkay && val == null)
                        ++res;
                    else
                        res = (res + 1) ^ val.GetHashCode();
                }
                else if ((attrs = fieldInfo.GetCustomAttributes(typeof(EnumerableHashableAttribute), false)).Length > 0)
                {
                    EnumerableHashableAttribute ehAttr = (EnumerableHashableAttribute)attrs[0];
                    object val = fieldInfo.GetValue(obj);

                    if (ehAttr.NullOkay && val == null)
                        ++res;
                    else
                        res = (res + 1) ^ HashEnumerable((IEnumerable) val, ehAttr.NullElementsOkay);
                }
            }

            PropertyInfo[] propertyInfos = type.GetProperties(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                Object[] attrs;

                if ((attrs = propertyInfo.GetCustomAttributes(typeof(HashableAttribute), false)).Length > 0
                    && !(attrs[0] is EnumerableHashableAttribute))
                {
                    HashableAttribute hAttr = (HashableAttribute)attrs[0];
                    object val = propertyInfo.GetValue(obj, null);

                    if (hAttr.NullOkay && val == null)
                        ++res;
                    else
                        res = (res + 1) ^ val.GetHashCode();
                }
                else if ((attrs = propertyInfo.GetCustomAttributes(typeof(EnumerableHashableAttribute), false)).Length > 0)
                {
                    EnumerableHashableAttribute ehAttr = (EnumerableHashableAttribute)attrs[0];
                    object val = propertyInfo.GetValue(obj, null);

                    if (ehAttr.NullOkay && val == null)
                        ++res;
                    else
                        res = (res + 1) ^ HashEnumerable((IEnumerable) val, ehAttr.NullElementsOkay);
                }
            }

            return res;
        }

        public static int HashEnumerable(IEnumerable obj)
        {
            // A null element in the sequence throws when its GetHashCode is called, because nulls
            // are not allowed here.
            return HashEnumerable(obj, false);
        }

        public static int HashEnumerable(IEnumerable obj, bool nullOkay)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            int res = 0;

            foreach (object val in obj)
            {
                // An empty sequence hashes to 0. With nullOkay set, a sequence of n null elements
                // hashes to n.
                if (nullOkay && val == null)
                    ++res;
                else
                    res = (res + 1) ^ val.GetHashCode();
            }

            return res;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HashableAttribute : Attribute
    {
        public bool NullOkay { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EnumerableHashableAttribute : HashableAttribute
    {
        public bool NullElementsOkay { get; set; }
    }
}
