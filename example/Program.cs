// The host's part: builds the scene, runs one-second frames for the given seconds and prints what the HUD shows.
using System;
using System.IO;
using meldenex.control;

namespace Example
{
    /// <summary>
    /// Each run gets a new random folder under the temp path, so no earlier save is picked up; the
    /// engine then advances one second per frame.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the run lasts 60 seconds; a non-numeric argument makes int.Parse
            // throw.
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 60;
            GameControl game = Scene.Build(Path.Combine(Path.GetTempPath(), "idle-tycoon-example", Path.GetRandomFileName()));
            for (int second = 1; second <= seconds; second++)
            {
                UnityEngine.Engine.RunFrame(1f);
                // With 150 seconds, lines print at seconds 60, 120 and 150.
                if (second % 60 == 0 || second == seconds) Console.WriteLine(Hud(game, second));
            }
        }

        public static string Hud(GameControl game, int second)
        {
            string task = game.taskControl.currentTask == null ? "none" : game.uiGame.tasks.description.text;
            return "second " + second + ": map " + game.map.mapArea + ", cash " + game.uiGame.cash.text + ", income " + game.uiGame.income.text + ", task: " + task;
        }
    }
}
