/*
 * Writes a closed ReadOnlyCollection<T> as a T[] copied from it, and reads one back by reading a
 * T[] and wrapping it with Array.AsReadOnly<T>. Reflection is used throughout since T is known
 * only as a runtime Type. The serialize and deserialize tests are identical, so any type written
 * is also accepted on read.
 */
using System;
using System.Collections.ObjectModel;

namespace Halfling.Serialization.Custom
{
	public class CSD_GenericROC : IGenericSerializer, IGenericDeserializer
	{
		private CSD_GenericROC() { }
		public static readonly CSD_GenericROC Instance = new CSD_GenericROC();

		#region IGenericSerializer Members

		public bool CanSerialize(Serializer s, Type type)
		{
			// Rejects open or definition types so GetGenericTypeDefinition compares only
			// constructed collections.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			// Count, read by reflection, sizes the array; CopyTo then fills it from index 0.
			Array a = Array.CreateInstance(
				type.GetGenericArguments()[0],
				(int)type.InvokeMember("Count", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty, null, obj, new object[] { }));
			type.InvokeMember("CopyTo", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, obj, new object[] { a, 0 });
			// The array goes out with the element array type as its declared type.
			stream.Write(s, a, a.GetType(), false, false, progressTracker);
		}

		#endregion

		#region IGenericDeserializer Members

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
		}

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			Type elemType = type.GetGenericArguments()[0];
			var AsReadOnly = typeof(Array).GetMethod("AsReadOnly", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).MakeGenericMethod(new Type[] { elemType });
			Array a = (Array)stream.Read(s, elemType.MakeArrayType(), false, false, false, progressTracker);
			// AsReadOnly is static, so Invoke takes null as its target.
			return AsReadOnly.Invoke(null, new object[] { a });
		}

		#endregion
	}
}
