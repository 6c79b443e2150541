using System;

namespace Halfling.Serialization
{
  /// <summary>
  /// Front end that binds one data source to a Serializer. Every Read and Fill overload here ends
  /// in one of the two abstract members, so a subclass only implements those; the other overloads
  /// just supply defaults.
  /// </summary>
  public abstract class SerialReader
  {
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="type"></param>
    /// <param name="skipCustomDeserializer"></param>
    /// <param name="skipSelfDeserializer"></param>
    /// <param name="forceNoOption"></param>
    /// <returns></returns>
    public abstract object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker);
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public object Read(Serializer s, Type type)
    {
      // The defaults are an empty path, all three skip/force flags false, and no progress tracker.
      return Read(s, "", type, false, false, false, null);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public T Read<T>(Serializer s)
    {
      // The cast throws InvalidCastException when the restored object is not a T. A null result
      // cast to a non-nullable value type T throws NullReferenceException.
      return (T)Read(s, "", typeof(T), false, false, false, null);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="type"></param>
    /// <param name="skipCustomDeserializer"></param>
    /// <param name="skipSelfDeserializer"></param>
    /// <param name="forceNoOption"></param>
    /// <returns></returns>
    public object Read(Serializer s, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
    {
      // Same as the full overload, but reads from the reader's own location through the empty
      // path.
      return Read(s, "", type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="skipCustomDeserializer"></param>
    /// <param name="skipSelfDeserializer"></param>
    /// <param name="forceNoOption"></param>
    /// <returns></returns>
    public T Read<T>(Serializer s, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
    {
      // The same cast rules as the short generic Read apply to T here.
      return (T)Read(s, "", typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public object Read(Serializer s, string path, Type type)
    {
      // Explicit path with default flags and no progress tracker.
      return Read(s, path, type, false, false, false, null);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public T Read<T>(Serializer s, string path)
    {
      // Explicit path with default flags; the same cast rules apply to T.
      return (T)Read(s, path, typeof(T), false, false, false, null);
    }
    /// <summary>
    /// Returns the deserialized object using the settings specified.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="skipCustomDeserializer"></param>
    /// <param name="skipSelfDeserializer"></param>
    /// <param name="forceNoOption"></param>
    /// <returns></returns>
    public T Read<T>(Serializer s, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
    {
      // Every option is passed through unchanged; only the type argument comes from T.
      return (T)Read(s, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
    }
    /// <summary>
    /// Fills the target from the reader's own location, honouring [Optional], with no tracker.
    /// </summary>
    public T Fill<T>(Serializer s, T target)
    {
      return Fill<T>(s, target, "", false, null);
    }
    /// <summary>
    /// Fills in the specified target object's fields and properties with deserialized data using
    /// the specified settings.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="target"></param>
    /// <param name="forceNoOption"></param>
    public T Fill<T>(Serializer s, T target, bool forceNoOption)
    {
      // Fill writes into an existing target instead of constructing one. The empty path means the
      // reader's own location.
      return Fill<T>(s, target, "", forceNoOption);
    }
    /// <summary>
    /// Fills in the specified target object's fields and properties with deserialized data using
    /// the specified settings.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="target"></param>
    /// <param name="forceNoOption"></param>
    public T Fill<T>(Serializer s, T target, string path, bool forceNoOption)
    {
      // No progress tracker is passed.
      return Fill<T>(s, target, path, forceNoOption, null);
    }

    /// <summary>
    /// Returns the filled target. When T is a value type the caller gets a filled copy, so callers
    /// must use the return value rather than the variable they passed in.
    /// </summary>
    public abstract T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker);
  }
}
