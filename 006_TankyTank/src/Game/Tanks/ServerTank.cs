/*
 * Server-side tank that sends each state change to clients through ServerGame and then applies it
 * through the base Tank. Update runs the base update, applies damage from the tile under the tank,
 * and, if the tank survives, collects overlapping doodads the game mode approves. Collect checks
 * the doodad's rules, announces the collection, schedules a respawn and turns health bonuses into
 * negative damage, so they reach clients as damage updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Halfling.Geometry;
using Halfling.Geometry.Dim2;

using TankyTank.Game.Maps;
using TankyTank.Game.Doodads;
using TankyTank.AI;

namespace TankyTank.Game.Tanks
{
    class ServerTank : Tank
    {
        private ServerGame game;
        /// <summary>
        /// Returned by getAIBot; stays null until a bot is assigned through AIBot.
        /// </summary>
        private IBot aiBot=null;

        public ServerTank(ServerGame game, TankInit init)
            : base(game, init)
        {
            this.game = game;
        }

        public override void Update()
        {
            //Deal with tile damage.
            int damage = 0;
            base.Update();
            // Every map layer at this tile is checked, so stacked tiles add their damage together.
            Point p = game.Map.GetXYUnder(Location);
            for (int i = 0; i < game.Map.LayerCount; ++i)
            {
                GeneralType t = game.Map[i, p.X, p.Y].Type.GeneralType;
                // Negative damage heals; for example, layers of 5 and -3 give 5 at full health but
                // 2 below it.
                if (t.Damage == 0) continue;
                //Damaging tiles always apply; healing tiles only apply below max health.
                if (t.Damage > 0 || Health < Rules.Combat.MaxHealth)
                    damage += t.Damage;
            }
            // Called even when the sum is 0; the Damage override then sends no update.
            Damage(damage, 0d, Player, Team, Vector.Zero);

            if (Health > 0)
            {
                //Find all doodads that this tank is over, and if they are collectable,
                //try to collect them:
                foreach (ServerDoodad doodad in new List<Doodad>(game.Doodads.FindIntersectsWith(Position)))
                {
                    // The loop runs over a copy of the intersect results, so it does not depend on
                    // game.Doodads staying unchanged while doodads are collected.
                    if (doodad.Rules.Collectable && game.Mode.VerifyDoodadCollect(this, doodad))
                        Collect(doodad.UniqueID);
                }
            }
        }

        public override void Damage(int damage, double goo, int sourcePlayer, int sourceTeam, Vector kick)
        {
            // Zero damage is applied locally but not sent to clients.
            if(damage!=0)
                game.SendTankDamageUpdate(new TankDamageUpdate(UniqueID, sourcePlayer, sourceTeam, damage, goo, kick));
            base.Damage(damage, goo, sourcePlayer, sourceTeam, kick);
        }

        public override void ApplyPowerups(int invisibilityDuration, int speedyDuration, double speedyFactor, int powerfulDuration, double powerfulFactor, int armoredDuration, double armoredFactor)
        {
            TankApplyPowerupUpdate msg = new TankApplyPowerupUpdate(UniqueID, invisibilityDuration, speedyDuration, speedyFactor, powerfulDuration, powerfulFactor, armoredDuration, armoredFactor);
            game.SendTankApplyPowerupUpdate(msg);
            base.ApplyPowerups(invisibilityDuration, speedyDuration, speedyFactor, powerfulDuration, powerfulFactor, armoredDuration, armoredFactor);
        }

        public override void Collect(int doodadID)
        {
            ServerDoodad doodad = game.Doodads[doodadID];

            //Check collection rules:
            if (doodad.Rules.CollectOnlyIfNeeded)
            {
                bool check = false;
                // Health and ammo count as needed only below their maximums; any timed powerup
                // always counts.
                if (doodad.Rules.CollectionBonuses.Health > 0 && Health < Rules.Combat.MaxHealth) check = true;
                else if (doodad.Rules.CollectionBonuses.Ammo > 0 && Ammo < Rules.Combat.MaxAmmo) check = true;
                else if (doodad.Rules.CollectionBonuses.InvisibilityDuration > 0) check = true;
                else if (doodad.Rules.CollectionBonuses.SpeedDuration > 0) check = true;
                else if (doodad.Rules.CollectionBonuses.PowerDuration > 0) check = true;
                else if (doodad.Rules.CollectionBonuses.ArmorDuration > 0) check = true;

                // Nothing is sent or applied when the doodad gives nothing useful.
                if (!check) return;
            }

            //Send collection message:
            game.SendDoodadCollect(new DoodadCollectUpdate(UniqueID, doodadID));

            //Respawn doodad:
            if (doodad.Rules.RemoveOnCollect)
            {
                // Doodads that are removed but do not respawn are not rescheduled.
                if (doodad.Respawns)
                    game.RespawnDoodadDelayed(doodad, doodad.Rules.RespawnDelay);
            }

            //Apply collection bonuses:
            if (doodad.Rules.CollectionBonuses.Health != 0)
                Damage(-doodad.Rules.CollectionBonuses.Health, 0d, Player, Team, Vector.Zero);

            base.Collect(doodadID);
        }

        public override void Kill(int sourcePlayer, int sourceTeam)
        {
            base.Kill(sourcePlayer, sourceTeam);

            //If this tank is owned locally, respawn that tank:
            if (Owner == game.Owner)
                game.Mode.ReceiveRespawnRequest(game.Owner, UniqueID);
        }
        public IBot AIBot { get { return aiBot; } set { aiBot = value; } }
        protected override IBot getAIBot() { return aiBot; }
    }
}
