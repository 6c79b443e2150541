using System.Linq;
using Halfling;
using TankyTank;
using TankyTank.Game;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The tutorial of the scenarios plug-in, started as the main menu's Tutorial button starts it,
    /// its steps moved on by the info box's Next as the learner clicks it.
    /// </summary>
    [Collection("SDL window")]
    public class TutorialTests
    {
        static Runner Start(GameRun app)
        {
            ScenarioDef tutorial = ModeLoader.GetScenarioDefs(app.Serializer, new AbsolutePath(Constants.ScenariosFolder)).Single(d => d.IsTutorial);
            Starter.HostSingleplayerScenario(app, tutorial, app.SetTutorialEndState);
            return (Runner)app.Controller.PeekState();
        }

        /// <summary>
        /// Clicks Next, a frame at a time, until the step with the given message shows.
        /// </summary>
        static bool NextUntil(Runner game, string message)
        {
            if (Message(game) == message)
                return true;
            game.Client.Mode.OnInfoBoxOkayClicked();
            return false;
        }

        static string Message(Runner game)
        {
            return ((IClientGame)game.Client).InfoBoxText;
        }

        static Tank Learner(Runner game)
        {
            return ModesTests.Tanks(game).Single(t => t.UniqueID == game.Client.UserTank.UniqueID);
        }

        [Fact]
        public void KillingTheTargetMovesOnToTheNextTarget()
        {
            Runner game = null;
            GameRun.Play(
                app => (game = Start(app)) != null,
                app => NextUntil(game, "A target appeared. Destroy it."),
                app =>
                {
                    Tank target = ModesTests.Tanks(game).SingleOrDefault(t => t.UniqueID != game.Client.UserTank.UniqueID);
                    if (target != null)
                        ModesTests.Kill(game, target, Learner(game));
                    return target != null;
                },
                app => Message(game) == "Targets are weaker from behind. Destroy this one by hitting its rear.");
        }

        [Fact]
        public void TheLearnerIsHitThenRepairedByAHealthPickup()
        {
            Runner game = null;
            GameRun.Play(
                app => (game = Start(app)) != null,
                app => NextUntil(game, "You have been hit; pick up health to repair."),
                app => Learner(game).Health < Learner(game).Rules.Combat.MaxHealth,
                app =>
                {
                    // The tutorial keeps the learner above 1000 health until its final phase.
                    Assert.True(Learner(game).Health > 1000);
                    ModesTests.MoveTo(Learner(game), ModesTests.Find(game, "Health")[0]);
                    return true;
                },
                app => Message(game) == "Your tank is repaired." && Learner(game).Health == Learner(game).Rules.Combat.MaxHealth);
        }
    }
}
