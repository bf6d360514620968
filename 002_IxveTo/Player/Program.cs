using System;
using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>The game's start: reads the options and settings, registers the scenes and prefabs, loads
    /// MainMenuScene and runs the loop with the console (standard input) standing in for screen and touch.</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            PlayerOptions options;
            try { options = PlayerOptions.Parse(args); }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(PlayerOptions.Usage);
                return 2;
            }
            if (options.Help) { Console.Out.WriteLine(PlayerOptions.Usage); return 0; }

            GamePlayer.Register(options);
            GamePlayer.Start();
            Host.Run(Console.In, paced: true);
            return 0;
        }
    }
}
