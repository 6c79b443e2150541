namespace Halfling.Ini {
    /// <summary>
    /// Thrown when a section has no key of the requested name.
    /// </summary>
    public class KeyNotFoundException : System.Collections.Generic.KeyNotFoundException {
        public KeyNotFoundException(string section, string key)
            : base("Section [" + section + "] has no key \"" + key + "\".") {
        }
    }
}
