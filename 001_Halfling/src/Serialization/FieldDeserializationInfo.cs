/*
 * Pairs a reflected field with an alias, an optional flag and a weight for deserialization.
 */
using System.Reflection;

namespace Halfling.Serialization {
    internal class FieldDeserializationInfo {
        public FieldInfo Field;
        public string Alias;
        public bool Optional;
        public int Weight;
    }
}
