/*
 * Lets a mode provide its settings panel: the panel loads and saves settings to a tree node
 * through a serializer, exposes its root GUI element, and raises events when the team count or the
 * tank selection allowance changes.
 */
using System;
using Halfling.Gui;
using System.Drawing;
using Halfling.TreeData;
using Halfling.Serialization;
using Point = Halfling.Geometry.Dim2.Vector;
using Rectangle = Halfling.Geometry.Dim2.Rect;

namespace TankyTank.Modes
{
    public interface ISettingsGui
    {
        void LoadSettings(INode node, Serializer ser);

        void SaveSettings(INode node, Serializer ser);

        IGui Root { get; }

        int Teams { get; }
        event EventHandler<EventArgs> TeamsChanged;

        bool AllowTankSelection { get; }
        event EventHandler<EventArgs> AllowTankSelectionChanged;

        bool AllowTeamSelection { get; }
    }
}
