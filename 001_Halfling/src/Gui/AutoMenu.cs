using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Serialization;
using Halfling.TreeData;
using System.Reflection;
using Halfling.Graphics;

namespace Halfling.Gui {
	/// <summary>
	/// An automatically deserialized gui, with specified named tags that can be used to retrieve child guis.
	/// </summary>
	public class AutoMenu : GuiMaster {

		/// <summary>
		/// indicates to the auto menu object that the Tag of field or property should be set to the specified tag in the deserialized gui tree.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
		public class TaggedAttribute : Attribute {
			/// <summary>
			/// The tag to assign to the gui that this attribute is marking.
			/// </summary>
			public readonly string Tag;

			/// <summary>
			/// creates a new tagged attribute with the specified tag.
			/// </summary>
			/// <param name="tag"></param>
			public TaggedAttribute ( string tag ) {
				Tag = tag;
			}
		}

		private readonly IGuiRenderer _guiRenderer;

		/// <summary>
		/// Creates a new automenu based on the given serializer and tree node.
		/// </summary>
		/// <param name="ser">the serializer containing the tag GuiSerializer, which will be used for deserializing GUI's.</param>
		/// <param name="node">the tree node of this gui to deserialize from.</param>
		/// <param name="dis">the display that will be used to refer to separate OS windows in this gui.</param>
		public AutoMenu ( Serializer ser, INode node, Graphics.Display dis )
			: this ( ser, node, dis, null ) {
		}

		/// <summary>
		/// Creates a new automenu based on the given serializer and tree node.
		/// </summary>
		/// <param name="ser">the serializer containing the tag GuiSerializer, which will be used for deserializing GUI's.</param>
		/// <param name="node">the tree node of this gui to deserialize from.</param>
		/// <param name="dis">the display that will be used to refer to separate OS windows in this gui.</param>
		/// <param name="guiRenderer">An alternative gui renderer to use to render the auto menu with.</param>
		public AutoMenu ( Serializer ser, INode node, Graphics.Display dis, IGuiRenderer guiRenderer ) {
			// guiRenderer may be null; the other arguments may not.
			if ( ser == null ) throw new ArgumentNullException ( "ser" );
			if ( node == null ) throw new ArgumentNullException ( "node" );
			if ( dis == null ) throw new ArgumentNullException ( "dis" );
			_guiRenderer = guiRenderer;

			// Fills this menu's own serialized members from the node before the "Root" subtree is
			// built.
			ser.TreeFill ( this, node, false );

			INode rootNode;
			if ( node.TryFindAtPath ( "Root", out rootNode ) ) {
				Root = DeserializeGui ( ser, rootNode, "" );
				PositionRoot ( dis );
				// This runs after DeserializeGui, so the root control ends up with
				// PlainGuiRenderer even when a custom renderer was passed; only descendants keep
				// _guiRenderer.
				if ( Root is Control ) {
					(Root as Control).GuiRenderer = PlainGuiRenderer.Instance;
				}
			}

			// Must follow building Root, because the fields and properties are looked up in
			// _taggedGuis. A missing tag, or a missing "Root" node, makes any Tagged member throw
			// KeyNotFoundException and aborts construction.
			FillTaggedFields ();
			FillTaggedProperties ();
		}

		private readonly Dictionary<string, TaggedGuiInfo> _taggedGuis = new Dictionary<string, TaggedGuiInfo> ();

		/// <summary>
		/// Pairs each tagged gui with the node it came from, so GetTaggedNode can return the
		/// source.
		/// </summary>
		private struct TaggedGuiInfo {
			public readonly IGui Gui;
			public readonly INode SourceNode;
			public TaggedGuiInfo ( IGui gui, INode sourceNode ) {
				Gui = gui;
				SourceNode = sourceNode;
			}
		}

