/*
 * Creates textures through a Display and caches file-loaded ones by weak reference, keyed on file
 * path, color key and alpha processing together. Create(filename, ...) first asks Find for a live
 * texture with all three values equal and calls the Display only on a miss, storing the result.
 * Textures built from a Bitmap or a Size bypass the cache. Serialization writes the three values
 * as the named fields File, ColorKey and ProcessAlpha. The binary, XML and tree readers each
 * recover them and rebuild through Create; the XML and tree readers also accept a short form
 * holding only the path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.TreeData;
using Halfling.Weak;

namespace Halfling.Factories
{
    public class TextureFactory : ITextureFactory, IGenericSerializer, IGenericDeserializer, ITreeDeserializer, IXmlDeserializer
    {
        #region Fields

        private readonly Display _dis;

        /// <summary>
        /// Only Store adds entries here, and only the Find and Remove methods prune dead ones.
        /// </summary>
        private readonly List<WeakReference<Texture>> _images = new List<WeakReference<Texture>>();

        #endregion

        #region Constructors

        public TextureFactory(Display dis)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");

            _dis = dis;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null or empty filename returns null. Example: loading one file with two different
        /// color keys yields two textures, because Find compares ColorKey and AlphaProcessed as
        /// well as the path.
        /// </summary>
        public Texture Create(string filename, IntColor colorKey = new IntColor(), bool processAlpha = false)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture result = Find(filename, colorKey, processAlpha);
            if (result != null)
                return result;

            result = _dis.CreateTexture(filename, colorKey, processAlpha);
            Store(result);
            return result;
        }

        /// <summary>
        /// Builds a blank bitmap of the given size and turns it into a texture with the default key
        /// and no alpha processing; the result is not cached.
        /// </summary>
        public Texture Create(Size size)
        {
            return Create(new Bitmap(size.Width, size.Height));
        }

        /// <summary>
        /// Textures made from a bitmap are never stored, so neither Find overload can return them.
        /// </summary>
        public Texture Create(Bitmap bmp, IntColor colorKey = new IntColor(), bool processAlpha = false)
        {
            return _dis.CreateTexture(bmp, colorKey, processAlpha);
        }

        /// <summary>
        /// Null is ignored, and there is no duplicate check, so a texture stored twice is listed
        /// twice.
        /// </summary>
        public void Store(Texture tex)
        {
            if (tex != null)
            {
                WeakReference<Texture> weakTex = new WeakReference<Texture>(tex);
                _images.Add(weakTex);
            }
        }

        public void Remove(Texture tex)
        {
            if (tex == null)
                return;

            // Removes every entry for this texture plus any dead entries; the matches are copied
            // with ToList before the list is changed.
            foreach (var wr in _images.Where((wr) => !wr.IsAlive || (ReferenceEquals(wr.Target, tex))).ToList())
                _images.Remove(wr);
        }

        /// <summary>
        /// Matches on path alone and returns the first live texture with that path, whatever its
        /// color key or alpha flag. Dead entries are pruned as a side effect.
        /// </summary>
        public Texture Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture result = null;
            List<WeakReference<Texture>> defunctReferences = new List<WeakReference<Texture>>();
            AbsolutePath apath = new AbsolutePath(filename);

            foreach (WeakReference<Texture> imageRef in _images)
            {
                Texture image = imageRef.Target;
                if (image != null)
                {
                    Texture imageCast = (Texture) image;
                    if (result == null && apath == imageCast.FilePath)
                        result = imageCast;
                }
                else
                    defunctReferences.Add(imageRef);
            }

            foreach (WeakReference<Texture> defunct in defunctReferences)
                _images.Remove(defunct);

            return result;
        }

        /// <summary>
        /// Runs the same scan as Find(filename), but path, color key and alpha flag must all be
        /// equal; this is the lookup Create uses.
        /// </summary>
        public Texture Find(string filename, IntColor colorKey, bool alphaProcessed)
        {
            if (string.IsNullOrEmpty(filename))
                return null;
            
            Texture result = null;
            List<WeakReference<Texture>> defunctReferences = new List<WeakReference<Texture>>();
            AbsolutePath apath = new AbsolutePath(filename);

            foreach (WeakReference<Texture> imageRef in _images)
            {
                Texture image = imageRef.Target;
                if (image != null)
                {
                    Texture imageCast = (Texture)image;
                    if (result == null && imageCast.FilePath == apath && imageCast.ColorKey == colorKey && imageCast.AlphaProcessed == alphaProcessed)
                        result = imageCast;
                }
                else
                    defunctReferences.Add(imageRef);
            }

            // Pruning waits until after the loop because the list cannot be modified while foreach
            // walks it.
            foreach (WeakReference<Texture> defunct in defunctReferences)
                _images.Remove(defunct);

            return result;
        }

        #endregion

        #region Interface Methods

        public bool CanSerialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Subclasses of Texture can be written, but CanDeserialize accepts only Texture
            // itself.
            return (type == typeof(Texture) || type.IsSubclassOf(typeof(Texture)));
        }

        public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (stream == null) throw new ArgumentNullException("stream");

            // A null texture is written as an empty path with a default IntColor key and no alpha
            // processing.
            Texture tex = (Texture)obj;
            var path = (tex != null) ? tex.FilePath : "";
            var key = (tex != null) ? tex.ColorKey : new IntColor();
            var processAlpha = (tex != null) ? tex.AlphaProcessed : false;
            // A texture with no file path, such as one made from a bitmap, cannot be recreated
            // from the stream, so it is refused.
            if (path == null)
                throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");

            // These three names are the ones the binary Deserialize reads back, and the XML and
            // tree readers look for.
            s.GenericSerialize(stream, "File", path);
            s.GenericSerialize(stream, "ColorKey", key);
            s.GenericSerialize(stream, "ProcessAlpha", processAlpha);
        }

        public bool CanDeserialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return type == typeof(Texture);
        }

        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (stream == null) throw new ArgumentNullException("stream");

            string imageString = s.GenericDeserialize<string>(stream, "File");
            Color color = s.GenericDeserialize<Color>(stream, "ColorKey");
            bool processAlpha = s.GenericDeserialize<bool>(stream, "ProcessAlpha");

            // A null path string goes to Create(""), which returns null.
            if (imageString != null)
            {
                AbsolutePath imagePath = new AbsolutePath(imageString);
                return Create(imagePath, color, processAlpha);
            }
            else
                return Create("", color, processAlpha);
        }

        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (node == null) throw new ArgumentNullException("node");

            AbsolutePath filePath = null;
            IntColor colorKey = Texture.DefaultColorKey;
            bool processAlpha = false;

            // A node with exactly one child is taken as the short form, such as an element whose
            // only content is the path text. The color key then stays Texture.DefaultColorKey and
            // alpha processing stays off. An empty string leaves filePath null.
            if (node.ChildNodes.Count == 1)
            {
                var str = s.XmlDeserialize<string>(node);
                if (str != "")
                    filePath = s.XmlDeserialize<AbsolutePath>(node);
            }
            else
            {
                // Long form: File, ColorKey and ProcessAlpha are each optional, and an absent one
                // keeps its default.
                var pathNode = node.SelectSingleNode("File");
                if (pathNode != null && s.XmlDeserialize<string>(pathNode) != "")
                    filePath = s.XmlDeserialize<AbsolutePath>(pathNode);

                var colorNode = node.SelectSingleNode("ColorKey");
                if (colorNode != null)
                    colorKey = s.XmlDeserialize<Color>(colorNode);

                var processAlphaNode = node.SelectSingleNode("ProcessAlpha");
                if (processAlphaNode != null)
                    processAlpha = s.XmlDeserialize<bool>(processAlphaNode);
            }

            // Rebuilding through Create reuses a cached texture with the same path, key and alpha
            // flag, and a null path ends in Create(""), which returns null.
            if (filePath != null)
                return Create(filePath, colorKey, processAlpha);
            else
                return Create("", colorKey, processAlpha);
        }

        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (node == null) throw new ArgumentNullException("node");

            AbsolutePath filePath = null;
            IntColor colorKey = Texture.DefaultColorKey;
            bool processAlpha = false;

            // A Field holds the path alone. Any other node is cast to Group, which throws
            // InvalidCastException for a node of another kind.
            if (node is Field)
            {
                var str = s.TreeDeserialize<string>(node);
                if (str != "")
                    filePath = s.TreeDeserialize<AbsolutePath>(node);
            }
            else
            {
                var group = (Group)node;
                // Same defaults as the XML reader: a missing or empty File yields null, a missing
                // ColorKey keeps Texture.DefaultColorKey, and a missing ProcessAlpha keeps false.
                if (group.Contains("File") && s.TreeDeserialize<string>(group["File"]) != "")
                    filePath = s.TreeDeserialize<AbsolutePath>(group["File"]);

                if (group.Contains("ColorKey"))
                    colorKey = s.TreeDeserialize<Color>(group["ColorKey"]);

                if (group.Contains("ProcessAlpha"))
                    processAlpha = s.TreeDeserialize<bool>(group["ProcessAlpha"]);
            }

            if (filePath != null)
                return Create(filePath, colorKey, processAlpha);
            else
                return Create("", colorKey, processAlpha);
        }

        #endregion
    }
}
