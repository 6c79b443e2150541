#region Using Directives

using System;
using System.Drawing;
using System.Xml;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;

#endregion

namespace Halfling.Graphics
{
    /// <summary>
    /// Represents a pair of render state properties and the parameters for defining how the sprite
    /// is drawn with that texture.  This augmented class is designed to make drawing with uvas as convenient
    /// as possible.
    /// </summary>
    /// <remarks>When accessing a <see cref="Sprite"/>'s <see cref="Texture"/>, <see cref="Texture2"/>, and <see
    /// cref="Source2"/> from a Model object, always have a reference to, and always use the options object containing/returning
    /// the sprite and never a copy of it.</remarks>
    /// <seealso cref="Display.Draw(IRenderable)"/>
    [AutoSerializable]
    public class Sprite
        : RenderStateProperties, ISprite, IEquatable<ISprite>
    {
        /// <summary>
        /// Gets or sets a color multiplied with the texture's color and emissive lighting.  If no texture is
        /// used, this is just the color of this sprite.
        /// </summary>
        [Serial]
        public IntColor Color { get; set; }

        /// <summary>
        /// Gets or sets the geometric size of thid uva.  This measured in the <i>texture</i> units of the parent
        /// <see cref="IRenderable"/>, like any other vector, not screen units.  When no texture is specified,
        /// the size of the object is therefore zero, regardless of what size vector is part of this struct.
        /// </summary>
        [Serial]
        public Vector Size { get; set; }

        /// <summary>
        /// Gets or sets the area on the main texture from where this uva is drawn.
        /// </summary>
        [Serial]
        public Rect Source { get; set; }

        /// <summary>
        /// Gets or sets the secondary area on the texture is drawn, for use with the secondary texture stage.
        /// </summary>
        [Serial]
        public Rect Source2 { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class.
        /// </summary>
        public Sprite()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="textureMode">The texture mode.</param>
        /// <param name="color">The color.</param>
        /// <param name="size">The size of the sprite in world units.</param>
        /// <param name="source">The source rectangle in texture coordinates.</param>
        public Sprite(Texture texture, TextureMode textureMode, IntColor color, Vector size, Rect source)
            : base(texture, textureMode)
        {
            Color = color;
            Size = size;
            Source = source;
            // In this overload Source2 starts as a copy of Source.
            Source2 = source;
        }

        /// <summary>
        /// Initializes the <see cref="Sprite"/> to the size of <paramref name="texture"/>, containing it in
        /// its full area, with a white color and all other render state properties set to default values.
        /// </summary>
        public Sprite(Texture texture)
            : base(texture)
        {
            // White leaves the texture's colours unchanged when multiplied.
            Color = new IntColor(255, 255, 255);
            if (texture != null)
            {
                // Reads the Texture property set by the base constructor; a null texture gives a
                // zero size and source.
                Size = (Vector)Texture.SourceSize;
                Source = Texture.SourceRect;
            }
            else
            {
                Size = Vector.Zero;
                Source = Rect.Zero;
            }
            // The secondary source mirrors the main one.
            Source2 = Source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class.
        /// </summary>
        public Sprite(Texture texture, Texture texture2, TextureFunction textureFunction,
                      TextureFunction textureAlphaFunction, ColorFunction colorFunction,
                      ColorFunction colorAlphaFunction, IntColor blendFactor,
                      TextureMode textureMode, IntColor color, Vector size,
                      Rect source, Rect source2)
            : base(texture, texture2, textureFunction, textureAlphaFunction, colorFunction,
                   colorAlphaFunction, blendFactor, textureMode)
        {
            Color = color;
            Size = size;
            Source = source;
            Source2 = source2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class.
        /// </summary>
        public Sprite(IRenderStateProperties properties, IntColor color,
                      Vector size, Rect source, Rect source2)
            : base(properties)
        {
            Color = color;
            Size = size;
            Source = source;
            Source2 = source2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class that
        /// is a copy of the given sprite.
        /// </summary>
        public Sprite(ISprite sprite) : base(sprite)
        {
            // This check runs only after base(sprite) has already received the argument.
            if (sprite == null)
                throw new ArgumentNullException("sprite");
            Color = sprite.Color;
            Size = sprite.Size;
            Source = sprite.Source;
            Source2 = sprite.Source2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class using an XML node and the given progress tracker.
        /// For most constructors, include the serializer (<c>Memory.Serializer</c>) and the XML node
        /// containing the data needed to deserialize this object.  Sometimes for slower procedures, the tracker can be
        /// included if the programmer wants progress reports.  The default <see cref="AutoSerializable"/> constructor/serializer suffice
        /// for most classes.
        /// </summary>
        /// <exception cref="System.NotSupportedException">If this constructor is not supported/implemented (e.g. base XmlConstructor() failed) by this object.</exception>
        /// <exception cref="System.ArgumentNullException">If <paramref name="s"/> or <paramref name="node"/> is null.</exception>
        /// <seealso cref="M:Halfling.Serialization.XmlConstructible.#ctor(Halfling.Serialization.Serializer,System.Xml.XmlNode,Halfling.Serialization.ProgressTracker)"/>
        public Sprite(Serializer s, XmlNode node, ProgressTracker progressTracker)
            : base(s, node, progressTracker)
        {
            // A missing Color defaults to white when the element has a Texture or Texture2 child,
            // so the texture colours are multiplied by white. With neither child, the default
            // IntColor is used without error. Presence is judged from the XML, not from whether
            // the textures loaded.
            XmlNode child = node.SelectSingleNode("Color");
            if (child != null)
                Color = (IntColor)s.XmlDeserialize<Color>(child);
            else
                if ((node.SelectSingleNode("Texture") != null) || (node.SelectSingleNode("Texture2") != null))
                Color = new IntColor(255, 255, 255);
            else
                Color = new IntColor(); // if neither found, don't error, use default
            child = node.SelectSingleNode("Size");
            if (child != null)
                Size = s.XmlDeserialize<Vector>(child);
            else
            {
                // Relies on the base constructor having already read Texture and Texture2. Size
                // falls back to Texture's source size, then to Texture2's, then to zero.
                if (Texture != null)
                    Size = (Vector)Texture.SourceSize;
                else if (Texture2 != null)
                    Size = (Vector)Texture2.SourceSize;
                else
                    Size = Vector.Zero;
            }
            child = node.SelectSingleNode("Source");
            if (child != null)
                Source = s.XmlDeserialize<Rect>(child);
            else
            {
                // Source falls back to Texture only; Texture2 never supplies it.
                if (Texture != null)
                    Source = Texture.SourceRect;
                else
                    Source = Rect.Zero;
            }
            // Must follow Source: without its own element or a Texture2, Source2 copies Source.
            child = node.SelectSingleNode("Source2");
            if (child != null)
                Source2 = s.XmlDeserialize<Rect>(child);
            else
            {
                if (Texture2 != null)
                    Source2 = Texture2.SourceRect;
                else
                    Source2 = Source;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class using a tree node and the given progress tracker.
        /// For most constructors, include the serializer (<c>Memory.Serializer</c>) and the tree node object
        /// containing the data needed to deserialize this object.  Sometimes for slower procedures, the tracker can be
        /// included if the programmer wants progress reports.  The default <see cref="AutoSerializable"/> constructor/serializer suffice
        /// for most classes.
        /// </summary>
        /// <exception cref="System.NotSupportedException">If this constructor is not supported/implemented (e.g. base TreeConstructor() failed) by this object.</exception>
        /// <exception cref="System.ArgumentNullException">If <paramref name="s"/> or <paramref name="node"/> is null.</exception>
        /// <seealso cref="M:Halfling.Serialization.TreeConstructible.#ctor(Halfling.Serialization.Serializer,Halfling.TreeData.INode,Halfling.Serialization.ProgressTracker)"/>
        public Sprite(Serializer s, INode node, ProgressTracker progressTracker)
            : base(s, node, progressTracker)
        {
            // Runs after the base constructor has read the node. A non-Group node cannot hold the
            // named fields, so it is rejected, with its path in the message.
            Group gp = node as Group;
            if (gp == null)
                throw new DeserializeException("Unable to deserialize a Sprite from non-Group node at path \"" + node.FullPath + "\".");
            // Same defaulting rules as the XML constructor.
            if (gp.Contains("Color"))
                Color = (IntColor)s.TreeDeserialize<Color>((INode)gp["Color"]);
            else
                if (gp.Contains("Texture") || gp.Contains("Texture2"))
                Color = new IntColor(255, 255, 255);
            else
                Color = new IntColor(); // if neither found, don't error, use default
            if (gp.Contains("Size"))
                Size = s.TreeDeserialize<Vector>((INode)gp["Size"]);
            else
            {
                if (Texture != null)
                    Size = (Vector)Texture.SourceSize;
                else if (Texture2 != null)
                    Size = (Vector)Texture2.SourceSize;
                else
                    Size = Vector.Zero;
            }
            if (gp.Contains("Source"))
                Source = s.TreeDeserialize<Rect>((INode)gp["Source"]);
            else
            {
                if (Texture != null)
                    Source = Texture.SourceRect;
                else
                    Source = Rect.Zero;
            }
            if (gp.Contains("Source2"))
                Source2 = s.TreeDeserialize<Rect>((INode)gp["Source2"]);
            else
            {
                if (Texture2 != null)
                    Source2 = Texture2.SourceRect;
                else
                    Source2 = Source;
            }
        }

        public override bool Equals(object obj)
        {
            // Any ISprite compares, not only a Sprite.
            return (obj is ISprite) && Equals((ISprite)obj);
        }
        public bool Equals(ISprite sprite)
        {
            return base.Equals(sprite) && Color == sprite.Color &&
                   Size == sprite.Size && Source == sprite.Source && Source2 == sprite.Source2;
        }
        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares. Because they are settable, the hash
            // changes with them, so a sprite should not be changed while it is used as a key.
            return base.GetHashCode() ^ Color.GetHashCode() ^ Size.GetHashCode() ^ Source.GetHashCode() ^ Source2.GetHashCode();
        }

        public static bool operator ==(Sprite sprite1, Sprite sprite2)
        {
            // Two nulls are equal, and a null left side equals only a null right side. A non-null
            // left side goes through Equals(ISprite).
            return ((object)sprite1 != null) ? sprite1.Equals((ISprite)sprite2) : (object)sprite2 == null;
        }
        public static bool operator !=(Sprite sprite1, Sprite sprite2)
        {
            return !(sprite1 == sprite2);
        }
    }
}
