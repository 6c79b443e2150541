/*
 * Client side of the roof manager. The factory overrides make roofs and groups ClientRoof and
 * ClientRoofGroup, which is what the casts in Roofs, Groups and GetRoofGroup depend on. Update
 * forwards each frame to every group. AddSprites sends the screen rect only to groups whose bounds
 * meet it. The manager also owns the line-of-sight circle texture that the groups use as a
 * stencil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace TankyTank.Game.Roofs
{
    class ClientRoofManager : RoofManager
    {
        ClientGame game;
        /// <summary>
        /// Static, so one texture is shared by every manager. It is built once and kept even if a
        /// later game's InvShadowRadius differs.
        /// </summary>
        static Texture losCircleTex;

        public ClientRoofManager(ClientGame game, IEnumerable<Maps.MapRoof> initRoofs)
            : base(game)
        {
            this.game = game;
            init(initRoofs);
            createLosCircleTexture();
        }

        public void Update()
        {
            foreach (ClientRoofGroup group in Groups)
                group.Update();
        }

        public void AddSprites()
        {
            Rect displayRect = game.GameScreenRect;
            foreach (ClientRoofGroup group in groupTree.FindIntersectsWith(displayRect).Select(geo => geo.Object))
                group.AddSprites(displayRect);
        }

        public new ClientRoofGroup GetRoofGroup(Vector point)
        {
            return (ClientRoofGroup)base.GetRoofGroup(point);
        }

        public IEnumerable<ClientRoof> GetRoofs(Vector point)
        {
            ClientRoofGroup group = GetRoofGroup(point);
            // A point outside every group gives an empty sequence instead of null.
            return group != null ? group.GetRoofs(point) : Halfling.Collections.EmptyEnumerable<ClientRoof>.Instance;
        }

        public IEnumerable<ClientRoof> Roofs
        {
            get
            {
                foreach (ClientRoof roof in (base.Roofs)) yield return roof;
            }
        }

        public IEnumerable<ClientRoofGroup> Groups
        {
            get
            {
                foreach (ClientRoofGroup group in (base.Groups)) yield return group;
            }
        }

        public Texture LosCircleTexture
        {
            get { return losCircleTex; }
        }

        void createLosCircleTexture()
        {
            if (losCircleTex == null)
            {
                // The texture is 2·rad square with the circle centred at (rad, rad). For rad 3 it
                // is 6×6, and pixels the circle contains are opaque white while the rest are fully
                // transparent.
                int rad = game.Rules.General.InvShadowRadius;
                System.Drawing.Size size = new System.Drawing.Size(rad * 2, rad * 2);
                losCircleTex = game.App.Display.CreateTexture(size);
                var circle = new Circle(rad, rad, rad);
                IntColor one = new IntColor(255, 255, 255, 255), zero = new IntColor(0, 0, 0, 0);
                for (int y = 0; y < size.Height; y++)
                {
                    for (int x = 0; x < size.Width; x++)
                    {
                        Vector v = new Vector(x, y);
                        if (circle.Contains(v))
                            losCircleTex[x, y] = one;
                        else
                            losCircleTex[x, y] = zero;
                    }
                }
            }
        }

        protected override Roof makeRoof(Maps.MapRoof mr)
        {
            return new ClientRoof(game, mr);
        }

        protected override RoofGroup makeGroup(Roof roof)
        {
            return new ClientRoofGroup(game, (ClientRoof)roof);
        }
    }
}
