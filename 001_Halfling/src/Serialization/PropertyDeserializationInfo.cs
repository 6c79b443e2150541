/*
 * Pairs a reflected property with an alias, an optional flag and a weight for deserialization.
 */
using System.Reflection;

namespace Halfling.Serialization {
    internal class PropertyDeserializationInfo {
        public PropertyInfo Property;
        public string Alias;
        public bool Optional;
        public int Weight;
    }
}
