using System;

namespace Halfling.Serialization
{
  /// <summary>
  /// Mirror of SerialReader. Every Write overload ends in the abstract Write that takes an explicit
  /// type, and every Dump overload ends in the abstract Dump.
  /// </summary>
  public abstract class SerialWriter
  {
    /// <summary>
    /// Serializes the given object in this binary serial writer's space and erases any data formerly at the serial writer's path.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    public void Write(Serializer s, object obj)
    {
      // Writes to the writer's own location through the empty path, with both skip flags false and
      // no tracker.
      Write(s, "", obj, false, false, null);
    }
    /// <summary>
    /// Serializes the given object in this binary serial writer's space to the path provided and erases any data formerly at that location and below.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="path"></param>
    /// <param name="obj"></param>
    public void Write(Serializer s, string path, object obj)
    {
      // Explicit path, default flags, no progress tracker.
      Write(s, path, obj, false, false, null);
    }
    /// <summary>
    /// Serializes the given object in this binary serial writer's space and erases any data formerly at the serial writer's path.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    public void Write(Serializer s, object obj, Type type)
    {
      // An explicit type lets the caller serialize as a declared type instead of obj's runtime
      // type.
      Write(s, "", obj, type, false, false, null);
    }
    /// <summary>
    /// Serializes the given object in this binary serial writer's space to the path provided and erases any data formerly at that location and below.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    /// <param name="path"></param>
    public void Write(Serializer s, string path, object obj, Type type)
    {
      // Explicit path and type with default flags and no tracker.
      Write(s, path, obj, type, false, false, null);
    }
    /// <summary>
    /// Serializes the given object in this binary serial writer's space and erases any data formerly at the serial writer's path.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    /// <param name="skipCustomSerializer"></param>
    /// <param name="skipSelfSerializer"></param>
    public void Write(Serializer s, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
    {
      // Goes through the overload that reads the type from obj.GetType(), so obj must not be null
      // here.
      Write(s, "", obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
    }
    /// <summary>
    /// Serializes the given object in this binary serial writer's space and erases any data formerly at the serial writer's path.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    /// <param name="skipCustomSerializer"></param>
    /// <param name="skipSelfSerializer"></param>
    public void Write(Serializer s, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
    {
      // The type is supplied by the caller, so this path never calls GetType on obj.
      Write(s, "", obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
    }
    /// <summary>
    /// Writes unique information about the given object, type and filled in fields to the serial writer.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="obj"></param>
    /// <param name="path"></param>
    /// <param name="skipCustomSerializer"></param>
    /// <param name="skipSelfSerializer"></param>
    /// <param name="progressTracker"></param>
    public void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
    {
      // The type is taken from the runtime object. A null obj throws NullReferenceException here,
      // so null values need an overload that takes an explicit type.
      Write(s, path, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
    }

    public abstract void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker);

    /// <summary>
    /// Dump to the writer's own location through the empty path.
    /// </summary>
    public void Dump(Serializer s, object obj)
    {
      Dump(s, obj, "");
    }

    public void Dump(Serializer s, object obj, string path)
    {
      // No progress tracker is passed.
      Dump(s, obj, path, null);
    }

    public abstract void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker);
  }
}
