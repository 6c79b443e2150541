/*
 * Pairs a reflected field with an alias and a weight; unlike the deserialization form, it has no
 * optional flag.
 */
using System.Reflection;

namespace Halfling.Serialization {
    internal class FieldSerializationInfo {
        public FieldInfo Field;
        public string Alias;
        public int Weight;
    }
}
