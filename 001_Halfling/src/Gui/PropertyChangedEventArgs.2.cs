using System;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides information about a change that has occurred to a child
    /// property of a gui element.
    /// </summary>
    /// <typeparam name="TChild">The type of child gui element that was
    /// added.</typeparam>
    public class ChildEventArgs<TChild> : EventArgs where TChild : IGui
    {
        /// <summary>
        /// Gets the child that that has been added.
        /// </summary>
        public TChild Child { get; private set; }
        /// <summary>
        /// Instantiates a new Gui.ChildEventArgs{TChild} object.
        /// </summary>
        /// <param name="child">The child that was added.</param>
        public ChildEventArgs(TChild child) { Child = child; }
    }
    /// <summary>
    /// Provides information about a change that has occurred to a child
    /// of a gui element in a grid.
    /// </summary>
    /// <typeparam name="TChild">The type of child gui element that was
    /// added.</typeparam>
    public class GridChildEventArgs<TChild> : ChildEventArgs<TChild>
        where TChild : IGui, IArrangeable
    {
        /// <summary>
        /// Gets the column of the child.
        /// </summary>
        public int Column { get; private set; }
        /// <summary>
        /// Gets the row of the child.
        /// </summary>
        public int Row { get; private set; }
        /// <summary>
        /// Instantiates a new Gui.GridChildEventArgs{TChild} object.
        /// </summary>
        /// <param name="child">The child that has been added.</param>
        /// <param name="col">The column of the child.</param>
        /// <param name="row">The row of the child.</param>
        public GridChildEventArgs(TChild child, int col, int row)
            : base(child)
        {
            // The column and row are stored exactly as given; nothing here checks them against the
            // grid's bounds.
            Column = col;
            Row = row;
        }
    }
    /// <summary>
    /// Provides information about a change that has occurred to the column
    /// collection of a gui element.
    /// </summary>
    public class GridColumnEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the column that that has been added.
        /// </summary>
        public int Column { get; private set; }
        /// <summary>
        /// Instantiates a new Gui.GridColumnEventArgs object.
        /// </summary>
        /// <param name="col">The column that was added.</param>
        public GridColumnEventArgs(int col) { Column = col; }
    }
    /// <summary>
    /// Provides information about a change that has occurred to the row
    /// collection of a gui element.
    /// </summary>
    public class GridRowEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the row that that has been added.
        /// </summary>
        public int Row { get; private set; }
        /// <summary>
        /// Instantiates a new Gui.GridRowEventArgs object.
        /// </summary>
        /// <param name="row">The row that was added.</param>
        public GridRowEventArgs(int row) { Row = row; }
    }
}