		/// <summary>
		/// Gets the tagged gui with the specified tag.
		/// </summary>
		/// <param name="tag">The tag to lookup.</param>
		/// <returns>the gui with the specified tag.</returns>
		/// <exception cref="ArgumentNullException">if tag is null</exception>
		/// <exception cref="KeyNotFoundException">if the tag does not exist.</exception>
		public IGui GetTaggedGui ( string tag ) {
			if ( tag == null )
				throw new ArgumentNullException ( "tag" );
			if ( !_taggedGuis.ContainsKey ( tag ) )
				throw new KeyNotFoundException ( "Gui with tag '" + tag + "' not found." );
			return _taggedGuis[tag].Gui;
		}

		/// <summary>
		/// Gets the tree data node from which the gui of the given tag was deserialized.
		/// </summary>
		/// <param name="tag">the tag to lookup.</param>
		/// <returns>the tree data node from which the requested gui was deserialized.</returns>
		/// <exception cref="ArgumentNullException">if tag is null</exception>
		/// <exception cref="KeyNotFoundException">if the tag does not exist.</exception>
		public INode GetTaggedNode ( string tag ) {
			if ( tag == null )
				throw new ArgumentNullException ( "tag" );
			if ( !_taggedGuis.ContainsKey ( tag ) )
				throw new KeyNotFoundException ( "Gui with tag '" + tag + "' not found." );
			return _taggedGuis[tag].SourceNode;
		}

		private void FillTaggedFields () {
			// GetType() yields the runtime subclass, but private fields declared on its base
			// classes are not returned, so those are never filled.
			foreach ( FieldInfo field in GetType ().GetFields ( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public ) ) {
				if ( HasAttribute ( field, typeof ( TaggedAttribute ) ) ) {
					TaggedAttribute att = (TaggedAttribute) GetAttribute ( field, typeof ( TaggedAttribute ) );
					object value = GetTaggedGui ( att.Tag );
					// Throws ArgumentException when the gui's type is not assignable to the
					// field's type.
					field.SetValue ( this, value );
				}
			}
		}

		private void FillTaggedProperties () {
			foreach ( PropertyInfo property in GetType ().GetProperties ( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public ) ) {
				if ( HasAttribute ( property, typeof ( TaggedAttribute ) ) ) {
					TaggedAttribute att = (TaggedAttribute) GetAttribute ( property, typeof ( TaggedAttribute ) );
					object value = GetTaggedGui ( att.Tag );
					// The property needs a setter and a type the gui can be assigned to, or
					// SetValue throws.
					property.SetValue ( this, value, null );
				}
			}
		}

		private static bool HasAttribute ( ICustomAttributeProvider source, Type attribute ) {
			return source.GetCustomAttributes ( attribute, false ).Length > 0;
		}

		private static object GetAttribute ( ICustomAttributeProvider source, Type attribute ) {
			// TaggedAttribute does not allow multiples, so index 0 is the only instance.
			return source.GetCustomAttributes ( attribute, false ) [ 0 ];
		}


		/// <summary>
		/// Deserializes a gui from the specified tree data node, keeping its tags as they are.
		/// </summary>
		/// <param name="ser">the GuiSerializer serializer to use for deserialization.</param>
		/// <param name="node">the node to deserialize from.</param>
		/// <returns>the newly deserialized, fully built Gui.</returns>
		protected IGui DeserializeGui ( Serializer ser, INode node ) {
			return DeserializeGui ( ser, node, "" );
		}

