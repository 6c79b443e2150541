/*
 * Provides one shared PortableHasher, Instance, with CPH_String.Instance registered as its custom
 * hasher.
 */
using Halfling.PortableHashing;

namespace TankyTank
{
    public class StringHasher : PortableHasher
    {
        private StringHasher() : base(false)
        {
            this.RegisterCustomHasher(CPH_String.Instance);
        }

        public static readonly StringHasher Instance = new StringHasher();
    }
}
