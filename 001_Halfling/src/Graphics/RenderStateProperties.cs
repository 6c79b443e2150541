using System;
using System.Xml;
using Halfling.Collections;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling.Graphics {
    /// <summary>
    /// Properties for a RenderState.
    /// </summary>
    [AutoSerializable, AutoPortableHashable]
    public class RenderStateProperties: IRenderStateProperties, IEquatable<IRenderStateProperties> {
        /// <summary>
        /// Texture for the first texture stage.
        /// </summary>
        [Serial, PortableHash]
        public Texture Texture { get; set; }

        /// <summary>
        /// Texture for the second (dynamic) texture stage.
        /// </summary>
        [Serial, PortableHash]
        public Texture Texture2 { get; set; }

        /// <summary>
        /// The function to apply to the texture color for the first texture stage.
        /// </summary>
        [Serial, PortableHash]
        public TextureFunction TextureFunction { get; set; }

        /// <summary>
        /// The function to apply to the texture alpha for the first texture stage.
        /// </summary>
        [Serial, PortableHash]
        public TextureFunction TextureAlphaFunction { get; set; }

        /// <summary>
        /// The function to apply to the vertex color for the first texture stage.
        /// </summary>
        [Serial, PortableHash]
        public ColorFunction ColorFunction { get; set; }

        /// <summary>
        /// The function to apply to the vertex alpha for the first texture stage.
        /// </summary>
        [Serial, PortableHash]
        public ColorFunction ColorAlphaFunction { get; set; }

        /// <summary>
        /// The blend factor between the first and second texture stages.
        /// </summary>
        [Serial, PortableHash]
        public IntColor BlendFactor { get; set; }

        /// <summary>
        /// The texture resizing mode.
        /// </summary>
        [Serial, PortableHash]
        public TextureMode TextureMode { get; set; }

        /// <summary>
        /// Constructs a new RenderStateProperties to all default properties.
        /// </summary>
        public RenderStateProperties() { }

        /// <summary>
        /// Constructs a new RenderStateProperties with the given texture and using default properties.
        /// </summary>
        public RenderStateProperties(Texture texture) {
            // These are the same defaults both deserializing constructors fall back to when an
            // element is absent, so an omitted entry reads back as this state.
            Texture = texture;
            Texture2 = null;
            TextureFunction = TextureFunction.Texture;
            TextureAlphaFunction = TextureFunction.Texture;
            ColorFunction = ColorFunction.Multiply;
            ColorAlphaFunction = ColorFunction.Multiply;
            BlendFactor = new IntColor();
            TextureMode = TextureMode.Point;
        }

        /// <summary>
        /// Constructs a new RenderStateProperties with the given texture and texture mode, and using default properties.
        /// </summary>
        public RenderStateProperties(Texture texture, TextureMode textureMode) {
            // Same defaults as the single-texture constructor, except that the texture mode comes
            // from the caller.
            Texture = texture;
            Texture2 = null;
            TextureFunction = TextureFunction.Texture;
            TextureAlphaFunction = TextureFunction.Texture;
            ColorFunction = ColorFunction.Multiply;
            ColorAlphaFunction = ColorFunction.Multiply;
            BlendFactor = new IntColor();
            TextureMode = textureMode;
        }

        /// <summary>
        /// Constructs a new RenderStateProperties using the given property values.
        /// </summary>
        public RenderStateProperties(
            Texture texture,
            Texture texture2,
            TextureFunction textureFunction,
            TextureFunction textureAlphaFunction,
            ColorFunction colorFunction,
            ColorFunction colorAlphaFunction,
            IntColor blendFactor,
            TextureMode textureMode)
        {
            Texture = texture;
            Texture2 = texture2;
            TextureFunction = textureFunction;
            TextureAlphaFunction = textureAlphaFunction;
            ColorFunction = colorFunction;
            ColorAlphaFunction = colorAlphaFunction;
            BlendFactor = blendFactor;
            TextureMode = textureMode;
        }

        /// <summary>
        /// Constructs a new RenderStateProperties shallowly copying the properties of another.
        /// </summary>
        public RenderStateProperties(IRenderStateProperties properties) {
            // Shallow copy: Texture and Texture2 refer to the same objects as the source, so
            // changes to a texture are seen through both.
            if(properties == null) throw new ArgumentNullException("properties");
            Texture = properties.Texture;
            Texture2 = properties.Texture2;
            TextureFunction = properties.TextureFunction;
            TextureAlphaFunction = properties.TextureAlphaFunction;
            ColorFunction = properties.ColorFunction;
            ColorAlphaFunction = properties.ColorAlphaFunction;
            BlendFactor = properties.BlendFactor;
            TextureMode = properties.TextureMode;
        }

        /// <summary>
        /// Constructs a new RenderStateProperties reading the properties from an XML node.
        /// </summary>
        /// <param name="s">Serializer that is deserializing.</param>
        /// <param name="node">XML node to read from.</param>
        /// <param name="progressTracker">Current progress tracker for controlling the deserialization immediately descending from the calling deserialization. Can be null.</param>
        public RenderStateProperties(Serializer s, XmlNode node, ProgressTracker progressTracker) {
            // SelectSingleNode with a bare name matches direct children only. Each property is
            // read on its own, so child order does not matter, and a missing child gives that
            // property's default.
            var textureNode = node.SelectSingleNode("Texture");
            if(textureNode != null) {
                Texture = s.XmlDeserialize<Texture>(textureNode);
            } else {
                Texture = null;
            }

            textureNode = node.SelectSingleNode("Texture2");
            if(textureNode != null) {
                Texture2 = s.XmlDeserialize<Texture>(textureNode);
            } else {
                Texture2 = null;
            }

            var textureFunctionNode = node.SelectSingleNode("TextureFunction");
            if(textureFunctionNode != null) {
                TextureFunction = s.XmlDeserialize<TextureFunction>(textureFunctionNode);
            } else {
                TextureFunction = TextureFunction.Texture;
            }

            var textureAlphaFunctionNode = node.SelectSingleNode("TextureAlphaFunction");
            if(textureAlphaFunctionNode != null) {
                TextureAlphaFunction = s.XmlDeserialize<TextureFunction>(textureAlphaFunctionNode);
            } else {
                TextureAlphaFunction = TextureFunction.Texture;
            }

            var colorFunctionNode = node.SelectSingleNode("ColorFunction");
            if(colorFunctionNode != null) {
                ColorFunction = s.XmlDeserialize<ColorFunction>(colorFunctionNode);
            } else {
                ColorFunction = ColorFunction.Multiply;
            }

            var colorAlphaFunctionNode = node.SelectSingleNode("ColorAlphaFunction");
            if(colorAlphaFunctionNode != null) {
                ColorAlphaFunction = s.XmlDeserialize<ColorFunction>(colorAlphaFunctionNode);
            } else {
                ColorAlphaFunction = ColorFunction.Multiply;
            }

            // An absent BlendFactor becomes a default-constructed IntColor, matching the texture
            // constructors.
            var blendFactorNode = node.SelectSingleNode("BlendFactor");
            if(blendFactorNode != null) {
                BlendFactor = s.XmlDeserialize<IntColor>(blendFactorNode);
            } else {
                BlendFactor = new IntColor();
            }

            // Point is the fallback scaling mode, the same one the single-texture constructor
            // uses.
            var textureModeNode = node.SelectSingleNode("TextureMode");
            if(textureModeNode != null) {
                TextureMode = s.XmlDeserialize<TextureMode>(textureModeNode);
            } else {
                TextureMode = TextureMode.Point;
            }
        }

        /// <summary>
        /// Constructs a new RenderStateProperties reading the properties from a tree node.
        /// </summary>
        /// <param name="s">Serializer that is deserializing.</param>
        /// <param name="node">Tree node to read from.</param>
        /// <param name="progressTracker">Current progress tracker for controlling the deserialization immediately descending from the calling deserialization. Can be null.</param>
        public RenderStateProperties(Serializer s, INode node, ProgressTracker progressTracker) {
            // Tree data must be a Group. Any other node kind fails with a DeserializeException
            // that names the node's full path.
            var groupNode = node as Group;
            if(groupNode == null) throw new DeserializeException("Cannot to read RenderStateProperties from non-Group node at path \"" + node.FullPath + "\".");

            // As with XML, each missing entry falls back to the same default used by the texture
            // constructors.
            if(groupNode.Contains("Texture")) {
                Texture = s.TreeDeserialize<Texture>(groupNode["Texture"]);
            } else {
                Texture = null;
            }

            if(groupNode.Contains("Texture2")) {
                Texture2 = s.TreeDeserialize<Texture>(groupNode["Texture2"]);
            } else {
                Texture2 = null;
            }

            if(groupNode.Contains("TextureFunction")) {
                TextureFunction = s.TreeDeserialize<TextureFunction>(groupNode["TextureFunction"]);
            } else {
                TextureFunction = TextureFunction.Texture;
            }

            if(groupNode.Contains("TextureAlphaFunction")) {
                TextureAlphaFunction = s.TreeDeserialize<TextureFunction>(groupNode["TextureAlphaFunction"]);
            } else {
                TextureAlphaFunction = TextureFunction.Texture;
            }

            if(groupNode.Contains("ColorFunction")) {
                ColorFunction = s.TreeDeserialize<ColorFunction>(groupNode["ColorFunction"]);
            } else {
                ColorFunction = ColorFunction.Multiply;
            }

            if(groupNode.Contains("ColorAlphaFunction")) {
                ColorAlphaFunction = s.TreeDeserialize<ColorFunction>(groupNode["ColorAlphaFunction"]);
            } else {
                ColorAlphaFunction = ColorFunction.Multiply;
            }

            if(groupNode.Contains("BlendFactor")) {
                BlendFactor = s.TreeDeserialize<IntColor>(groupNode["BlendFactor"]);
            } else {
                BlendFactor = new IntColor();
            }

            if(groupNode.Contains("TextureMode")) {
                TextureMode = s.TreeDeserialize<TextureMode>(groupNode["TextureMode"]);
            } else {
                TextureMode = TextureMode.Point;
            }
        }

        public override bool Equals(object obj) {
            // Any IRenderStateProperties implementation with equal values compares equal to this
            // instance, not only another RenderStateProperties.
            return obj is IRenderStateProperties && Equals((IRenderStateProperties)obj);
        }

        public bool Equals(IRenderStateProperties props) {
            // Every property is compared here. A property added to the class must be added both
            // here and in GetHashCode, or equal instances may hash differently.
            return props != null
                && Texture == props.Texture
                && Texture2 == props.Texture2
                && TextureFunction == props.TextureFunction
                && TextureAlphaFunction == props.TextureAlphaFunction
                && ColorFunction == props.ColorFunction
                && ColorAlphaFunction == props.ColorAlphaFunction
                && BlendFactor == props.BlendFactor
                && TextureMode == props.TextureMode;
        }

        public override int GetHashCode() {
            // XOR of exactly the members compared in Equals, so equal instances always hash alike.
            // A null texture contributes 0.
            return (Texture != null ? Texture.GetHashCode() : 0) ^ (Texture2 != null ? Texture2.GetHashCode() : 0) ^ TextureFunction.GetHashCode() ^ TextureAlphaFunction.GetHashCode() ^ ColorFunction.GetHashCode() ^ ColorAlphaFunction.GetHashCode() ^ BlendFactor.GetHashCode() ^ TextureMode.GetHashCode();
        }

        public static bool operator ==(RenderStateProperties p1, RenderStateProperties p2) {
            // The casts to object compare references, which keeps this operator from calling
            // itself. Two nulls are equal, and null against non-null is false.
            return (object)p1 == null?
                ((object)p2 == null) :
                p1.Equals(p2);
        }

        public static bool operator !=(RenderStateProperties p1, RenderStateProperties p2) {
            // Defined through == so the two operators can never disagree.
            return !(p1 == p2);
        }
    }
}
