/*
 * Holds the settings for one kind of roof: sprites for each edge and the centre, colour factors,
 * depth, fade alpha, edge size and whether it blocks radar. The constructor takes the name from
 * the config node and has the serializer fill the [Serial] fields from that same node.
 */
namespace TankyTank.Game.Roofs {
    using System;

    using Halfling.Graphics;
    using Halfling.PortableHashing;
    using Halfling.Serialization;
    using Halfling.TreeData;

    [AutoSerializable]
    [AutoPortableHashable]
    public class RoofRules {

        /// <summary>
        /// Not marked [Serial], so it is set only from the node name, not by TreeFill.
        /// </summary>
        public readonly String Name;

        [Serial]
        public readonly Sprite   Icon;
        [Serial]
        public readonly Sprite   WestSprite;
        [Serial]
        public readonly Sprite   EastSprite;
        [Serial]
        public readonly Sprite   NorthSprite;
        [Serial]
        public readonly Sprite   SouthSprite;
        [Serial]
        public readonly Sprite   CenterSprite;

        [Serial]
        public readonly IntColor LowColorFactor;
        [Serial]
        public readonly IntColor HighColorFactor;

        /// <summary>
        /// DepthLevel and BlocksRadar are the only fields marked for the portable hash.
        /// </summary>
        [Serial]
        [PortableHash]
        public readonly DepthLevel DepthLevel;
        [Serial]
        public readonly byte       FadedAlpha;
        [Serial]
        public readonly double   MaxEdgeSize; //0 for infinite.  %odd for centered around x==0
        [Serial]
        [PortableHash]
        public readonly bool     BlocksRadar;

        public RoofRules(Serializer s, INode node, ProgressTracker progressTracker) {
            this.Name = node.Name;
            s.TreeFill(this, node, "", progressTracker: progressTracker);
        }
    }
}
