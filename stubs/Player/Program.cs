// Stand-in for the Unity player (not Unity's code): starts the game on the placeholder scene.
using System;

namespace Player
{
    /// <summary>
    /// Builds the scene and runs the player script from standard input. The game reads its own
    /// switches (-debug) through Environment.GetCommandLineArgs().
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var world = Scene.Build();
            new Runner(world, Console.Out).Run(Console.In);
        }
    }
}
