/*
 * Keeps a per-type registry that links a storage node to the object made from it. Both are held
 * through weak references, so the registry keeps neither alive. GetStoredObject looks an object up
 * by exact runtime type and node identity, and prunes entries whose targets have been collected.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
  internal class StoredObject
  {
    private WeakReference node;
    private WeakReference obj;

    private StoredObject(object node, object obj)
    {
      if (obj != null)
      {
        this.node = new WeakReference(node);
      }
      else
      {
        this.node = null;
      }
      this.obj = new WeakReference(obj);
    }

    public static void SaveStoredObject(Dictionary<Type, List<StoredObject>> storedObjects, object obj, object node)
    {
      if (obj != null)
      {
        // Entries are keyed by the exact runtime type, so a lookup with a base type or interface
        // finds nothing.
        Type type = obj.GetType();

        if (storedObjects.ContainsKey(type))
        {
          storedObjects[type].Add(new StoredObject(node, obj));
        }
        else
        {
          List<StoredObject> l = new List<StoredObject>();
          l.Add(new StoredObject(node, obj));
          storedObjects.Add(type, l);
        }
      }
    }

    public static object GetStoredObject(Dictionary<Type, List<StoredObject>> storedObjects, Type type, object node)
    {
      if (storedObjects.ContainsKey(type))
      {
        object ret = null;

        List<StoredObject> l = storedObjects[type];
        List<StoredObject> del = new List<StoredObject>();

        // The loop does not stop at a match, so when several entries share the node the last one
        // wins.
        foreach (StoredObject so in l)
        {
          object n = so.node.Target;
          if (n == null)
          {
            del.Add(so);
          }
          else if (n == node)
          {
            if (so.obj != null)
            {
              ret = so.obj.Target;
              if (ret == null)
              {
                del.Add(so);
              }
            }
            else
            {
              ret = null;
            }
          }
        }

        // Removal waits until after the loop because changing the list inside foreach throws
        // InvalidOperationException.
        foreach (StoredObject so in del)
        {
          l.Remove(so);
        }

        return ret;
      }
      return null;
    }
  }
}
