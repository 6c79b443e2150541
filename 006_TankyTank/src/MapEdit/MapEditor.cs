/*
 * A map editor screen that builds its tabs and pick lists from the game rules. It lets the user
 * paint terrain tiles layer by layer, place and erase doodads, and drag out or erase roofs, and it
 * draws the map, the tool previews and a minimap. Input scrolls the view and runs the tile, doodad
 * and roof tools. Draw renders, and it also refreshes mapCursorLoc, the cursor position in map
 * pixels that the tools read on the next Input. Each edit ends up on undoList as a command object
 * and clears redoList; doUndoRedo replays a command and pushes its inverse onto the other list.
 * The unsaved label doubles as the dirty flag that new, load and exit check before they discard
 * the map.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using Halfling.Input;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Doodads;
using TankyTank.Game.Roofs;
using TankyTank.Gui;
using TankyTank.Modes;
using Terrain = Halfling.Game.Maps.Terrain;
using Tile = Halfling.Game.Maps.Tile<Halfling.Game.Maps.Terrain.TypeKey, Halfling.Game.Maps.Terrain.UnambiguousType<TankyTank.Game.Maps.GeneralType>>;

namespace TankyTank.MapEdit
{
	internal class MapEditor
		: AutoMenu
	{
		private readonly static AbsolutePath terrainPngPath = (AbsolutePath)"Data" / "Terrain" / "terrain.png";
		private static readonly Time	deltaInterval			= new Time(0.01);
		private const int				defaultMapWidth			= 32;
		private const int				defaultMapHeight		= 32;
		/// <summary>
		/// Pixels per unit of the delta from GetDeltaTime, applied by scrollView for keys and
		/// screen-edge scrolling alike.
		/// </summary>
		private const double			xScrollSpeed			=  8;
		private const double			yScrollSpeed			=  8;
		/// <summary>
		/// The brush list gets one entry per size from 1 to this value, and size n paints an n by n
		/// block of tiles.
		/// </summary>
		private const int				largestBrush			=  8;
		/// <summary>
		/// Trimmed from the oldest end of undoList when a tile stroke is committed in editTiles.
		/// </summary>
		private const int				maxUndoCount			= 1000;

		/// <summary>
		/// A tile position on one layer plus a type key. In a pending change list it is the key to
		/// write; in an undo or redo entry it is the key the tile had before, so applying it
		/// reverts the change.
		/// </summary>
		private struct TileChange
		{
			public readonly int		Layer;
			public readonly int		X;
			public readonly int		Y;
			public readonly Terrain.TypeKey	Type;

			public TileChange(int layer, int x, int y, Terrain.TypeKey type)
			{
				Layer	= layer;
				X		= x;
				Y		= y;
				Type	= type;
			}
		}

		/// <summary>
		/// Undo entry that removes the doodad at Index; created when a doodad is placed and when an
		/// erase is undone.
		/// </summary>
		private struct DoodadRemove
		{
			public readonly int Index;

			public DoodadRemove(int index)
			{
				Index	= index;
			}
		}

		/// <summary>
		/// Undo entry that inserts Doodad back at Index; created when a doodad is erased and when a
		/// placement is undone, so the doodad regains its old list position.
		/// </summary>
		private struct DoodadAdd
		{
			public readonly int			Index;
			public readonly MapDoodad	Doodad;

			public DoodadAdd(int index, MapDoodad doodad)
			{
				Index	= index;
				Doodad	= doodad;
			}
		}

		/// <summary>
		/// Undo entry that removes the roof at Index; the roof counterpart of DoodadRemove.
		/// </summary>
		private struct RoofRemove
		{
			public readonly int Index;

			public RoofRemove(int index)
			{
				Index	= index;
			}
		}

		/// <summary>
		/// Undo entry that inserts Roof back at Index; the roof counterpart of DoodadAdd.
		/// </summary>
		private struct RoofAdd
		{
			public readonly int			Index;
			public readonly MapRoof		Roof;

			public RoofAdd(int index, MapRoof roof )
			{
				Index	= index;
				Roof	= roof;
			}
		}

		private App									app;
		private SpriteRenderer						spriteRenderer;
		private Map									map;
		/// <summary>
		/// Both lists keep the newest command at First and hold List&lt;TileChange&gt;, DoodadAdd,
		/// DoodadRemove, RoofAdd or RoofRemove values; doUndoRedo throws on any other type.
		/// </summary>
		private LinkedList<object>					undoList						= new LinkedList<object>();
		private LinkedList<object>					redoList						= new LinkedList<object>();
		/// <summary>
		/// Collects the inverse tile changes of the stroke in progress while the left button is
		/// held; editTiles moves it onto undoList as one entry on release.
		/// </summary>
		private List<TileChange>					curChangeList					= new List<TileChange>();
		/// <summary>
		/// Ordered as one tab per terrain layer, then the doodads tab, then the roofs tab;
		/// selectTab and the tab handlers find the last two by Count - 2 and Count - 1.
		/// </summary>
		private List<Button>						tabButtons						= new List<Button>();
		private List<ListBox>						tileBoxes						= new List<ListBox>();
		/// <summary>
		/// View translation in pixels, added to map coordinates when drawing; scrollView keeps each
		/// axis between minus the map size plus half the screen and plus half the screen.
		/// </summary>
		private Vector								mapOffset;
		/// <summary>
		/// Written in Draw by untransforming the mouse through the view, so the tools in Input use
		/// the position from the previous frame's Draw.
		/// </summary>
		private Vector								mapCursorLoc;
		/// <summary>
		/// True while a left-button drag that began on the minimap continues, even after the mouse
		/// leaves it; every tool ignores clicks while it is set.
		/// </summary>
		private bool								minimapScrolling;
		private Button								saveMap;
		private Button								loadMap;
		private Button								newMap;
		private Button								options;
		private Button								exit;
		private Button								undo;
		private Button								redo;
		private CheckButton							snapToGrid;
		private CheckButton							smartTileEditing;
		private Label								toolTip;
		private Label								unsaved;
		private Box									tabs;
		private Box									layers;
		private ListBox								brushes;
		private ListBox								doodads;
		private ListBox								roofs;
		[Serial] private readonly Sprite			eraseHoverSprite;
		[Serial] private readonly Sprite			minimapScreenSprite;
		[Serial] private readonly Vector			minimapPadding;
		[Serial] private readonly Sprite			crosshair;
		/// <summary>
		/// Orientation, sprite and scale for the next doodad; the hover preview and the placed
		/// doodad both read these, so what is previewed is what gets placed.
		/// </summary>
		private Direction							doodadOrientation;
		private int									doodadSpriteIndex;
		private double								doodadScale;
		/// <summary>
		/// Roof rectangle being dragged out in map pixels; its size can be negative until it is
		/// regularized on release.
		/// </summary>
		private Rect								roofRect;
		/// <summary>
		/// Set by addRoofRectSprites during sprite collection and read later in Draw, so the
		/// crosshair is drawn on top of the rendered sprites.
		/// </summary>
		private bool								crosshairVisible;
		private Rect								crosshairRect;

		/// <summary>
		/// Fetches tagged widgets from the gui node, hooks their events, then builds tabs and list
		/// items from template nodes and the rules. The constructor ends by opening the first layer
		/// tab so exactly one tile box is visible, which getSelectedLayer needs.
		/// </summary>
		public MapEditor(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app				= app;
			VolumeController			= app.Settings;
			// Draw clears to the map background itself before the map and the gui.
			AutoClear				= false;
			spriteRenderer			= new SpriteRenderer(app);
			saveMap					= (Button)GetTaggedGui("savemap");
			loadMap					= (Button)GetTaggedGui("loadmap");
			newMap					= (Button)GetTaggedGui("newmap");
			options					= (Button)GetTaggedGui("options");
			exit					= (Button)GetTaggedGui("exit");
			undo					= (Button)GetTaggedGui("undo");
			redo					= (Button)GetTaggedGui("redo");
			snapToGrid				= (CheckButton)GetTaggedGui("snaptogrid");
			smartTileEditing		= (CheckButton)GetTaggedGui("smarttileediting");
			toolTip					= (Label)GetTaggedGui("tooltip");
			unsaved					= (Label)GetTaggedGui("unsaved");
			tabs					= (Box)GetTaggedGui("tabs");
			layers					= (Box)GetTaggedGui("layers");
			brushes					= (ListBox)GetTaggedGui("brushes");
			doodads					= (ListBox)GetTaggedGui("doodads");
			roofs					= (ListBox)GetTaggedGui("roofs");
			
			newMap.Clicked			+= onNewClicked;
			saveMap.Clicked			+= onSaveClicked;
			loadMap.Clicked			+= onLoadClicked;
			options.Clicked			+= onOptionsClicked;
			exit.Clicked			+= onExitClicked;
			undo.Clicked			+= onUndoClicked;
			redo.Clicked			+= onRedoClicked;
			doodads.SelectedChildrenChanged += onDoodadSelected;

			// One tab per terrain layer, all made from the same "LayerItem" template; its text and
			// tooltips are format strings filled with the 1-based layer number.
			for(int i = 0; i < app.Rules.Terrain.Layers.Length; ++i)
			{
				INode tabNode			= (GetTaggedNode("tabs").FindAtPath("LayerItem"));
				Button layerTab			= (Button)DeserializeGui(app.Serializer, tabNode);
				layerTab.Text			= string.Format(layerTab.Text, i + 1);
				layerTab.ToolTipText	= string.Format(layerTab.ToolTipText, i + 1);
				layerTab.DisabledToolTipText = string.Format(layerTab.DisabledToolTipText, i + 1);
				layerTab.ToolTip		= toolTip;
				layerTab.Clicked		+= onLayerTabClicked;
				tabs.Add(layerTab);
				tabButtons.Add(layerTab);
			}
			
			{
				INode tabNode			= (GetTaggedNode("tabs").FindAtPath("DoodadsItem"));
				Button doodadsTab		= (Button)DeserializeGui(app.Serializer, tabNode);
				doodadsTab.ToolTip		= toolTip;
				doodadsTab.Clicked		+= onDoodadsTabClicked;
				tabs.Add(doodadsTab);
				tabButtons.Add(doodadsTab);
			}
			{
				INode tabNode			= (GetTaggedNode("tabs").FindAtPath("RoofsItem"));
				Button roofsTab			= (Button)DeserializeGui(app.Serializer, tabNode);
				roofsTab.ToolTip		= toolTip;
				roofsTab.Clicked		+= onRoofsTabClicked;
				tabs.Add(roofsTab);
				tabButtons.Add(roofsTab);
			}

			// One tile list per layer, with the selection handler hooked to each. Their order
			// matches tabButtons, so tab i shows tileBoxes[i].
			for(int i = 0; i < app.Rules.Terrain.Layers.Length; ++i)
			{
				INode boxNode			= (GetTaggedNode("layers").FindAtPath("LayerBox"));
				ListBox tileBox			= (ListBox)DeserializeGui(app.Serializer, boxNode);
				tileBox.SelectedChildrenChanged += onTileSelected;
				layers.Add(tileBox);
				tileBoxes.Add(tileBox);

				// Items are added in the rules' tile order; editTiles converts a list index back
				// to a type with Tiles.KeyOf(index), so both orders must stay the same.
				foreach(GeneralType type in app.Rules.Terrain.Layers[i].Tiles)
				{
					INode buttonNode		= (boxNode.FindAtPath("Item"));
					ListButton item			= (ListButton)DeserializeGui(app.Serializer, buttonNode);
					item.SetAllStateSprites(type.Icon);
					item.ToolTipText		= type.Name;
					item.ToolTip			= toolTip;
					tileBox.Add(item);
				}
			}
			
			// Brush i is the i by i square; the template's format strings receive i twice, once
			// for each side.
			for(int i = 1; i <= largestBrush; ++i)
			{
				INode buttonNode		= (GetTaggedNode("brushes").FindAtPath("Item"));
				ListButton item			= (ListButton)DeserializeGui(app.Serializer, buttonNode);
				item.Text				= string.Format(item.Text, i, i);
				item.ToolTipText		= string.Format(item.ToolTipText, i, i);
				item.ToolTip			= toolTip;
				brushes.Add(item);
			}
			
			// Doodad and roof items are appended after the entry already at index 0. The tools
			// treat that entry as the eraser and map index n > 0 to rule index n - 1.
			foreach(TankyTank.Game.Doodads.DoodadRules doodad in app.Rules.Doodads)
			{
				INode buttonNode		= (GetTaggedNode("doodads").FindAtPath("Item"));
				ListButton item			= (ListButton)DeserializeGui(app.Serializer, buttonNode);
				item.SetAllStateSprites(doodad.Graphics.Icon);
				item.ToolTipText		= doodad.Name;
				item.ToolTip			= toolTip;
				doodads.Add(item);
			}
			
			foreach(TankyTank.Game.Roofs.RoofRules roof in app.Rules.Roofs)
			{
				INode buttonNode		= (GetTaggedNode("roofs").FindAtPath("Item"));
				ListButton item			= (ListButton)DeserializeGui(app.Serializer, buttonNode);
				item.SetAllStateSprites(roof.Icon);
				item.ToolTipText		= roof.Name;
				item.ToolTip			= toolTip;
				roofs.Add(item);
			}

			// The index-0 entries come from the gui definition rather than from the loop above, so
			// they get the shared tooltip label here.
			doodads[0].ToolTip			= toolTip;
			roofs[0].ToolTip			= toolTip;

			onLayerTabClicked(tabButtons[0], EventArgs.Empty);
		}

		/// <summary>
		/// Each time the editor is pushed it starts on a fresh default-size map and selects the
		/// first entry in every list, so later SelectedChildren[0] reads have something to return.
		/// </summary>
		protected override void Pushed(Controller con)
		{
			base.Pushed(con);
			app.StopMenuMusic();

			create(new System.Drawing.Size(defaultMapWidth, defaultMapHeight));

			foreach(ListBox list in tileBoxes)
				list[0].Selected		= true;

			brushes[0].Selected			= true;
			doodads[0].Selected			= true;
			roofs[0].Selected			= true;
		}

		/// <summary>
		/// Frees the map and the undo history; Input and Draw return early while map is null.
		/// </summary>
		protected override void Popped(Controller con)
		{
			base.Popped(con);
			map.Dispose();
			map							= null;
			resetUndoRedo();

			app.PlayMenuMusic();
		}

		/// <summary>
		/// While this state is active, a window close request is intercepted; Deactivated removes
		/// the handler and restores AutoPause.
		/// </summary>
		protected override void Activated(Controller con)
		{
			con.AutoPause								= false;
			con.ExitRequested							+= ExitRequested;
		}

		protected override void Deactivated(Controller con)
		{
			con.AutoPause								= true;
			con.ExitRequested							-= ExitRequested;
		}

		/// <summary>
		/// Cancels the close and runs the same path as the exit button, so unsaved changes still
		/// prompt a dialog.
		/// </summary>
		private void ExitRequested(object o, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel									= true;
			onExitClicked(exit, EventArgs.Empty);
		}

		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			// Cleared before the gui processes input, so the tooltip shows text only if something
			// sets it again this frame.
			toolTip.Text				= "";

			base.Input(con, inputParent);

			if(map == null)
				return;
			
			// The tools check which tab is visible and which list entry is selected, so at most
			// one of them acts on a given click. Shortcuts that replace the map or push a dialog
			// run after them.
			scrollView();
			editTiles();
			placeDoodads();
			placeRoofs();
			eraseDoodads();
			eraseRoofs();
			
			if(app.Keyboard.KeysWerePressed(Key.LControl, Key.N))
				onNewClicked(newMap, EventArgs.Empty);

			if(app.Keyboard.KeysWerePressed(Key.LControl, Key.O))
				onLoadClicked(loadMap, EventArgs.Empty);

			if(app.Keyboard.KeysWerePressed(Key.LControl, Key.S))
				onSaveClicked(saveMap, EventArgs.Empty);

			if(app.Keyboard.KeysWerePressed(Key.LControl, Key.Q) || app.Keyboard.KeysWerePressed(Key.Escape))
				onExitClicked(exit, EventArgs.Empty);

			// Keys 0 to 9, minus and equals pick tabs 0 to 11; selectTab ignores any index past
			// the roofs tab.
			if(app.Keyboard.KeyWasPressed(Key.Num0))
				selectTab(0);
			else if(app.Keyboard.KeyWasPressed(Key.Num1))
				selectTab(1);
			else if(app.Keyboard.KeyWasPressed(Key.Num2))
				selectTab(2);
			else if(app.Keyboard.KeyWasPressed(Key.Num3))
				selectTab(3);
			else if(app.Keyboard.KeyWasPressed(Key.Num4))
				selectTab(4);
			else if(app.Keyboard.KeyWasPressed(Key.Num5))
				selectTab(5);
			else if(app.Keyboard.KeyWasPressed(Key.Num6))
				selectTab(6);
			else if(app.Keyboard.KeyWasPressed(Key.Num7))
				selectTab(7);
			else if(app.Keyboard.KeyWasPressed(Key.Num8))
				selectTab(8);
			else if(app.Keyboard.KeyWasPressed(Key.Num9))
				selectTab(9);
			else if(app.Keyboard.KeyWasPressed(Key.Minus))
				selectTab(10);
			else if(app.Keyboard.KeyWasPressed(Key.Equals))
				selectTab(11);
			
			// F2 to F10 pick brush sizes 1 to 9 and F1 picks 10; selectBrush ignores indexes
			// beyond the brush list.
			if(app.Keyboard.KeyWasPressed(Key.F2))
				selectBrush(0);
			else if(app.Keyboard.KeyWasPressed(Key.F3))
				selectBrush(1);
			else if(app.Keyboard.KeyWasPressed(Key.F4))
				selectBrush(2);
			else if(app.Keyboard.KeyWasPressed(Key.F5))
				selectBrush(3);
			else if(app.Keyboard.KeyWasPressed(Key.F6))
				selectBrush(4);
			else if(app.Keyboard.KeyWasPressed(Key.F7))
				selectBrush(5);
			else if(app.Keyboard.KeyWasPressed(Key.F8))
				selectBrush(6);
			else if(app.Keyboard.KeyWasPressed(Key.F9))
				selectBrush(7);
			else if(app.Keyboard.KeyWasPressed(Key.F10))
				selectBrush(8);
			else if(app.Keyboard.KeyWasPressed(Key.F1))
				selectBrush(9);

			// Enter re-rolls the random properties of the doodad preview.
			if(doodads.Visible && app.Keyboard.KeyWasPressed(Key.Return))
				onDoodadSelected(null, EventArgs.Empty);
		}

		/// <summary>
		/// Indexes below Count - 2 are layer tabs, then come the doodads and roofs tabs; negative
		/// or larger indexes do nothing.
		/// </summary>
		private void selectTab(int tab)
		{
			if(tab < tabButtons.Count - 2 && tab >= 0)
				onLayerTabClicked(tabButtons[tab], EventArgs.Empty);
			else if(tab == tabButtons.Count - 2)
				onDoodadsTabClicked(tabButtons[tab], EventArgs.Empty);
			else if(tab == tabButtons.Count - 1)
				onRoofsTabClicked(tabButtons[tab], EventArgs.Empty);
		}

		private void selectBrush(int brush)
		{
			if(brush < brushes.Count && brush >= 0)
				brushes[brush].Selected	= true;
		}

		/// <summary>
		/// Moves mapOffset with the keyboard, with the screen edges in fullscreen, and with clicks
		/// or drags on the minimap, then clamps it so the map's edge can come at most to the middle
		/// of the screen.
		/// </summary>
		private void scrollView()
		{
			double dt					= app.Controller.GetDeltaTime(deltaInterval);
			
			// Raising the offset moves the map right or down on screen, which shows more of its
			// left or top.
			if(app.Keyboard.KeyIsDown(Key.A) || app.Keyboard.KeyIsDown(Key.Left))
				mapOffset.X				+= xScrollSpeed * dt;
			if(app.Keyboard.KeyIsDown(Key.D) || app.Keyboard.KeyIsDown(Key.Right))
				mapOffset.X				-= xScrollSpeed * dt;
			if(app.Keyboard.KeyIsDown(Key.W) || app.Keyboard.KeyIsDown(Key.Up))
				mapOffset.Y				+= yScrollSpeed * dt;
			if(app.Keyboard.KeyIsDown(Key.S) || app.Keyboard.KeyIsDown(Key.Down))
				mapOffset.Y				-= yScrollSpeed * dt;

			// Edge scrolling needs the cursor pinned at the first or last pixel, so it only runs
			// when not windowed.
			if(!app.Display.Windowed)
			{
				if(app.Mouse.Location.X <= 0)
					mapOffset.X				+= xScrollSpeed * dt;
				if(app.Mouse.Location.X >= app.Display.ScreenSize.Width - 1)
					mapOffset.X				-= xScrollSpeed * dt;
				if(app.Mouse.Location.Y <= 0)
					mapOffset.Y				+= yScrollSpeed * dt;
				if(app.Mouse.Location.Y >= app.Display.ScreenSize.Height - 1)
					mapOffset.Y				-= yScrollSpeed * dt;
			}
			
			Rect minimapRect			= getMinimapRect();
			Vector mousePos				= app.Mouse.Location;
			
			// A press inside the minimap starts minimap scrolling, and holding the button keeps it
			// going outside the minimap; releasing the button ends it.
			if(minimapRect.Contains(mousePos) || minimapScrolling)
			{
				if(app.Mouse.ButtonWasPressed(MouseButton.Left) || (minimapScrolling && app.Mouse.ButtonIsDown(MouseButton.Left)))
				{
					// Centres the clicked map point on screen. For example, a 128-wide minimap at
					// left 10 clicked at x 74 gives fraction 0.5, and for a 1024-pixel map on an
					// 800-wide screen the offset is -512 + 400 = -112.
					mapOffset.X				= -((double)mousePos.X - minimapRect.Left) / minimapRect.Width * map.PixelSize.X + app.Display.ScreenSize.Width / 2;
					mapOffset.Y				= -((double)mousePos.Y - minimapRect.Top) / minimapRect.Height * map.PixelSize.Y + app.Display.ScreenSize.Height / 2;
					minimapScrolling		= true;
				}
				else
				{
					minimapScrolling		= false;
				}
			}
			else if(!app.Mouse.ButtonIsDown(MouseButton.Left))
			{
				minimapScrolling		= false;
			}

			// For a 1024-pixel map on an 800-wide screen, X stays between -624 and 400.
			mapOffset.X					= Math.Max(mapOffset.X, -map.PixelSize.X + app.Display.ScreenSize.Width / 2);
			mapOffset.X					= Math.Min(mapOffset.X, app.Display.ScreenSize.Width / 2);
			mapOffset.Y					= Math.Max(mapOffset.Y, -map.PixelSize.Y + app.Display.ScreenSize.Height / 2);
			mapOffset.Y					= Math.Min(mapOffset.Y, app.Display.ScreenSize.Height / 2);
		}

		/// <summary>
		/// Returns the index of the visible tile box, which onLayerTabClicked keeps to exactly one
		/// while a layer tab is open; it throws if none is visible.
		/// </summary>
		private int getSelectedLayer()
		{
			for(int i = 0; i < app.Rules.Terrain.Layers.Length; ++i)
				if(tileBoxes[i].Visible)
					return i;
			throw new Exception("No layer selected!");
		}

		/// <summary>
		/// While the left button is held on a layer tab, paints the brush area each frame and
		/// gathers the inverses in curChangeList; on the frame the button comes up it commits them
		/// as one undo entry.
		/// </summary>
		private void editTiles()
		{
			Rect mmRect					= getMinimapRect();

			// Painting waits while either the doodads or roofs list is shown, while Root.Reacted
			// is set, and during minimap scrolling.
			if(!doodads.Visible && !roofs.Visible && app.Mouse.ButtonIsDown(MouseButton.Left) && !Root.Reacted && !minimapScrolling)
			{
				// Undo and redo stay disabled for the whole stroke, since curChangeList is still
				// growing and is not yet on either list.
				undo.Enabled			= false;
				redo.Enabled			= false;
				IntRect brush			= getBrushRect();

				// The brush rect is clamped to the map, so a cursor off the map gives zero area
				// and nothing is painted.
				if(brush.Area > 0)
				{
					int selectedLayer		= getSelectedLayer();
					// Converts the selected item's list position to the rules key of that tile
					// type.
					int selectedTypeIndex	= tileBoxes[selectedLayer].IndexOf(tileBoxes[selectedLayer].SelectedChildren[0]);
					int selectedTypeKey		= app.Rules.Terrain.Layers[selectedLayer].Tiles.KeyOf(selectedTypeIndex);
					GeneralType selectedType = app.Rules.Terrain.Layers[selectedLayer].Tiles[selectedTypeKey];
					
					applyTileEdits(brush, selectedLayer, selectedTypeKey, selectedType);
					
					// With smart editing on, each tile associated with the chosen type is painted
					// over the same brush area on its own layer, looked up by name.
					if(smartTileEditing.Selected)
					{
						foreach(AssociatedTile assTile in selectedType.AssociatedTiles)
						{
							int assocLayer			= assTile.Layer;
							int associatedTypeKey	= app.Rules.Terrain.Layers[assocLayer].Tiles.KeyOf(assTile.Name);
							GeneralType associatedType = app.Rules.Terrain.Layers[assocLayer].Tiles[associatedTypeKey];
							
							applyTileEdits(brush, assocLayer, associatedTypeKey, associatedType);
						}
					}
				}
			}
			else if(!app.Mouse.ButtonIsDown(MouseButton.Left) && app.Mouse.ButtonWasDown(MouseButton.Left))
			{
				if(curChangeList.Count > 0)
				{
					// The list object itself becomes the undo entry, and a fresh list replaces it
					// so later strokes do not change that entry.
					undoList.AddFirst(curChangeList);
					curChangeList		= new List<TileChange>();

					undo.Enabled		= true;
					redoList.Clear();
					redo.Enabled		= false;
					
					// Only this path trims the history; the oldest entries sit at the end of the
					// list.
					while(undoList.Count > maxUndoCount)
						undoList.RemoveLast();
				}
				else
				{
					// An empty stroke changes no history, so the buttons simply return to what the
					// lists allow.
					undo.Enabled		= undoList.Count > 0;
					redo.Enabled		= redoList.Count > 0;
				}
			}
		}

		/// <summary>
		/// Paints one layer in two passes, then fixes the blending around the painted area. Pass
		/// one sets every brush tile of a different general type to the chosen type with situation
		/// 0 and a random variant. Pass two recomputes the situation of each tile in the brush
		/// grown by one tile on every side, clamped to the map. It adds every inverse to
		/// curChangeList.
		/// </summary>
		private void applyTileEdits(IntRect brush, int layer, int selectedTypeKey, GeneralType selectedType)
		{
			// Sized for the grown area of pass two, which is the larger of the two passes.
			List<TileChange> changeList	= new List<TileChange>((brush.Width + 2) * (brush.Height + 2));
			
			for(int y = brush.Top; y < brush.Bottom; ++y)
				for(int x = brush.Left; x < brush.Right; ++x)
					if(selectedTypeKey != map[layer, x, y].TypeKey.GeneralType)
						changeList.Add(new TileChange(layer, x, y, new Terrain.TypeKey(selectedTypeKey, 0, (byte)app.Rand.Int32(0, selectedType.GetUnambiguousTypes(0).Count - 1))));
			
			// Pass one must be written to the map before pass two, because pass two reads the new
			// neighbours.
			curChangeList.AddRange(changeTiles(changeList));
			changeList.Clear();
			// Uses each tile's own current general type, so its neighbours are re-blended as well
			// as the painted tiles.
			for(int y = Math.Max(0, brush.Top - 1); y < Math.Min(map.Height, brush.Bottom + 1); ++y)
				for(int x = Math.Max(0, brush.Left - 1); x < Math.Min(map.Width, brush.Right + 1); ++x)
				{
					int oldSelectedTypeKey	= map[layer, x, y].TypeKey.GeneralType;
					// An 8-bit mask with one bit per neighbour the tile's type blends with: 128
					// for (x-1,y-1), 64 above, 32 for (x+1,y-1), 16 right, 8 for (x+1,y+1), 4
					// below, 2 for (x-1,y+1), 1 left. Neighbours off the map add nothing. For
					// example, blending with only the tiles above and to the right gives 64 + 16 =
					// 80.
					int situation			= 0;
					if(x > 0 && y > 0 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x - 1, y - 1].Type.GeneralType))
						situation			+= 128;
					if(y > 0 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x, y - 1].Type.GeneralType))
						situation			+= 64;
					if(x < map.Width - 1 && y > 0 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x + 1, y - 1].Type.GeneralType))
						situation			+= 32;
					if(x < map.Width - 1 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x + 1, y].Type.GeneralType))
						situation			+= 16;
					if(x < map.Width - 1 && y < map.Height - 1 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x + 1, y + 1].Type.GeneralType))
						situation			+= 8;
					if(y < map.Height - 1 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x, y + 1].Type.GeneralType))
						situation			+= 4;
					if(x > 0 && y < map.Height - 1 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x - 1, y + 1].Type.GeneralType))
						situation			+= 2;
					if(x > 0 &&
					   app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].BlendsWith(
						map[layer, x - 1, y].Type.GeneralType))
						situation			+= 1;
					// Tiles whose mask has not changed keep their current variant; only changed
					// ones get a new random variant for the new situation.
					if(situation != map[layer, x, y].TypeKey.Situation)
					{
						int num				= app.Rand.Int32(0, app.Rules.Terrain.Layers[layer].Tiles[oldSelectedTypeKey].GetUnambiguousTypes(situation).Count - 1);
						changeList.Add(new TileChange(layer, x, y, new Terrain.TypeKey(oldSelectedTypeKey, (byte)situation, (byte)num)));
					}
				}
			curChangeList.AddRange(changeTiles(changeList));
		}
		
		/// <summary>
		/// Writes each change whose key differs from the tile's current key and returns, in the
		/// same order, a change for each write holding the key that tile had before. Applying the
		/// returned list undoes the input, which is how both editing and undo/redo build their
		/// inverses.
		/// </summary>
		private List<TileChange> changeTiles(List<TileChange> changes)
		{
			List<TileChange> changeList	= new List<TileChange>(changes.Count);
			
			foreach(TileChange change in changes)
			{
				Tile tile				= map[change.Layer, change.X, change.Y];
				if(tile.TypeKey != change.Type)
				{
					changeList.Add(new TileChange(change.Layer, change.X, change.Y, tile.TypeKey));
					map.SetTile(change.Layer, change.X, change.Y, change.Type);
				}
			}
			
			// Set even when nothing differed.
			unsaved.Visible				= true;
			
			return						changeList;
		}

		/// <summary>
		/// On a press over the map with a doodad type selected, adds a doodad at the cursor,
		/// optionally snapped to a half-tile grid, records its undo, and re-rolls the preview
		/// properties.
		/// </summary>
		private void placeDoodads()
		{
			Rect mmRect					= getMinimapRect();
			
			if(doodads.Visible && doodads.IndexOf(doodads.SelectedChildren[0]) > 0
			   && app.Mouse.ButtonWasPressed(MouseButton.Left)
			   && !Root.Reacted && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					Vector position;
					if(snapToGrid.Selected)
					{
						// Rounds down to half-tile steps. With 32-pixel tiles the step is 16, so x
						// 70 becomes (int)(70 / 16) * 16 = 64.
						position.X			= (int)(mapCursorLoc.X / (app.Rules.Terrain.TileSize.X / 2)) * (app.Rules.Terrain.TileSize.X / 2);
						position.Y			= (int)(mapCursorLoc.Y / (app.Rules.Terrain.TileSize.Y / 2)) * (app.Rules.Terrain.TileSize.Y / 2);
					}
					else
					{
						position			= mapCursorLoc;
					}
					// Subtracts 1 for the eraser entry at index 0 before mapping the list position
					// to a rules key.
					int index					= app.Rules.Doodads.KeyOf(doodads.IndexOf(doodads.SelectedChildren[0]) - 1);
					DoodadRules rules			= app.Rules.Doodads[index];
					
					MapDoodad doodad			= new MapDoodad(position,
																index,
																doodadSpriteIndex,
																doodadScale,
																doodadOrientation);
					
					map.AddDoodad(doodad);
					// The undo entry names the last index of map.Doodads after the add.
					undoList.AddFirst(new LinkedListNode<object>(new DoodadRemove(map.Doodads.Count - 1)));
					
					undo.Enabled				= true;
					redoList.Clear();
					redo.Enabled				= false;
					
					unsaved.Visible				= true;
					
					// Gives the next preview new random values, so consecutive placements of the
					// same type vary.
					randomizeDoodadProperties(rules);
				}
			}
		}

		private void randomizeDoodadProperties(DoodadRules rules)
		{
			doodadOrientation				= rules.GetRandomOrientation(app.Rand);
			doodadSpriteIndex				= rules.GetRandomSpriteIndex(app.Rand);
			doodadScale						= rules.GetRandomScale(app.Rand);
		}

		/// <summary>
		/// With the eraser entry selected, a press removes the first doodad whose radius covers the
		/// cursor and records a DoodadAdd holding it.
		/// </summary>
		private void eraseDoodads()
		{
			Rect mmRect					= getMinimapRect();

			if(doodads.Visible && doodads.IndexOf(doodads.SelectedChildren[0]) == 0
			   && app.Mouse.ButtonWasPressed(MouseButton.Left)
			   && !Root.Reacted && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					int doodadIndex				= findDoodadUnderCursor();
					if(doodadIndex != -1)
					{
						// The doodad is captured before RemoveDoodadAt so undo can insert the same
						// object back at its old index.
						undoList.AddFirst(new LinkedListNode<object>(new DoodadAdd(doodadIndex, map.Doodads[doodadIndex])));

						undo.Enabled			= true;
						redoList.Clear();
						redo.Enabled			= false;

						map.RemoveDoodadAt(doodadIndex);
						unsaved.Visible			= true;
					}
				}
			}
		}

		/// <summary>
		/// Roof version of eraseDoodads: removes the first roof whose rectangle contains the
		/// cursor.
		/// </summary>
		private void eraseRoofs()
		{
			Rect mmRect					= getMinimapRect();

			if(roofs.Visible && roofs.IndexOf(roofs.SelectedChildren[0]) == 0
			   && app.Mouse.ButtonWasPressed(MouseButton.Left)
			   && !Root.Reacted && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					int roofIndex				= findRoofUnderCursor();
					if(roofIndex != -1)
					{
						undoList.AddFirst(new LinkedListNode<object>(new RoofAdd(roofIndex, map.Roofs[roofIndex])));

						undo.Enabled			= true;
						redoList.Clear();
						redo.Enabled			= false;

						map.RemoveRoofAt(roofIndex);
						unsaved.Visible			= true;
					}
				}
			}
		}

		/// <summary>
		/// Drives the roof drag: a press anchors roofRect at the snapped cursor, holding updates
		/// its size, and release adds a roof if both sides are at least 16 pixels, regularized so a
		/// drag up or left works. Any other state with the button up resets roofRect.
		/// </summary>
		private void placeRoofs()
		{
			Rect mmRect					= getMinimapRect();
			Vector snappedMapCursorLoc;
			if(snapToGrid.Selected)
			{
				snappedMapCursorLoc.X			= (int)(mapCursorLoc.X / (app.Rules.Terrain.TileSize.X / 2)) * (app.Rules.Terrain.TileSize.X / 2);
				snappedMapCursorLoc.Y			= (int)(mapCursorLoc.Y / (app.Rules.Terrain.TileSize.Y / 2)) * (app.Rules.Terrain.TileSize.Y / 2);
			}
			else
			{
				snappedMapCursorLoc				= mapCursorLoc;
			}
			// One pixel larger than the map on the right and bottom, so a cursor snapped onto the
			// far edge still counts as inside.
			Rect mapBounds					= new Rect(map.BoundingRect.X, map.BoundingRect.Y, map.BoundingRect.Width + 1, map.BoundingRect.Height + 1);
			
			if(roofs.Visible && roofs.IndexOf(roofs.SelectedChildren[0]) > 0
			   && !Root.Reacted && !minimapScrolling
			   && mapBounds.Contains(snappedMapCursorLoc))
			{
				int typeIndex					= roofs.IndexOf(roofs.SelectedChildren[0]) - 1;
				int key							= app.Rules.Roofs.KeyOf(typeIndex);
				RoofRules rules					= app.Rules.Roofs[key];
				
				if(app.Mouse.ButtonWasPressed(MouseButton.Left))
				{
					// Zero size at the anchor; the drag below gives it width and height.
					roofRect				= new Rect(snappedMapCursorLoc, Vector.Zero);
				}
				else if(app.Mouse.ButtonIsDown(MouseButton.Left))
				{
					// The size may be negative when dragging up or left.
					Vector size				= snappedMapCursorLoc - roofRect.TopLeft;
					roofRect.Size			= size;
				}
				else if(app.Mouse.ButtonWasReleased(MouseButton.Left) && Math.Abs(roofRect.Width) >= 16 && Math.Abs(roofRect.Height) >= 16)
				{
					MapRoof roof			= new MapRoof(roofRect.Regularize(),
														  key);
					
					map.AddRoof(roof);
					// The undo entry names the last index of map.Roofs after the add.
					undoList.AddFirst(new LinkedListNode<object>(new RoofRemove(map.Roofs.Count - 1)));

					undo.Enabled			= true;
					redoList.Clear();
					redo.Enabled			= false;
					
					unsaved.Visible			= true;
				}
			}
			else if(!app.Mouse.ButtonIsDown(MouseButton.Left))
			{
				// Leaving the roofs tab or the map drops any rectangle in progress once the button is up.
				roofRect					= Rect.Zero;
			}
		}

		/// <summary>
		/// Draws terrain and overlays under the view transform, then the minimap in screen space,
		/// then the gui on top through the base class.
		/// </summary>
		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			if(map == null)
				return;
			
			app.Display.Clear((IntColor)app.Rules.General.BackgroundColor, 1, 0);
			
			using(app.Display.PushState())
			{
				app.Display.State.WorldTransform	= Halfling.Geometry.Dim3.Matrix.Identity;
				// The map is shifted by mapOffset through the view matrix, so sprites and cursor
				// tests all work in map pixels.
				app.Display.State.ViewTransform		= Halfling.Geometry.Dim3.Matrix.Translation((Halfling.Geometry.Dim3.Vector)(Vector)(System.Drawing.Point)mapOffset);
				app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;

				// Must run after the view transform is set so the mouse maps into map pixels; the
				// Input tools rely on this value.
				mapCursorLoc						= (Vector)app.Display.UntransformVector((Halfling.Geometry.Dim3.Vector)(Vector)app.Mouse.Location);

				Rect gameScreenRect					= app.Display.GetCurrentViewRect();
			
				// Order sets layering: terrain, placed roofs, roof drag preview, placed doodads,
				// then the doodad placement preview.
				map.AddSprites(spriteRenderer, gameScreenRect);
				addRoofSprites(gameScreenRect);
				addRoofRectSprites();
				addDoodadSprites(gameScreenRect);
				addSelectedDoodadSprites();

				spriteRenderer.RenderAndClear();

				// The crosshair and the outline helpers draw straight to the display after the
				// sprite batch, so they appear above all map sprites.
				if(crosshairVisible)
				{
					app.Display.State.SetTo(crosshair);
					Quad quad						= new Quad(crosshairRect, System.Drawing.Color.White, crosshair.Source, crosshair.Source2);
					app.Display.Draw(ref quad);
				}
				
				drawBrushRect();

				drawRoofEraser();
				drawDoodadEraser();
			}

			// Runs after the pushed state is popped, so the view translation does not move the
			// minimap.
			drawMinimap();
			
			base.Draw(con, drawParent);
		}

		/// <summary>
		/// Queues only the doodads that map.FindDoodadsOnScreen returns for the visible rect,
		/// passing the clock time for animation.
		/// </summary>
		private void addDoodadSprites(Rect gameScreenRect)
		{
			DoodadRules doodadRules;
			
			foreach(MapDoodad doodad in map.FindDoodadsOnScreen(gameScreenRect))
			{
				doodadRules								= app.Rules.Doodads[doodad.Key];
				
				DoodadRenderer.AddSprites(app,
					spriteRenderer,
					doodadRules,
					doodad.Location,
					doodad.Orientation,
					doodad.AnimationIndex,
					doodad.Scale,
					app.Clock.Time);
			}
		}

		/// <summary>
		/// Roofs get 255 while the roofs tab is open and 50 otherwise, so they stay faint during
		/// terrain and doodad editing.
		/// </summary>
		private void addRoofSprites(Rect gameScreenRect)
		{
			RoofRules roofRules;
			foreach(MapRoof roof in map.FindRoofsOnScreen(gameScreenRect))
			{
				roofRules						= app.Rules.Roofs[roof.Key];
				
				RoofRenderer.AddSprites(spriteRenderer,
					roofRules,
					roof.Position,
					roofs.Visible ? (byte)255 : (byte)50);
			}
		}

		/// <summary>
		/// Shows the doodad that a click would place, using the same snapping and random properties
		/// as placeDoodads. It is hidden over the minimap and whenever another state, such as a
		/// dialog, is on top.
		/// </summary>
		private void addSelectedDoodadSprites()
		{
			Rect minimapRect				= getMinimapRect();
			if(doodads.Visible && doodads.IndexOf(doodads.SelectedChildren[0]) > 0
			   && app.Controller.PeekState() == this
			   && !Root.Reacted && !minimapRect.Contains(app.Mouse.Location) && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					Vector position;
					if(snapToGrid.Selected)
					{
						position.X			= (int)(mapCursorLoc.X / (app.Rules.Terrain.TileSize.X / 2)) * (app.Rules.Terrain.TileSize.X / 2);
						position.Y			= (int)(mapCursorLoc.Y / (app.Rules.Terrain.TileSize.Y / 2)) * (app.Rules.Terrain.TileSize.Y / 2);
					}
					else
					{
						position			= mapCursorLoc;
					}
					int index					= app.Rules.Doodads.KeyOf(doodads.IndexOf(doodads.SelectedChildren[0]) - 1);
					DoodadRules rules			= app.Rules.Doodads[index];
					
					DoodadRenderer.AddSprites(app,
						spriteRenderer,
						rules,
						position,
						doodadOrientation,
						doodadSpriteIndex,
						doodadScale,
						app.Clock.Time);
				}
			}
		}

		/// <summary>
		/// Positions the crosshair at the snapped cursor when the roofs tab has a roof type
		/// selected, and queues the dragged roof while the button is held. crosshairVisible is
		/// reset first so it stays off in any frame where the test fails.
		/// </summary>
		private void addRoofRectSprites()
		{
			crosshairVisible				= false;
			Vector snappedMapCursorLoc;
			if(snapToGrid.Selected)
			{
				snappedMapCursorLoc.X			= (int)(mapCursorLoc.X / (app.Rules.Terrain.TileSize.X / 2)) * (app.Rules.Terrain.TileSize.X / 2);
				snappedMapCursorLoc.Y			= (int)(mapCursorLoc.Y / (app.Rules.Terrain.TileSize.Y / 2)) * (app.Rules.Terrain.TileSize.Y / 2);
			}
			else
			{
				snappedMapCursorLoc				= mapCursorLoc;
			}
			Rect mapBounds					= new Rect(map.BoundingRect.X, map.BoundingRect.Y, map.BoundingRect.Width + 1, map.BoundingRect.Height + 1);
			Rect minimapRect				= getMinimapRect();
			
			if(roofs.Visible && roofs.IndexOf(roofs.SelectedChildren[0]) > 0
			   && app.Controller.PeekState() == this
			   && !Root.Reacted && !minimapRect.Contains(app.Mouse.Location) && !minimapScrolling
			   && mapBounds.Contains(snappedMapCursorLoc))
			{
				Rect destRect				= new Rect();
				destRect.Size				= crosshair.Size;
				destRect.Center				= snappedMapCursorLoc;

				// The crosshair is drawn in Draw after the collected sprites are rendered.
				crosshairRect				= destRect;
				crosshairVisible			= true;

				if(app.Mouse.ButtonIsDown(MouseButton.Left))
				{
					int typeIndex				= roofs.IndexOf(roofs.SelectedChildren[0]) - 1;
					int key						= app.Rules.Roofs.KeyOf(typeIndex);
					RoofRules rules				= app.Rules.Roofs[key];
					
					// The preview uses the regularized roofRect so a drag up or left still draws
					// right.
					RoofRenderer.AddSprites(spriteRenderer,
						rules,
						roofRect.Regularize(),
						255);
				}
			}
		}

		/// <summary>
		/// Outlines the brush area in white with four line segments, in map pixels, while a layer
		/// tab is open.
		/// </summary>
		private void drawBrushRect()
		{
			Rect minimapRect				= getMinimapRect();
			
			if(doodads.Visible == false && roofs.Visible == false && app.Controller.PeekState() == this
			   && !Root.Reacted && !minimapRect.Contains(app.Mouse.Location) && !minimapScrolling)
			{
				Rect brushRect				= getBrushDrawRect();

				// An empty rect, such as when the cursor is off the map, draws nothing.
				if(brushRect.IsPositive)
				{
					app.Display.State.SetTo(null as Sprite);
					Seg line;
					line		= new Seg(new Vert(brushRect.TopLeft, System.Drawing.Color.White, Vector.Zero), new Vert(brushRect.TopRight, System.Drawing.Color.White, Vector.Zero));
					app.Display.Draw(ref line);
					line		= new Seg(new Vert(brushRect.TopLeft, System.Drawing.Color.White, Vector.Zero), new Vert(brushRect.BottomLeft, System.Drawing.Color.White, Vector.Zero));
					app.Display.Draw(ref line);
					line		= new Seg(new Vert(brushRect.TopRight, System.Drawing.Color.White, Vector.Zero), new Vert(brushRect.BottomRight, System.Drawing.Color.White, Vector.Zero));
					app.Display.Draw(ref line);
					line		= new Seg(new Vert(brushRect.BottomLeft, System.Drawing.Color.White, Vector.Zero), new Vert(brushRect.BottomRight, System.Drawing.Color.White, Vector.Zero));
					app.Display.Draw(ref line);
				}
			}
		}

		/// <summary>
		/// On the doodad eraser, marks the doodad a click would remove with eraseHoverSprite,
		/// centred on its location.
		/// </summary>
		private void drawDoodadEraser()
		{
			Rect minimapRect				= getMinimapRect();

			if(doodads.Visible && doodads.SelectedChildren.Count > 0 && doodads.IndexOf(doodads.SelectedChildren[0]) == 0
			   && app.Controller.PeekState() == this
			   && !Root.Reacted && !minimapRect.Contains(app.Mouse.Location) && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					int doodadIndex				= findDoodadUnderCursor();
					if(doodadIndex != -1)
					{
						Rect destRect			= new Rect();
						destRect.Size			= eraseHoverSprite.Size;
						destRect.Center			= map.Doodads[doodadIndex].Location;

						app.Display.State.SetTo(eraseHoverSprite);
						Quad quad				= new Quad(destRect, eraseHoverSprite.Color, eraseHoverSprite.Source, eraseHoverSprite.Source2);
						app.Display.Draw(ref quad);
					}
				}
			}
		}

		/// <summary>
		/// On the roof eraser, outlines in red the roof a click would remove and crosses it with
		/// both diagonals.
		/// </summary>
		private void drawRoofEraser()
		{
			Rect minimapRect				= getMinimapRect();

			if(roofs.Visible && roofs.SelectedChildren.Count > 0 && roofs.IndexOf(roofs.SelectedChildren[0]) == 0
			   && app.Controller.PeekState() == this
			   && !Root.Reacted && !minimapRect.Contains(app.Mouse.Location) && !minimapScrolling)
			{
				if(map.BoundingRect.Contains(mapCursorLoc))
				{
					int roofIndex			= findRoofUnderCursor();
					if(roofIndex != -1)
					{
						MapRoof roof			= map.Roofs[roofIndex];

						app.Display.State.SetTo(null as Sprite);
						Seg line				= new Seg(roof.Position.TopSegment, 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
						line					= new Seg(roof.Position.LeftSegment, 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
						line					= new Seg(roof.Position.RightSegment, 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
						line					= new Seg(roof.Position.BottomSegment, 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
						line					= new Seg(new Segment(roof.Position.TopLeft, roof.Position.BottomRight), 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
						line					= new Seg(new Segment(roof.Position.TopRight, roof.Position.BottomLeft), 0, System.Drawing.Color.Red, Segment.Zero);
						app.Display.Draw(ref line);
					}
				}
			}
		}

		/// <summary>
		/// Fits the minimap texture into a square of side Minimap.Size, keeping its aspect, at the
		/// bottom-left corner inset by minimapPadding. For example, a 64 by 32 texture with size
		/// 128 gives 128 by 64; on a 600-pixel-high screen with padding 10, the top is 526.
		/// </summary>
		private Rect getMinimapRect()
		{
			double width, height;
			Halfling.Graphics.Texture tex	= map.MinimapTexture;
			double aspect					= (double)tex.SourceSize.Width / tex.SourceSize.Height;
			if(aspect > 1)
			{
				width						= app.Rules.Minimap.Size;
				height						= app.Rules.Minimap.Size / aspect;
			}
			else
			{
				width						= app.Rules.Minimap.Size * aspect;
				height						= app.Rules.Minimap.Size;
			}
			return new Rect(minimapPadding.X,
							app.Display.ScreenSize.Height - height - minimapPadding.Y,
							width,
							height);
		}

		/// <summary>
		/// Draws the minimap texture, then a rectangle on top showing which part of the map fills
		/// the screen. Display state is pushed and popped around the drawing.
		/// </summary>
		private void drawMinimap()
		{
			Texture tex						= map.MinimapTexture;

			app.Display.PushState();
			app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
			Rect destRect					= getMinimapRect();
			app.Display.State.SetTo(tex);
			Quad quad						= new Quad(destRect,
													   0,
													   0, 0,
													   0,
													   new Vector(.5, .5),
													   app.Rules.Minimap.Color,
													   tex.SourceRect);
			app.Display.Draw(ref quad);

			// Maps mapOffset back onto the minimap. With a 1024-pixel map, a 128-wide minimap at
			// left 10 and offset -112, the left edge is 112 / 1024 * 128 + 10 = 24 and the width
			// for an 800-wide screen is 100.
			Rect screenRect					= new Rect(-mapOffset.X / map.PixelSize.X * destRect.Width + destRect.Left,
													   -mapOffset.Y / map.PixelSize.Y * destRect.Height + destRect.Top,
													   app.Display.ScreenSize.Width / map.PixelSize.X * destRect.Width,
													   app.Display.ScreenSize.Height / map.PixelSize.Y * destRect.Height);
			app.Display.State.SetTo(minimapScreenSprite);
			quad							= new Quad(screenRect, 0, 0, 0, 0, new Vector (.5, .5), minimapScreenSprite.Color, minimapScreenSprite.Source, minimapScreenSprite.Source2);
			app.Display.Draw(ref quad);
			
			app.Display.PopState();
		}

		/// <summary>
		/// Converts the brush rect from tiles to pixels by scaling each axis by the tile size.
		/// </summary>
		private Rect getBrushDrawRect()
		{
			Rect drawRect					= getBrushRect();
			drawRect.X						*= app.Rules.Terrain.TileSize.X;
			drawRect.Width					*= app.Rules.Terrain.TileSize.X;
			drawRect.Y						*= app.Rules.Terrain.TileSize.Y;
			drawRect.Height					*= app.Rules.Terrain.TileSize.Y;
			return							drawRect;
		}

		/// <summary>
		/// Places a brushSize square on the tile under the cursor and clamps every edge into the
		/// map. Cursor tile (10,5) with size 3 gives X 9 and Y 4, covering columns 9 to 11. With an
		/// even size such as 4, X is 8 and the cursor sits right of centre. A cursor off the map
		/// can leave zero area.
		/// </summary>
		private IntRect getBrushRect()
		{
			// The cast truncates, so with 32-pixel tiles the pixel x 330 falls in tile 10.
			int mouseXTileLoc				= (int)(mapCursorLoc.X / app.Rules.Terrain.TileSize.X);
			int mouseYTileLoc				= (int)(mapCursorLoc.Y / app.Rules.Terrain.TileSize.Y);
			int brushSize					= getBrushSize();
			IntRect brushRect				= new IntRect();
			brushRect.X						= mouseXTileLoc - brushSize / 2;
			brushRect.Y						= mouseYTileLoc - brushSize / 2;
			brushRect.Width					= brushSize;
			brushRect.Height				= brushSize;
			
			if(brushRect.Left < 0)
				brushRect.Left				= 0;
			else if(brushRect.Left > map.Width)
				brushRect.Left				= map.Width;

			if(brushRect.Right < 0)
				brushRect.Right				= 0;
			else if(brushRect.Right > map.Width)
				brushRect.Right				= map.Width;

			if(brushRect.Top < 0)
				brushRect.Top				= 0;
			else if(brushRect.Top > map.Height)
				brushRect.Top				= map.Height;

			if(brushRect.Bottom < 0)
				brushRect.Bottom			= 0;
			else if(brushRect.Bottom > map.Height)
				brushRect.Bottom			= map.Height;
			
			return							brushRect;
		}

		/// <summary>
		/// The list position plus 1 is the side length, matching the order the constructor built.
		/// </summary>
		private int getBrushSize()
		{
			return							brushes.IndexOf(brushes.SelectedChildren[0]) + 1;
		}

		/// <summary>
		/// Linear search in list order; returns the first doodad within its rules' Radius of the
		/// cursor, or -1.
		/// </summary>
		private int findDoodadUnderCursor()
		{
			for(int i = 0; i < map.Doodads.Count; ++i)
			{
				MapDoodad doodad			= map.Doodads[i];
				DoodadRules rules			= app.Rules.Doodads[doodad.Key];
				if(doodad.Location.DistanceSquaredTo(mapCursorLoc) <= rules.Radius * rules.Radius)
					return				i;
			}
			return							-1;
		}

		/// <summary>
		/// Linear search in list order; returns the first roof whose rectangle contains the cursor,
		/// or -1.
		/// </summary>
		private int findRoofUnderCursor()
		{
			for(int i = 0; i < map.Roofs.Count; ++i)
			{
				MapRoof roof				= map.Roofs[i];
				if(roof.Position.Contains(mapCursorLoc))
					return				i;
			}
			return							-1;
		}

		/// <summary>
		/// Centres the map on screen: an 800-wide screen and a 1024-pixel map give X = 400 - 512 =
		/// -112.
		/// </summary>
		private void setInitOffset()
		{
			mapOffset.X = app.Display.ScreenSize.Width / 2 - (double)map.PixelSize.X / 2;
			mapOffset.Y = app.Display.ScreenSize.Height / 2 - (double)map.PixelSize.Y / 2;
		}

		/// <summary>
		/// Used as the save dialog's callback; a successful save hides the unsaved marker.
		/// </summary>
		private void save(AbsolutePath file)
		{
			map.Save(file);
			unsaved.Visible = false;
		}

		/// <summary>
		/// Used by the save dialog to validate the current map against the game mode at the given
		/// index, filling errors.
		/// </summary>
		private bool checkMap(int gameMode, IList<string> errors)
		{
			return ModeLoader.CheckMap(app.Assets.Modes[gameMode], map, errors, app.Serializer);
		}

		/// <summary>
		/// Used as the load dialog's callback: replaces the map and recentres the view. The undo
		/// history is cleared because its indexes and tiles refer to the old map.
		/// </summary>
		private void load(AbsolutePath file)
		{
			map.Dispose();
			map							= Map.Load(app, file);
			setInitOffset();
			resetUndoRedo();
			unsaved.Visible				= false;
		}

		/// <summary>
		/// Builds a new map of the given size and becomes the new-map dialog's callback. For each
		/// layer, Map.Create receives the keys of every situation-0 variant of that layer's first
		/// tile type. The old map is disposed, and the view and history are reset.
		/// </summary>
		private void create(System.Drawing.Size size)
		{
			Terrain.TypeKey[][] layers	= new Terrain.TypeKey[app.Rules.Terrain.Layers.Length][];
			for(int layer = 0; layer < layers.Length; ++layer)
			{
				IList<Terrain.UnambiguousType <GeneralType>> genTypes = app.Rules.Terrain.Layers[layer].Tiles[app.Rules.Terrain.Layers[layer].Tiles.KeyOf(0)].GetUnambiguousTypes(0);
				layers[layer]				= new Terrain.TypeKey[genTypes.Count];
				for(int tile = 0; tile < genTypes.Count; ++tile)
				{
					layers[layer][tile]		= app.Rules.Terrain.Layers[layer].Tiles.KeyOf(genTypes[tile]);
				}
			}
			
			if(map != null)
				map.Dispose();
			map								= Map.Create(app, size.Width, size.Height, layers, new MapDoodad[0], new MapRoof[0]);
			setInitOffset();
			resetUndoRedo();
			unsaved.Visible					= false;
		}

		/// <summary>
		/// Empties both lists and the pending stroke and disables both buttons.
		/// </summary>
		private void resetUndoRedo()
		{
			undoList.Clear();
			redoList.Clear();
			curChangeList.Clear();
			undo.Enabled					= false;
			redo.Enabled					= false;
		}

		private void onUndoClicked(object sender, EventArgs e)
		{
			doUndoRedo(undoList, redoList, undo, redo);
		}

		private void onRedoClicked(object sender, EventArgs e)
		{
			doUndoRedo(redoList, undoList, redo, undo);
		}

		/// <summary>
		/// Applies the newest source command, pushes its inverse onto dest and updates the buttons;
		/// undo and redo differ only in which list is the source. Doodad and roof entries rely on
		/// indexes, so entries must be replayed in stack order.
		/// </summary>
		private void doUndoRedo(LinkedList<object> source, LinkedList<object> dest, Button sourceButton, Button destButton)
		{
			object commandObj				= source.First.Value;

			if(commandObj is List<TileChange>)
			{
				List<TileChange> command	= (List<TileChange>)commandObj;
				source.RemoveFirst();
				// A stroke can change one tile more than once, and each entry holds the key before
				// that change, so replaying newest-first restores the earliest key. The returned
				// inverse comes out in reverse and is reversed again on the next replay.
				command.Reverse();
				dest.AddFirst(changeTiles(command));
			}
			else if(commandObj is DoodadAdd)
			{
				DoodadAdd command			= (DoodadAdd)commandObj;
				source.RemoveFirst();
				dest.AddFirst(new DoodadRemove(command.Index));
				// DoodadAdd re-inserts the doodad at its old index and leaves a DoodadRemove for
				// that index on the other list.
				map.InsertDoodad(command.Index, command.Doodad);
			}
			else if(commandObj is DoodadRemove)
			{
				DoodadRemove command		= (DoodadRemove)commandObj;
				source.RemoveFirst();
				// The doodad is captured before removal so the opposite list can restore it.
				dest.AddFirst(new DoodadAdd(command.Index, map.Doodads[command.Index]));
				map.RemoveDoodadAt(command.Index);
			}
			else if(commandObj is RoofAdd)
			{
				RoofAdd command				= (RoofAdd)commandObj;
				source.RemoveFirst();
				dest.AddFirst(new RoofRemove(command.Index));
				map.InsertRoof(command.Index, command.Roof);
			}
			else if(commandObj is RoofRemove)
			{
				RoofRemove command		= (RoofRemove)commandObj;
				source.RemoveFirst();
				dest.AddFirst(new RoofAdd(command.Index, map.Roofs[command.Index]));
				map.RemoveRoofAt(command.Index);
			}
			else
			{
				throw new InvalidOperationException("Unknown undo/redo command.");
			}
			
			// The other list just gained an entry; the source button turns off once its list is
			// empty.
			destButton.Enabled				= true;
			if(source.Count == 0)
				sourceButton.Enabled		= false;
		}

		/// <summary>
		/// Hands the dialog the save and check callbacks, then pushes it over the editor.
		/// </summary>
		private void onSaveClicked(object sender, EventArgs e)
		{
			app.Assets.SaveMapDialog.Callback = save;
			app.Assets.SaveMapDialog.CheckMapCallback = checkMap;
			app.Controller.PushState(app.Assets.SaveMapDialog);
		}

		/// <summary>
		/// With unsaved changes, the confirm dialog decides whether to continue to the load dialog;
		/// otherwise it continues at once.
		/// </summary>
		private void onLoadClicked(object sender, EventArgs e)
		{
			if(unsaved.Visible)
			{
				app.Assets.UnsavedMapChangesDialog.Callback = onLoadContinueChosen;
				app.Controller.PushState(app.Assets.UnsavedMapChangesDialog);
			}
			else
				onLoadContinueChosen(true);
		}

		private void onLoadContinueChosen(bool yesClicked)
		{
			if(yesClicked)
			{
				app.Assets.LoadMapDialog.Callback = load;
				app.Controller.PushState(app.Assets.LoadMapDialog);
			}
		}

		/// <summary>
		/// Same confirm flow as load, ending at the new-map dialog whose callback is create.
		/// </summary>
		private void onNewClicked(object sender, EventArgs e)
		{
			if(unsaved.Visible)
			{
				app.Assets.UnsavedMapChangesDialog.Callback = onNewContinueChosen;
				app.Controller.PushState(app.Assets.UnsavedMapChangesDialog);
			}
			else
				onNewContinueChosen(true);
		}

		private void onNewContinueChosen(bool yesClicked)
		{
			if(yesClicked)
			{
				app.Assets.NewMapDialog.Callback = create;
				app.Controller.PushState(app.Assets.NewMapDialog);
			}
		}

		private void onOptionsClicked(object sender, EventArgs e)
		{
			app.Controller.PushState(app.Assets.OptionsDialog);
		}

		/// <summary>
		/// Same confirm flow, ending by replacing the state with the main menu.
		/// </summary>
		private void onExitClicked(object sender, EventArgs e)
		{
			if(unsaved.Visible)
			{
				app.Assets.UnsavedMapChangesDialog.Callback = onExitContinueChosen;
				app.Controller.PushState(app.Assets.UnsavedMapChangesDialog);
			}
			else
				onExitContinueChosen(true);
		}

		private void onExitContinueChosen(bool yesClicked)
		{
			if(yesClicked)
				app.Controller.SetState(app.Assets.MainMenu);
		}

		private void onTileSelected(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Re-rolls the preview properties when a doodad type rather than the eraser is selected;
		/// Enter also calls this with a null sender.
		/// </summary>
		private void onDoodadSelected(object sender, EventArgs e)
		{
			if(doodads[0].Selected == false)
			{
				int key						= app.Rules.Doodads.KeyOf(doodads.IndexOf(doodads.SelectedChildren[0]) - 1);
				DoodadRules rules			= app.Rules.Doodads[key];
				randomizeDoodadProperties(rules);
			}
		}

		/// <summary>
		/// Shows the brush and layer lists and the tile box of the clicked tab, hiding the rest.
		/// The clicked tab is disabled, which marks it as the current tab.
		/// </summary>
		private void onLayerTabClicked(object sender, EventArgs e)
		{
			brushes.Visible				= true;
			layers.Visible				= true;
			doodads.Visible				= false;
			roofs.Visible				= false;

			for(int i = 0; i < app.Rules.Terrain.Layers.Length; ++i)
			{
				// Compares the sender to each layer tab, so the sender must be one of tabButtons.
				tabButtons[i].Enabled	= sender != tabButtons[i];
				tileBoxes[i].Visible	= sender == tabButtons[i];
			}
			tabButtons[tabButtons.Count - 2].Enabled = true;
			tabButtons[tabButtons.Count - 1].Enabled = true;
		}

		/// <summary>
		/// Shows only the doodad list; every tab is enabled except the doodads tab.
		/// </summary>
		private void onDoodadsTabClicked(object sender, EventArgs e)
		{
			brushes.Visible				= false;
			layers.Visible				= false;
			doodads.Visible				= true;
			roofs.Visible				= false;

			for(int i = 0; i < tabButtons.Count - 1; ++i)
				tabButtons[i].Enabled	= true;
			tabButtons[tabButtons.Count - 2].Enabled = false;
			tabButtons[tabButtons.Count - 1].Enabled = true;
		}

		/// <summary>
		/// Shows only the roof list; every tab is enabled except the roofs tab.
		/// </summary>
		private void onRoofsTabClicked(object sender, EventArgs e)
		{
			brushes.Visible				= false;
			layers.Visible				= false;
			doodads.Visible				= false;
			roofs.Visible				= true;

			for(int i = 0; i < tabButtons.Count - 1; ++i)
				tabButtons[i].Enabled	= true;
			tabButtons[tabButtons.Count - 2].Enabled = true;
			tabButtons[tabButtons.Count - 1].Enabled = false;
		}
	}
}
