using System;
using System.Collections.Generic;
using System.IO;
using FuelDepot;
using Microsoft.Xna.Framework;
using Xunit;

// Console, HOME and the signed-in gamer are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FuelDepot.Tests
{
    /// <summary>
    /// Runs Game1 as Program does, with a script of input lines on standard input, HOME at a
    /// scratch folder and the screen log captured. Test classes derive from it, so each test gets
    /// a new game and can reach the game's members from the actions it runs between frames.
    /// </summary>
    public abstract class DrivenGame : Game1
    {
        readonly List<string> script = new List<string>();
        readonly Dictionary<int, Action> actions = new Dictionary<int, Action>();
        int frame;
        protected readonly string Home = Directory.CreateTempSubdirectory("fueldepot").FullName;
        protected int FramesRun => frame;

        // Holds the buttons (names separated by spaces) for a number of frames.
        protected void Hold(string buttons, int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                script.Add(buttons);
        }

        // Presses the buttons for one frame, then releases them for one.
        protected void Press(string buttons)
        {
            Hold(buttons);
            Hold("");
        }

        // Runs the action after the Update of the last scripted frame.
        protected void Then(Action action)
        {
            int at = script.Count - 1;
            actions[at] = actions.TryGetValue(at, out Action before) ? before + action : action;
        }

        // Start on the title, then the menu's items.
        protected void ToMenu()
        {
            Hold("Start");
            Hold("", 260);
        }

        protected void NewGame()
        {
            ToMenu();
            Press("A");
        }

        // Shows the enemy of a slot at a place, without waiting for its respawn.
        protected void Place(int slot, Vector3 pos)
        {
            ObjectRespawnTime[EnemyObjectId[slot]] = 0;
            GameObjectPositionSet(EnemyObjectId[slot], pos);
            GameObjectShow(EnemyObjectId[slot], true);
        }

        // Runs the script and returns the screen log.
        protected string Play()
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            string home = Environment.GetEnvironmentVariable("HOME");
            StringWriter log = new StringWriter();
            Environment.SetEnvironmentVariable("HOME", Home);
            Console.SetIn(new StringReader(string.Join("\n", script) + "\n"));
            Console.SetOut(log);
            try
            {
                Run();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                Environment.SetEnvironmentVariable("HOME", home);
            }
            return log.ToString();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (actions.TryGetValue(frame++, out Action action))
                action();
        }

        protected string SavePath => Path.Combine(Home, "SavedGames", "FuelDepot", "fuelgame.sav");
    }
}
