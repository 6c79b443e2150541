/*
 * Decides whether two objects are equal by comparing only the fields and properties marked with
 * EquatableAttribute or its subclass EnumerableEquatableAttribute. Plainly marked members are
 * compared with Equals. Members marked for enumerables are compared element by element, either in
 * sequence or as unordered collections where duplicates count. The first differing member ends the
 * check with false; two nulls count as equal, and a null against a non-null counts as different.
 * The enumerable helpers are public and work on any pair of sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Auto
{
    public static class AutoEquator
    {
        /// <summary>
        /// Members are taken from the type parameter T, not from the runtime types of the
        /// arguments. Private fields declared in base classes of T are not returned by GetFields,
        /// so they are not compared.
        /// </summary>
        public static bool EquateAttributedObjects<T>(T obj1, T obj2)
        {
            Type type = typeof(T);

            FieldInfo[] fieldInfos = type.GetFields(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                Object[] attrs;

                // A lookup for EquatableAttribute also returns EnumerableEquatableAttribute
                // instances, because that class derives from it. The second test keeps enumerable
                // members out of this branch so they reach the else-if below.
                if ((attrs = fieldInfo.GetCustomAttributes(typeof(EquatableAttribute), false)).Length > 0
                    && !(attrs[0] is EnumerableEquatableAttribute))
                {
                    object fieldvalue1 = fieldInfo.GetValue(obj1);
                    object fieldvalue2 = fieldInfo.GetValue(obj2);

                    if (fieldvalue1 != null)
                    {
                        // Equals is called on the first value, so that type's override decides the
                        // result. For reference types without an override, this means reference
                        // identity.
                        if (fieldvalue2 == null || !fieldvalue1.Equals(fieldvalue2))
                            return false;
                    }
                    else
                    {
                        if (fieldvalue2 != null)
                            return false;
                    }
                }
                else if ((attrs = fieldInfo.GetCustomAttributes(typeof(EnumerableEquatableAttribute), false)).Length > 0)
                {
                    EnumerableEquatableAttribute eeAttr = (EnumerableEquatableAttribute)attrs[0];
                    object fieldvalue1 = fieldInfo.GetValue(obj1);
                    object fieldvalue2 = fieldInfo.GetValue(obj2);

                    if (fieldvalue1 != null)
                    {
                        // The values are cast to IEnumerable, so a member marked
                        // EnumerableEquatable must hold a sequence or the cast throws
                        // InvalidCastException. Ordered selects which helper compares them.
                        if (fieldvalue2 == null || !EquateEnumerables((IEnumerable)fieldvalue1, (IEnumerable)fieldvalue2, eeAttr.Ordered))
                            return false;
                    }
                    else
                    {
                        if (fieldvalue2 != null)
                            return false;
                    }
                }
            }

            PropertyInfo[] propertyInfos = type.GetProperties(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                Object[] attrs;

                if ((attrs = propertyInfo.GetCustomAttributes(typeof(EquatableAttribute), false)).Length > 0
                    && !(attrs[0] is EnumerableEquatableAttribute))
                {
                    object propValue1 = propertyInfo.GetValue(obj1, null);
                    object propValue2 = propertyInfo.GetValue(obj2, null);

                    if (propValue1 != null)
                    {
                        if (propValue2 == null || !propValue1.Equals(propValue2))
                            return false;
                    }
                    else
                    {
                        if (propValue2 != null)
                            return false;
                    }
                }
                else if ((attrs = propertyInfo.GetCustomAttributes(typeof(EnumerableEquatableAttribute), false)).Length > 0)
                {
                    EnumerableEquatableAttribute eeAttr = (EnumerableEquatableAttribute)attrs[0];
                    object propValue1 = propertyInfo.GetValue(obj1, null);
                    object propValue2 = propertyInfo.GetValue(obj2, null);

                    if (propValue1 != null)
                    {
                        if (propValue2 == null || !EquateEnumerables((IEnumerable)propValue1, (IEnumerable)propValue2, eeAttr.Ordered))
                            return false;
                    }
                    else
                    {
                        if (propValue2 != null)
                            return false;
                    }
                }
            }

            return true;
        }

        public static bool EquateEnumerables(IEnumerable obj1, IEnumerable obj2, bool ordered)
        {
            if (ordered) return EquateOrderedEnumerables(obj1, obj2);
            else return EquateUnorderedEnumerables(obj1, obj2);
        }

        /// <summary>
        /// Walks both sequences in step, comparing each pair with Equals and treating two null
        /// elements as equal.
        /// </summary>
        public static bool EquateOrderedEnumerables(IEnumerable obj1, IEnumerable obj2)
        {
            if (obj1 == null) return obj2 == null;
            if (obj2 == null) return false;

            IEnumerator e1 = obj1.GetEnumerator();
            IEnumerator e2 = obj2.GetEnumerator();

            bool b1, b2;

            // Both enumerators are advanced on every pass, even after one has ended, so after the
            // loop b1 and b2 show which sequence ran out. For [1, 2] against [1, 2, 3], the third
            // pass gives b1 false and b2 true, the loop stops, and the result is false. Equal
            // lengths end with both flags false.
            while (MoveEnumeratorsNext(e1, e2, out b1, out b2))
            {
                if (e1.Current != null)
                {
                    if (e2.Current == null || !e1.Current.Equals(e2.Current))
                        return false;
                }
                else
                {
                    if (e2.Current != null)
                        return false;
                }
            }

            return b1 == b2;
        }

        /// <summary>
        /// Compares the sequences as multisets: each element of obj1 must find and consume a
        /// distinct equal element in a working copy of obj2, and nothing may be left over. For {1,
        /// 1, 2} against {1, 2, 2}, the first 1 removes the only 1, the second 1 finds no match,
        /// and the result is false. Each search is linear, so the cost grows with the product of
        /// the two lengths.
        /// </summary>
        public static bool EquateUnorderedEnumerables(IEnumerable obj1, IEnumerable obj2)
        {
            if (obj1 == null) return obj2 == null;
            if (obj2 == null) return false;

            LinkedList<object> l2 = new LinkedList<object>();

            foreach (object obj in obj2)
                l2.AddLast(obj);

            foreach (object obj in obj1)
            {
                // Find uses default equality, so a null element matches a null in the copy, and
                // the first equal node is the one removed.
                LinkedListNode<object> node = l2.Find(obj);
                if (node == null) return false;
                l2.Remove(node);
            }

            return l2.Count == 0;
        }

        private static bool MoveEnumeratorsNext(IEnumerator e1, IEnumerator e2, out bool res1, out bool res2)
        {
            res1 = e1.MoveNext();
            res2 = e2.MoveNext();

            return res1 && res2;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EquatableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EnumerableEquatableAttribute : EquatableAttribute
    {
        public bool Ordered { get; set; }

        /// <summary>
        /// Comparison is ordered by default; setting Ordered to false in the attribute usage
        /// compares the sequences as multisets instead.
        /// </summary>
        public EnumerableEquatableAttribute()
        {
            Ordered = true;
        }
    }
}
