/*
 * Pairs a reflected property with an alias and a weight; unlike the deserialization form, it has
 * no optional flag.
 */
using System.Reflection;

namespace Halfling.Serialization {
    internal class PropertySerializationInfo {
        public PropertyInfo Property;
        public string Alias;
        public int Weight;
    }
}
