/*
 * Describes a doodad type as read-only rule data filled from a serialized tree node: gameplay
 * attributes, collection bonuses, graphics and a collect effect. The constructor fills the Serial
 * fields, applying Optional defaults, then runs the post-load hook that makes CollectionBonuses
 * non-null. Only fields marked PortableHash feed the portable hash, so Graphics, CollectEffect and
 * Name stay out of it. The Get methods turn the rules into per-instance random choices of sprite
 * set, scale and orientation.
 */
using System;

using Halfling;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;

using TankyTank.Game.Effects;


namespace TankyTank.Game.Doodads
{
    [AutoSerializable]
    public class DoodadSpriteRules
    {
        [Serial]
        public readonly Vector Offset;
        [Serial, Optional]
        public readonly Vector ShadowOffset;
        [Serial]
        public readonly DepthLevel DepthLevel;
        [Serial]
        public readonly bool HighDetail;
        [Serial]
        public readonly AnimatedSprite Animation;
    }

    [AutoSerializable, AutoPortableHashable]
    public class DoodadRules : IAutoDeserializable
    {
        // GENERAL ==============================
        public readonly string Name;

        // ATTRIBUTES ==============================
        [Serial, PortableHash]
        public readonly int Radius;
        [Serial, PortableHash]
        public readonly bool DrawInGame;
        [Serial, PortableHash]
        public readonly bool Droppable;
        [Serial, PortableHash]
        public readonly bool Moveable;
        [Serial, PortableHash]
        public readonly bool Tall;
        [Serial, PortableHash]
        public readonly bool SpawnPoint;
        [Serial, PortableHash, Optional(0)]
        public readonly int SpawnRadius;
        [Serial, PortableHash, Optional(0)]
        public readonly int SpawnTeam;
        [Serial, PortableHash]
        public readonly bool Collectable;
        [Serial, PortableHash, Optional(true)]
        public readonly bool RemoveOnCollect;
        [Serial, PortableHash, Optional(false)]
        public readonly bool CollectOnlyIfNeeded;
        /// <summary>
        /// Not readonly so AfterAutoDeserialize can replace a missing entry with an empty
        /// BonusRules.
        /// </summary>
        [Serial, PortableHash, Optional]
        public BonusRules CollectionBonuses;
        [Serial, PortableHash, Optional(false)]
        public readonly bool Respawns;
        [Serial, PortableHash, Optional(0)]
        public readonly int RespawnDelay;
        /// <summary>
        /// With both bounds left at their default of 1, GetRandomScale asks for a value between 1
        /// and 1.
        /// </summary>
        [Serial, PortableHash, Optional(1)]
        public readonly double RandomScaleLow;
        [Serial, PortableHash, Optional(1)]
        public readonly double RandomScaleHigh;
        [Serial, PortableHash, Optional(false)]
        public readonly bool RandomOrientation;
        /// <summary>
        /// Read by GetRandomOrientation only when RandomOrientation is false; Optional with no
        /// value given, so an omitted entry leaves the type's default.
        /// </summary>
        [Serial, PortableHash, Optional]
        public readonly Direction Orientation;

        // GRAPHICS ==============================
        [Serial]
        public readonly GraphicsRules Graphics;
        [AutoSerializable, AutoPortableHashable]
        public class BonusRules
        {
            [Serial, PortableHash]
            public readonly int Health;
            [Serial, PortableHash]
            public readonly int Ammo;
            [Serial, PortableHash]
            public readonly int InvisibilityDuration;

            [Serial, PortableHash]
            public readonly double SpeedFactor;
            [Serial, PortableHash]
            public readonly int SpeedDuration;

            [Serial, PortableHash]
            public readonly double PowerFactor;
            [Serial, PortableHash]
            public readonly int PowerDuration;

            [Serial, PortableHash]
            public readonly double ArmorFactor;
            [Serial, PortableHash]
            public readonly int ArmorDuration;
        }
        [AutoSerializable]
        public class GraphicsRules
        {
            [Serial]
            public readonly Sprite Icon;
            /// <summary>
            /// Jagged array: GetRandomSpriteIndex picks an index into the outer array, and each
            /// outer entry holds its own array of layer rules.
            /// </summary>
            [Serial]
            public readonly DoodadSpriteRules[][] DoodadSprites;
        }

        // OTHER ==============================
        [Serial]
        public readonly SpecialEffectRules CollectEffect;

        /// <summary>
        /// Name comes from the node itself rather than from a Serial field; TreeFill then fills the
        /// marked fields, reporting through progressTracker, and the post-load hook is invoked
        /// explicitly afterwards.
        /// </summary>
        public DoodadRules(Serializer s, INode node, ProgressTracker progressTracker)
        {
            Name = node.Name;
            s.TreeFill(this, node, progressTracker: progressTracker);
            ((IAutoDeserializable) this).AfterAutoDeserialize(s);
        }

        void IAutoDeserializable.AfterAutoDeserialize(Serializer s)
        {
            // A fresh BonusRules leaves every field at its default of zero, so later code can read
            // bonuses without a null check.
            if (CollectionBonuses == null)
                CollectionBonuses = new BonusRules();
        }

        public int GetRandomSpriteIndex(IRand rand)
        {
            // Bounds passed are 0 and Length - 1, e.g. 0 and 2 for three sprite sets.
            return rand.Int32(0, Graphics.DoodadSprites.Length - 1);
        }

        public double GetRandomScale(IRand rand)
        {
            return rand.Double(RandomScaleLow, RandomScaleHigh);
        }

        public Direction GetRandomOrientation(IRand rand)
        {
            // A random direction is drawn only when RandomOrientation is set; otherwise every
            // instance gets the fixed Orientation.
            if (RandomOrientation)
                return rand.Direction();
            else
                return Orientation;
        }
    }
}
