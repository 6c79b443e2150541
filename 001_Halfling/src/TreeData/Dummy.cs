using System;
using System.Xml.Serialization;

namespace Halfling.TreeData
{
    public abstract class Dummy : Node
    {
        /// <summary>
        /// Internal, so placeholders are created only inside this assembly.
        /// </summary>
        internal Dummy(Parent parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The caller's variable is overwritten with the placeholder.
        /// </summary>
        public static void Replace(ref INode oldNode)
        {
            oldNode = Dummy.Replace(oldNode);
        }

        public static Dummy Replace(INode oldNode)
        {
            // Checked first so a node already replaced comes back unchanged; repeating the call
            // never adds another marker.
            if (oldNode is Dummy)
                return (Dummy) oldNode;
            else if (oldNode is IGroupedNode)
                // This adds a semicolon to the end of the name in order to avoid a duplicate
                // so that the ref resolver will not be able to find it (because that's the
                // whole point).
                return (Dummy) oldNode.Parent.LocalChildren.Replace(oldNode, oldNode.Name + ";")[0];
            else if (oldNode is IListedNode)
                // When we're dealing with a list, we just add a question mark to the end of
                // the list item to make it different. This will prevent refs from finding any
                // of the other elements in the list.
                return (Dummy) oldNode.Parent.LocalChildren.Replace(oldNode, "?")[0];
            else
                throw new Exception("Internal error: Unable to determine type of oldNode.");
        }
    }
}
