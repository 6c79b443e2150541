/*
 * Serializes a closed KeyValuePair<K,V> as two named entries, Key then Value, each written with
 * its generic argument as declared type, and rebuilds the pair on read through its two-argument
 * constructor. Key and Value are reached by reflection because K and V are only known as runtime
 * Types.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization.Custom
{
	public class CSD_KeyValuePair : IGenericSerializer, IGenericDeserializer
	{
		private CSD_KeyValuePair() { }
		public static readonly CSD_KeyValuePair Instance = new CSD_KeyValuePair();

		#region IGenericSerializer Members

		public bool CanSerialize(Serializer s, Type type)
		{
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			Type kT = type.GetGenericArguments()[0];
			Type vT = type.GetGenericArguments()[1];
			// Property getters are used because the key and value types vary per constructed pair.
			var k = type.GetProperty("Key").GetValue(obj, null);
			var v = type.GetProperty("Value").GetValue(obj, null);
			stream.Write(s, "Key", k, kT, false, false, progressTracker);
			stream.Write(s, "Value", v, vT, false, false, progressTracker);
		}

		#endregion

		#region IGenericDeserializer Members

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
		}

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			Type kT = type.GetGenericArguments()[0];
			Type vT = type.GetGenericArguments()[1];
			var k = stream.Read(s, "Key", kT, false, false, false, progressTracker);
			var v = stream.Read(s, "Value", vT, false, false, false, progressTracker);
			// The constructor is looked up by exact argument types; for KeyValuePair<string,int>
			// that is (string, int).
			return type.GetConstructor(new Type[] { kT, vT }).Invoke(new object[] { k, v });
		}

		#endregion
	}
}
