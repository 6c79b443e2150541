/*
 * Copies an object's state member by member through reflection, steered by opt-in attributes on
 * its fields and properties. Clone creates a blank instance of the same runtime type and passes it
 * to CopyMembers. CopyMembers can also be called on its own to overwrite an existing object of
 * identical type. Members marked Cloneable get a copy made by ICloneable.Clone when their type
 * implements it. Members marked Copyable get the same value or reference, and unmarked members are
 * left untouched. Fields are gathered across the whole inheritance chain by GetAllFields, and all
 * fields are handled before any property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Halfling.Auto
{
    public static class AutoCloner
    {
        public static object Clone(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // No constructor runs on the new instance, so every member without Cloneable or
            // Copyable keeps its zero or null default instead of a value a constructor would have
            // set.
            object res = FormatterServices.GetSafeUninitializedObject(obj.GetType());
            CopyMembers(obj, res);

            return res;
        }

        /// <summary>
        /// dest is changed in place. Both objects must have exactly the same runtime type, so a
        /// derived instance paired with an instance of its base type is rejected.
        /// </summary>
        public static void CopyMembers(object source, object dest)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (dest == null)
                throw new ArgumentNullException("dest");
            if (source.GetType() != dest.GetType())
                throw new ArgumentException("The specified objects must be of the same type.");

            Type type = source.GetType();
            // Fields are gathered from every class in the hierarchy, so private fields declared in
            // base classes are copied too.
            FieldInfo[] fieldInfos = GetAllFields(type,
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                CloneableAttribute[] cloneableAttrs = fieldInfo.GetCustomAttributes(
                                                                typeof(CloneableAttribute),
                                                                false) as CloneableAttribute[];

                CopyableAttribute[] copyableAttrs = fieldInfo.GetCustomAttributes(
                                                                typeof(CopyableAttribute),
                                                                false) as CopyableAttribute[];

                // A member may carry only one of the two attributes. If it has both, the method
                // throws at that member, and members visited earlier keep the values already
                // written to dest.
                if (cloneableAttrs != null && cloneableAttrs.Length > 0)
                {
                    if (copyableAttrs != null && copyableAttrs.Length > 0)
                        throw new InvalidOperationException(
                            "The field \"" + fieldInfo.Name + "\" of type \"" + type.FullName +
                            "\" has both Cloneable and Copyable attributes.");

                    // When the member type does not implement ICloneable, Cloneable falls back to
                    // a plain copy and behaves exactly like Copyable.
                    if (typeof(ICloneable).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        object obj = fieldInfo.GetValue(source);

                        // A null value is accepted only when NullOkay is set. Otherwise the Clone
                        // call on the null reference throws NullReferenceException.
                        if (cloneableAttrs[0].NullOkay && obj == null)
                            fieldInfo.SetValue(dest, null);
                        else
                            fieldInfo.SetValue(dest, ((ICloneable)obj).Clone());
                    }
                    else
                    {
                        fieldInfo.SetValue(dest, fieldInfo.GetValue(source));
                    }
                }
                else if (copyableAttrs != null && copyableAttrs.Length > 0)
                {
                    // The value is copied as is, so for reference types source and dest end up
                    // sharing the same instance.
                    fieldInfo.SetValue(dest, fieldInfo.GetValue(source));
                }
            }

            // Properties are read through their getters and written through their setters, so an
            // attributed property needs both. This list comes from one GetProperties call on the
            // type, not from a walk of the base chain.
            PropertyInfo[] propertyInfos = type.GetProperties(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                CloneableAttribute[] cloneableAttrs = propertyInfo.GetCustomAttributes(
                                                                typeof(CloneableAttribute),
                                                                false) as CloneableAttribute[];

                CopyableAttribute[] copyableAttrs = propertyInfo.GetCustomAttributes(
                                                                typeof(CopyableAttribute),
                                                                false) as CopyableAttribute[];

                if (cloneableAttrs != null && cloneableAttrs.Length > 0)
                {
                    if (copyableAttrs != null && copyableAttrs.Length > 0)
                        throw new InvalidOperationException(
                            "The property \"" + propertyInfo.Name + "\" of type \"" + type.FullName +
                            "\" has both Cloneable and Copyable attributes.");

                    if (typeof(ICloneable).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        object obj = propertyInfo.GetValue(source, null);

                        if (cloneableAttrs[0].NullOkay && obj == null)
                            propertyInfo.SetValue(dest, null, null);
                        else
                            propertyInfo.SetValue(dest, ((ICloneable)obj).Clone(), null);
                    }
                    else
                    {
                        propertyInfo.SetValue(dest, propertyInfo.GetValue(source, null), null);
                    }
                }
                else if (copyableAttrs != null && copyableAttrs.Length > 0)
                {
                    propertyInfo.SetValue(dest, propertyInfo.GetValue(source, null), null);
                }
            }
        }

        /// <summary>
        /// GetFields does not return private fields declared in base classes, so this walks from
        /// type up through each BaseType until null and adds only the fields each class declares
        /// itself. For B deriving from A, the result holds B's fields, then A's, then those of
        /// object, with no duplicates because of DeclaredOnly.
        /// </summary>
        private static FieldInfo[] GetAllFields(Type type, BindingFlags flags)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null; t = t.BaseType)
                fields.AddRange(t.GetFields(flags | BindingFlags.DeclaredOnly));
            return fields.ToArray();
        }
    }

    /// <summary>
    /// Marks a field or property that CopyMembers fills with a clone of the source value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CloneableAttribute : Attribute
    {
        /// <summary>
        /// When false, a null member value under Cloneable is not accepted and makes the copy
        /// throw.
        /// </summary>
        public bool NullOkay { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CopyableAttribute : Attribute
    {
    }
}
