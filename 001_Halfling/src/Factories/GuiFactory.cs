/*
 * Serializes and rebuilds one fixed set of GUI control types for the Serializer, acting as both
 * generic serializer and generic deserializer. CanSerialize holds the list of accepted types, and
 * CanDeserialize reuses it, so both directions accept exactly the same types. Writing hands the
 * whole object to the stream's Dump. Reading first reads a "Settings" value, constructs the
 * control around it (most with the Display passed in), and then lets the stream Fill the new
 * instance. The Display, fixed at construction, is the only state the methods share.
 */
using System;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Serialization;

namespace Halfling.Factories
{
    public class GuiFactory : IGenericSerializer, IGenericDeserializer
    {
        #region Fields

        /// <summary>
        /// Passed to every control constructor that takes one; Control, SelectionGroup and
        /// GuiMaster are built without it.
        /// </summary>
        private readonly Display _dis;

        #endregion

        #region Constructors

        public GuiFactory(Display dis)
        {
            // Rejecting null here keeps _dis non-null for every later Deserialize call.
            if (dis == null)
                throw new ArgumentNullException("dis");

            _dis = dis;
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Matches by exact type, so a subclass of a listed control is only accepted if it is
        /// listed itself; for example, a class derived from Button returns false.
        /// </summary>
        public bool CanSerialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (type == typeof(Control))
                return true;
            if (type == typeof(Button))
                return true;
            if (type == typeof(InputButton))
                return true;
            if (type == typeof(ListButton))
                return true;
            if (type == typeof(ColorButton))
                return true;
            if (type == typeof(SelectableButton))
                return true;
            if (type == typeof(CheckButton))
                return true;
            if (type == typeof(DropButton))
                return true;
            // Accepts closed constructed types only. DropButton<int> passes all four tests, while
            // the open DropButton<> fails both ContainsGenericParameters and
            // IsGenericTypeDefinition. The same test guards every generic entry below.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DropButton<>))
                return true;
            if (type == typeof(ListDropper))
                return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListDropper<,>))
                return true;
            if (type == typeof(ColorDropper))
                return true;
            if (type == typeof(Label))
                return true;
            if (type == typeof(VerticalScrollbar))
                return true;
            if (type == typeof(HorizontalScrollbar))
                return true;
            if (type == typeof(Box))
                return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Box<>))
                return true;
            if (type == typeof(ListBox))
                return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListBox<>))
                return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DataBox<>))
                return true;
            if (type == typeof(Grid))
                return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Grid<>))
                return true;
            if (type == typeof(SelectionGroup))
                return true;
            if (type == typeof(GuiMaster))
                return true;

            // Anything not listed falls through to false, including non-generic types derived from
            // listed ones.
            return false;
        }

        /// <summary>
        /// Shares its list with CanSerialize, so a type added there also needs a matching branch in
        /// Deserialize; otherwise reading it throws NotSupportedException.
        /// </summary>
        public bool CanDeserialize(Serializer s, Type type)
        {
            return CanSerialize(s, type);
        }

        public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
        {
            // The object is handed to Dump whole with an empty name; the type argument is not used
            // here.
            stream.Dump(s, obj, "", progressTracker);
        }

        /// <summary>
        /// Any type not covered by a branch below throws NotSupportedException naming the type's
        /// full name.
        /// </summary>
        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            object result;

            // Each branch reads the stored settings under the name "Settings" before construction,
            // because the constructors take them as an argument. Several types share a settings
            // class: ListButton, ColorButton and SelectableButton read Button.ButtonSettings, and
            // both scrollbars read Scrollbar.ScrollbarSettings. Closed generic types are built by
            // reflection through their (Display, settings) constructor, since the type argument is
            // known only at run time. SelectionGroup and GuiMaster read no settings.
            if (type == typeof(Control))
                result = new Control(stream.Read<Control.ControlSettings>(s, "Settings"));
            else if (type == typeof(Button))
                result = new Button(_dis, stream.Read<Button.ButtonSettings>(s, "Settings"));
            else if (type == typeof(InputButton))
                result = new InputButton(_dis, stream.Read<InputButton.InputButtonSettings>(s, "Settings"));
            else if (type == typeof(ListButton))
                result = new ListButton(_dis, stream.Read<Button.ButtonSettings>(s, "Settings"));
            else if (type == typeof(ColorButton))
                result = new ColorButton(_dis, stream.Read<Button.ButtonSettings>(s, "Settings"));
            else if (type == typeof(SelectableButton))
                result = new SelectableButton(_dis, stream.Read<Button.ButtonSettings>(s, "Settings"));
            else if (type == typeof(CheckButton))
                result = new CheckButton(_dis, stream.Read<CheckButton.CheckButtonSettings>(s, "Settings"));
            else if (type == typeof(DropButton))
                result = new DropButton(_dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings"));
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DropButton<>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(DropButton.DropButtonSettings) }).Invoke(new object[] { _dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings") });
            else if (type == typeof(ListDropper))
                result = new ListDropper(_dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings"));
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListDropper<,>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(DropButton.DropButtonSettings) }).Invoke(new object[] { _dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings") });
            else if (type == typeof(ColorDropper))
                result = new ColorDropper(_dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings"));
            else if (type == typeof(Label))
                result = new Label(_dis, stream.Read<Label.LabelSettings>(s, "Settings"));
            else if (type == typeof(VerticalScrollbar))
                result = new VerticalScrollbar(_dis, stream.Read<Scrollbar.ScrollbarSettings>(s, "Settings"));
            else if (type == typeof(HorizontalScrollbar))
                result = new HorizontalScrollbar(_dis, stream.Read<Scrollbar.ScrollbarSettings>(s, "Settings"));
            else if (type == typeof(Box))
                result = new Box(_dis, stream.Read<Box.BoxSettings>(s, "Settings"));
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Box<>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(Box.BoxSettings) }).Invoke(new object[] { _dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            else if (type == typeof(ListBox))
                result = new ListBox(_dis, stream.Read<Box.BoxSettings>(s, "Settings"));
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListBox<>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(Box.BoxSettings) }).Invoke(new object[] { _dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DataBox<>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(Box.BoxSettings) }).Invoke(new object[] { _dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            else if (type == typeof(Grid))
                result = new Grid(_dis, stream.Read<Grid.GridSettings>(s, "Settings"));
            else if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Grid<>))
                result = type.GetConstructor(new[] { typeof(Display), typeof(Grid.GridSettings) }).Invoke(new object[] { _dis, stream.Read<Grid.GridSettings>(s, "Settings") });
            else if (type == typeof(SelectionGroup))
                result = new SelectionGroup();
            else if (type == typeof(GuiMaster))
                result = new GuiMaster();
            else
                throw new NotSupportedException("Unknown type \"" + type.FullName + "\".");

            // Fill always runs on the already constructed instance, so it acts on an object that
            // has its settings; SelectionGroup and GuiMaster are filled from their
            // default-constructed state.
            stream.Fill(s, result);

            return result;
        }

        #endregion
    }
}
