/*
 * Supports List<T> by converting it to a T[] and writing or reading that array through
 * SerialWriter/SerialReader, so a list has the same layout as an array of its elements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  public class CSD_GenericList : IGenericSerializer, IGenericDeserializer
  {
    public static readonly CSD_GenericList Instance = new CSD_GenericList();

    private CSD_GenericList() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      // Only closed List<T> types qualify; the open List<> definition and subclasses of List<T>
      // are excluded.
      return type.IsGenericType &&
        !type.ContainsGenericParameters &&
        !type.IsGenericTypeDefinition &&
        type.GetGenericTypeDefinition() == typeof(List<>);
    }

    public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // Calls List<T>.ToArray by reflection, because T is only known at run time.
      Array array = (Array)type.InvokeMember("ToArray", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[0]);
      stream.Write(s, array, type.GetGenericArguments()[0].MakeArrayType(), false, false, progressTracker);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type.IsGenericType &&
        !type.ContainsGenericParameters &&
        !type.IsGenericTypeDefinition &&
        type.GetGenericTypeDefinition() == typeof(List<>);
    }

    public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
    {
      Type elemType = type.GetGenericArguments()[0];
      Type enumerableType = typeof(IEnumerable<>).MakeGenericType(elemType);
      Array array = (Array)stream.Read(s, elemType.MakeArrayType(), false, false, false, progressTracker);
      // Builds the list through its List<T>(IEnumerable<T>) constructor, which copies the array
      // that was read.
      return type.GetConstructor(new Type[] { enumerableType }).Invoke(new object[] { array });
    }
  }
}
