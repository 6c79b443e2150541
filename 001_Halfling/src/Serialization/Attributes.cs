/*
 * Declares attributes that only carry data and have no logic of their own. The type-level markers
 * have no fields, so marking a class or struct with one is the whole signal. The member-level
 * attributes each hold Read and Write flags that default to true. The others store one value each,
 * given to the constructor: an alias, an optional default, a replacement type or a progress
 * weight. Every AttributeUsage restricts where the attribute may be applied, so misplacing one is
 * a compile error.
 */
using System;
using Halfling.Collections;

namespace Halfling.Serialization
{
	#region Type Serial Semantics
	/// <summary>
	/// A marker with no fields; it is limited to classes and structs, and its presence is its only
	/// information.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
	public class AutoSerializableAttribute : Attribute
	{
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
	public class AutoBinarySerializableAttribute : Attribute
	{
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
	public class AutoXmlSerializableAttribute : Attribute
	{
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
	public class AutoTreeSerializableAttribute : Attribute
	{
	}
	#endregion
	#region Member Serial Semantics
	/// <summary>
	/// Applies to fields and properties only, unlike the type-level markers above.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class SerialAttribute : Attribute
	{
		/// <summary>
		/// Both flags start true, so a bare [Serial] sets Read and Write; [Serial(Write = false)]
		/// leaves only Read true.
		/// </summary>
		public bool Read = true;
		public bool Write = true;
	}
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class BinarySerialAttribute : Attribute
	{
		public bool Read = true;
		public bool Write = true;
	}
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class XmlSerialAttribute : Attribute
	{
		public bool Read = true;
		public bool Write = true;
	}
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class TreeSerialAttribute : Attribute
	{
		public bool Read = true;
		public bool Write = true;
	}
	#endregion
	#region Other Member Semantics
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class AliasAttribute : Attribute
	{
		/// <summary>
		/// Readonly and set only by the constructor, so the alias cannot change after the attribute
		/// is built.
		/// </summary>
		public readonly string Alias;
		
		public AliasAttribute(string alias)
		{ Alias = alias; }
	}
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class OptionalAttribute : Attribute
	{
		/// <summary>
		/// HasDefaultValue is what tells the two constructors apart: [Optional(null)] gives
		/// HasDefaultValue true with a null DefaultValue, while [Optional] gives false.
		/// </summary>
		public readonly object DefaultValue;
		public readonly bool HasDefaultValue;
		
		public OptionalAttribute(object defaultValue)
		{ DefaultValue = defaultValue; HasDefaultValue = true; }
		
		public OptionalAttribute()
		{ HasDefaultValue = false; }
	}
	#endregion
	#region Type Semantics
	/// <summary>
	/// Unlike the other attributes, this one may also target interfaces, fields and properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Property|AttributeTargets.Field|AttributeTargets.Interface)]
	public class LockAttribute : Attribute
	{
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Interface)]
	public class DeserializeAsAttribute : Attribute
	{
		/// <summary>
		/// Stored exactly as passed; nothing here checks that it relates to the type being marked.
		/// </summary>
		public readonly Type Type;
		public DeserializeAsAttribute(Type type)
		{ Type = type; }
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Interface)]
	public class DeserializeOnceAttribute : Attribute
	{
		public DeserializeOnceAttribute()
		{}
	}
	#endregion
	#region Miscellaneous
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
	public class ProgressWeightAttribute : Attribute
	{
		/// <summary>
		/// Any int is accepted, including zero and negatives; the constructor does no validation.
		/// </summary>
		public readonly int Weight;
		
		public ProgressWeightAttribute(int weight)
		{ Weight = weight; }
	}
	#endregion
}