		/// <summary>
		/// Deserializes a gui from the specified tree data node, with an additional string appended to the tags.
		/// </summary>
		/// <param name="ser">the GuiSerializer serializer to use for deserialization.</param>
		/// <param name="node">the node to deserialize from.</param>
		/// <param name="tagAppend">the text to append to any deserialized tags found in the gui hierarchy.</param>
		/// <returns>the newly deserialized, fully built Gui.</returns>
		protected IGui DeserializeGui ( Serializer ser, INode node, string tagAppend ) {
			string tag = null;
			string typeString = ser.TreeDeserialize<string> ( node, "Type" );

			IGui gui = DeserializeType ( ser, node, typeString );

			// process tags
			INode tagNode;
			if ( node.TryFindAtPath ( "Tag", out tagNode ) ) {
				// The final key is the stored tag plus tagAppend, e.g. "Ok" + "_2" gives "Ok_2". A
				// duplicate key makes Dictionary.Add throw ArgumentException.
				tag = ser.TreeDeserialize<string> ( tagNode ) + tagAppend;
				TaggedGuiInfo info = new TaggedGuiInfo ( gui, node );
				_taggedGuis.Add ( tag, info );
				if ( gui is Control ) {
					Control ctrl = (Control) gui;
					if ( ctrl.Name == null ) {
						ctrl.Name = tag;
					}
				}
			}

			// set the name of the deserialized gui to the tree element name.
			if ( gui is Control ) {
				Control ctrl = (Control) gui;
				if ( ctrl.Name == null ) {
					ctrl.Name = node.Name;
				}
			}

			// Called after this gui's tag is registered, so parents enter _taggedGuis before their
			// children and drop targets.
			HandlePostDeserialization ( ser, node, gui, tag, tagAppend );

			return gui;
		}

		/// <summary>
		/// Override to do something different when calling IGui.TreeDeserialize on the serializer, for example, if you are making an ortho-game gui.
		/// </summary>
		/// <param name="ser">the serializer being used to deserialize.</param>
		/// <param name="node">the node being deserialized from.</param>
		/// <param name="typeString">the name of the gui type to deserialize, relative to the gui namespace.</param>
		/// <returns>the newly deserialized gui.</returns>
		protected virtual IGui DeserializeType ( Serializer ser, INode node, string typeString ) {
			// The lookup ignores case and throws on failure. With no assembly name given, only the
			// calling assembly and mscorlib are searched; e.g. "button" resolves to
			// Halfling.Gui.Button.
			Type type = Type.GetType ( "Halfling.Gui." + typeString, true, true );
			if ( !typeof ( IGui ).IsAssignableFrom ( type ) ) throw new DeserializeException ( "The specified type is not an IGui." );
			return (IGui) ser.TreeDeserialize ( node, type );
		}

		/// <summary>
		/// Override this function to handle things like drop targets and boxes, and things that require more understanding of the gui hierarchy.
		/// This function is called just before the structure for the specified gui is returned from DeserializeGui.
		/// </summary>
		/// <param name="ser">the serializer used to deserialize the gui.</param>
		/// <param name="node">the tree data node from which the gui was derived.</param>
		/// <param name="gui">the gui just deserialized from the tree data node.</param>
		/// <param name="tag">the actual tag given to the specified gui, may be null if no tag was specified.</param>
		/// <param name="tagAppend">the appended text to the gui's tag that should be used in child guis.</param>
		protected virtual void HandlePostDeserialization ( Serializer ser, INode node, IGui gui, string tag, string tagAppend ) {
			// handle drop buttons
			if ( gui is IDropButton ) {
				IDropButton dropButton = (IDropButton) gui;
				INode targetNode;
				if ( node.TryFindAtPath ( "Target", out targetNode ) ) {
					// The target is built with the same tagAppend, so its tags share the button's
					// suffix.
					IGui target = DeserializeGui ( ser, targetNode, tagAppend );
					dropButton.Target = target;
					AddDropTarget ( target );
				}
			} else if ( gui is IBox ) {
				// handle deserialization of boxes
				IBox box = (IBox) gui;
				INode childrenNode;
				// A "Children" node that is not a Parent is ignored without error; children are
				// added in node order.
				if ( node.TryFindAtPath ( "Children", out childrenNode ) && childrenNode is Parent ) {
					Parent parent = (Parent) childrenNode;
					for ( int i = 0; i < parent.Count; i++ ) {
						IGui child = DeserializeGui ( ser, parent [ i ], tagAppend );
						box.Add ( child );
					}
				}
			}

			// With no renderer passed, each control keeps whatever renderer deserialization gave
			// it.
			if ( gui is Control && _guiRenderer != null ) {
				(gui as Control).GuiRenderer = _guiRenderer;
			}
		}
	}
}
