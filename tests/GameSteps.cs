using System;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Architect.Tests
{
    /// <summary>
    /// Runs a game on the test's thread and calls a step in each frame's Update, before that
    /// frame's Draw, until the step returns false.
    /// </summary>
    internal class GameSteps : GameComponent
    {
        private readonly Func<int, bool> step;
        private int frame;

        private GameSteps(Game game, Func<int, bool> step) : base(game)
        {
            this.step = step;
        }

        public static void Run(Game game, Func<int, bool> step)
        {
            game.Components.Add(new GameSteps(game, step));
            game.Run();
        }

        public override void Update(GameTime gameTime)
        {
            Assert.True(frame < 50, "the steps did not finish in 50 frames");
            if (!step(frame++))
                Game.Exit();
        }
    }
}
