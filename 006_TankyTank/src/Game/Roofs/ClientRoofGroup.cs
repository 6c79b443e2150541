/*
 * Draws one group of roofs on the client and fades the whole group out while the user's tank is
 * under any of its roofs. Update picks the fade target each frame, and AddSprites queues the roof
 * sprites with the renderer. When segments in invShadowInfos are near the tank, AddSprites wraps
 * the roof sprites in stencil stages. Each segment casts a shadow away from the tank inside the
 * line-of-sight circle, and roofs in that shadow draw at that segment's own fade. The stages are
 * queued at every depth level in a fixed order, and the display state is pushed before them and
 * popped after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Interpolation;
using Halfling.Geometry;

namespace TankyTank.Game.Roofs
{
    class ClientRoofGroup : RoofGroup, IEnumerable<ClientRoof>
    {
        ClientGame game;
        /// <summary>
        /// Group opacity: 1 is a fully drawn roof and 0 is fully faded. It starts at 1.
        /// </summary>
        TerpDouble interpolatedFade = new TerpDouble(1d);

        public ClientRoofGroup(ClientGame game, ClientRoof initRoof)
            : base(game, initRoof)
        {
            this.game = game;
        }

        public void Update()
        {
            // A new fade is started only when the target changes, so a fade already running is not
            // restarted every frame.
            bool newFaded = getFaded();
            if (newFaded != Faded)
            {
                double endValue = newFaded ? 0 : 1;
                // Fading out (target 0) uses RoofFadeOutTime and fading in (target 1) uses
                // RoofFadeInTime.
                Halfling.Timing.Time fadeTime = newFaded ? game.Rules.General.RoofFadeOutTime : game.Rules.General.RoofFadeInTime;
                interpolatedFade.SetValue(game.App.Clock.Time, endValue, game.App.Clock.Time + fadeTime);
            }
            Faded = newFaded;
        }

        public void AddSprites(Halfling.Geometry.Dim2.Rect displayRect)
        {
            // Once the runner has ended, the group is forced to faded and the fade ends at the
            // current time, so roofs vanish at once.
            if (game.Runner.IsEnded)
            {
                Faded = true;
                interpolatedFade.SetValue(game.App.Clock.Time, 0, game.App.Clock.Time);
            }

            var found = roofTree.FindIntersectsWith(displayRect).Select(geo => geo.Object);

            // With no user tank, the viewpoint is put at the far minimum corner so no segment near
            // the map falls inside the circle.
            Vector viewpoint = game.UserTank != null ? game.UserTank.InterpolatedLocation : 
                new Vector(double.MinValue, double.MinValue);

            var inLosCircle = new Circle(viewpoint, game.Rules.General.InvShadowThreshold);

            // New shadows start only while a tank exists and the group is not faded. A faded group
            // has no roof to hide behind.
            if (game.UserTank != null && !Faded)
            {
                var nonAbutting = invShadowSegTree.FindIntersectsWith(inLosCircle).Select(geo => geo.Object);
                foreach (var seg in nonAbutting)
                {
                    if (!invShadowInfos.ContainsKey(seg))
                    {
                        // Only segments whose tank side gives a negative cross product get a
                        // shadow. drawShadow tests the same sign.
                        if (Vector.CrossProduct(viewpoint - seg.Point1, seg.Point2 - seg.Point1) < 0)
                        {
                            var info = new InvShadowInfo();
                            // The shadow fade starts from the group's current opacity and falls to
                            // 0 over InvShadowFadeOutTime.
                            info.CurFade = new TerpDouble(InterpolatedFade, game.App.Clock.Time, 0, 
                                game.App.Clock.Time + game.Rules.General.InvShadowFadeOutTime);
                            info.FadeIn = false;
                            invShadowInfos.Add(seg, info);
                        }
                    }
                    else
                    {
                        var info = invShadowInfos[seg];
                        // An end value of 1 means the shadow was fading back in. It is turned
                        // around to fade out again because the tank is back in range.
                        if (info.CurFade.EndValue == 1)
                        {
                            info.CurFade.SetValue(game.App.Clock.Time, 0, game.App.Clock.Time + game.Rules.General.InvShadowFadeOutTime);
                            info.FadeIn = false;
                        }
                    }
                }
            }

            // Removals are collected first and done after the loop, because the dictionary can't
            // be changed while it is being enumerated.
            var slated = new List<Segment>();
            foreach (var kv in invShadowInfos)
            {
                var seg = kv.Key;
                var info = kv.Value;
                // A fading-out shadow whose segment has left the circle, or whose group is faded,
                // starts fading back toward the group's target opacity.
                if (!info.FadeIn && (!inLosCircle.IntersectsWith(seg) || Faded))
                {
                    info.CurFade.SetValue(game.App.Clock.Time, interpolatedFade.EndValue, game.App.Clock.Time + game.Rules.General.InvShadowFadeInTime);
                    info.FadeIn = true;
                    continue;
                }

                // A fading-in shadow is dropped once its fade end time has passed. From then on
                // the plain roof drawing covers that area.
                if (info.FadeIn && game.App.Clock.Time > info.CurFade.EndTime)
                {
                    slated.Add(kv.Key);
                }
            }
            foreach (var seg in slated)
            {
                invShadowInfos.Remove(seg);
            }

            if (invShadowInfos.Count > 0 && game.UserTank != null)
            {
                // use the los circle texture as a stencil, so we only see shadows within los circle.
                Rect losCircleRect = default(Rect);
                // The rect is the size of the circle texture, centred on the tank, so it covers
                // only roofs that can lie inside the stencil circle.
                losCircleRect.Size = game.Roofs.LosCircleTexture.SourceSize;
                losCircleRect.Center = viewpoint;
                var foundInLosCircle = roofTree.FindIntersectsWith(losCircleRect).Select(geo => geo.Object);
                Quad boundingRectQuad = new Quad(BoundingRect, new IntColor(255, 255, 255, 255), Halfling.Geometry.Dim2.Rect.Zero);
                Quad losCircleQuad = new Quad(losCircleRect, new IntColor(255, 255, 255, 255), game.Roofs.LosCircleTexture.SourceRect);
                // Stencil layout: bit 128 marks pixels inside the line-of-sight circle, and the
                // low seven bits hold which shadow covers a pixel. This stage clears the group's
                // bounding rect to 0 with colour writes off, then stamps 128 where the circle
                // texture is drawn. It leaves testing on and the write mask at 127 for the shadow
                // stages.
                RenderDelegate firstStage = c =>
                {
                    game.App.Display.PushState();

                    game.App.Display.State.DepthWritingEnable = false;
                    game.App.Display.State.DepthTestingEnable = false;
                    game.App.Display.State.ColorWritingEnable = false;
                    game.App.Display.State.StencilReference = 0;
                    game.App.Display.State.StencilWriteMask = 0xFF;
                    game.App.Display.State.StencilWritingEnable = true;
                    game.App.Display.State.StencilTestingEnable = false;
                    game.App.Display.State.SetTo(null);
                    game.App.Display.Draw(ref boundingRectQuad);

                    game.App.Display.State.StencilReference = 128;
                    game.App.Display.State.StencilWriteMask = 128;
                    game.App.Display.State.SetTo(game.Roofs.LosCircleTexture);
                    game.App.Display.Draw(ref losCircleQuad);

                    game.App.Display.State.StencilReference = 0;
                    game.App.Display.State.StencilTestingEnable = true;
                    game.App.Display.State.StencilWriteMask = 127;
                };

                foreach (DepthLevel dp in depthLevels)
                    game.SpriteRenderer.Add(firstStage, dp);

                foreach (var kv in invShadowInfos)
                {
                    var seg = kv.Key;
                    var info = kv.Value;
                    // While the group is faded the shadow keeps its last viewpoint, so a fading-in
                    // shadow stays where it was instead of following the tank.
                    if (!Faded)
                        info.CurViewpoint = viewpoint;
                    addInvShadowSprites(foundInLosCircle, seg, info);
                }

                { // last stage
                    // Ordinary roofs are drawn only where the low seven bits are still 0, that is,
                    // outside every shadow.
                    RenderDelegate secondStage = c =>
                    {
                        game.App.Display.State.StencilReference = 0;
                        game.App.Display.State.StencilTestMask = 127;
                        game.App.Display.State.StencilComparison = StencilComparison.Equal;
                    };

                    foreach (DepthLevel dp in depthLevels)
                        game.SpriteRenderer.Add(secondStage, dp);

                    foreach (ClientRoof roof in found)
                        roof.AddSprites();

                    // Pops the state pushed by the first stage, so the stencil settings don't leak
                    // into later sprites.
                    RenderDelegate thirdStage = c =>
                    {
                        game.App.Display.PopState();
                    };

                    foreach (DepthLevel dp in depthLevels)
                        game.SpriteRenderer.Add(thirdStage, dp);
                }
            }
            else
            {
                foreach (ClientRoof roof in found)
                    roof.AddSprites();
            }
        }

        /// <summary>
        /// Hides the base enumerator and casts each Roof to ClientRoof. The cast holds because the
        /// manager builds only ClientRoof instances.
        /// </summary>
        public new IEnumerator<ClientRoof> GetEnumerator()
        {
            using (IEnumerator<Roof> e = base.GetEnumerator())
            {
                while (e.MoveNext()) yield return (ClientRoof)e.Current;
            }
        }

        public IEnumerable<ClientRoof> GetRoofs(Vector point)
        {
            return roofTree.FindContains(point).Select(geo => (ClientRoof)geo.Object);
        }

        public bool Faded
        {
            get;
            private set;
        }

        public double InterpolatedFade
        {
            // The fade value at the current clock time. It moves between the last start value and
            // interpolatedFade.EndValue.
            get { return interpolatedFade.Interpolate(game.App.Clock.Time); }
        }

        bool getFaded()
        {
            // With no user tank, roofs are faded exactly when the game mode allows scrolling.
            if (game.UserTank == null)
                return game.Mode.AllowScrolling;

            // The group's bounding rect is a cheap first test before each roof rect is checked.
            bool boundingRect = BoundingRect.IntersectsWith(game.UserTank.Position);
            if (!boundingRect)
                return false;

            using (IEnumerator<Roof> e = base.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    if (e.Current.Rect.IntersectsWith(game.UserTank.Position))
                        return true;
                }
            }
            return false;
        }

        void addInvShadowSprites(IEnumerable<Roof> found, Segment seg, InvShadowInfo info)
        {
            // Each shadow raises the stencil reference by one, so the first gets 1, the next 2,
            // and so on. With test mask 128 and NotEqual against a reference below 128, the pass
            // is only where bit 128 is set, inside the circle. The shadow quad marks those pixels
            // in the low bits. The state is then reset so the roofs that follow draw only where
            // the low bits equal this shadow's number.
            RenderDelegate r3 = c =>
            {
                game.App.Display.State.StencilReference += 1;
                game.App.Display.State.DepthWritingEnable = false;
                game.App.Display.State.DepthTestingEnable = false;
                game.App.Display.State.ColorWritingEnable = false;
                game.App.Display.State.StencilWritingEnable = true;
                game.App.Display.State.StencilTestMask = 128;
                game.App.Display.State.StencilComparison = StencilComparison.NotEqual;

                drawShadow(seg, info.CurViewpoint);

                game.App.Display.State.DepthWritingEnable = true;
                game.App.Display.State.DepthTestingEnable = true;
                game.App.Display.State.ColorWritingEnable = true;
                game.App.Display.State.StencilWritingEnable = false;
                game.App.Display.State.StencilTestMask = 127;
                game.App.Display.State.StencilComparison = StencilComparison.Equal;
            };

            foreach (DepthLevel dp in depthLevels)
                game.SpriteRenderer.Add(r3, dp);

            double cf = info.CurFade.Interpolate(game.App.Clock.Time);
            // Roofs in the shadow are never more opaque than the group itself. For example, a
            // shadow at 0.4 in a group at 0.2 draws at 0.2.
            cf = Math.Min(cf, InterpolatedFade);
            foreach (ClientRoof roof in found)
                roof.AddSprites(cf);
        }

        private void drawShadow(Segment edge, Vector viewpoint)
        {
            // A positive cross product means the viewpoint is on the side that casts no shadow, so
            // nothing is drawn.
            if (Vector.CrossProduct(viewpoint - edge.Point1, edge.Point2 - edge.Point1) > 0)
                return;

            IntColor whiteIntColor = new IntColor(255, 255, 255, 255);
            Quad quad;
            quad.V1 = new Vert(edge.Point1, whiteIntColor, Vector.Zero);
            // Each endpoint is pushed 2000 times its offset from the viewpoint. For a viewpoint at
            // (0,0) and Point1 at (10,0) this gives (20010,0), so the quad covers everything
            // behind the edge.
            quad.V2 = new Vert(edge.Point1 + (edge.Point1 - viewpoint) * 2000, whiteIntColor, Vector.Zero);
            quad.V3 = new Vert(edge.Point2, whiteIntColor, Vector.Zero);
            quad.V4 = new Vert(edge.Point2 + (edge.Point2 - viewpoint) * 2000, whiteIntColor, Vector.Zero);
            game.App.Display.State.SetTo(null);
            game.App.Display.Draw(ref quad);
        }
    }
}
