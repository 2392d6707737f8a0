// Stand-in for XNA Framework 3.1: Game and its loop, GameTime, components, GraphicsDeviceManager, PlayerIndex.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four,
    }

    public class GameTime
    {
        internal GameTime(TimeSpan elapsedGameTime)
        {
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public sealed class GameComponentCollection
    {
        internal readonly List<IGameComponent> Items = new List<IGameComponent>();

        internal GameComponentCollection() { }

        public void Add(IGameComponent item) => Items.Add(item);
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.GraphicsManager = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice() => GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
    }

    public class Game : IDisposable
    {
        // XNA's default fixed step: 1/60 s.
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        private bool exitRequested;

        internal GraphicsDeviceManager GraphicsManager;

        public Game()
        {
            Content = new ContentManager();
            Components = new GameComponentCollection();
            Gamer.ResetSignedInGamers();
        }

        public ContentManager Content { get; set; }
        public GameComponentCollection Components { get; }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in Components.Items)
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        // Frames of 1/60 s game time, one input line each, until Exit() or the end of the input.
        // After each frame the screen log prints what SpriteBatch drew, when it changed.
        public void Run()
        {
            exitRequested = false;
            GraphicsManager?.CreateDevice();
            Initialize();
            var input = new InputLines();
            var lastPrinted = new List<string>();
            for (long frame = 1; !exitRequested; frame++)
            {
                string line = input.Next();
                if (line == null)
                    break;
                GamePad.PlayerOne = GamePadState.Parse(line);
                // Every frame gets exactly 1/60 s of elapsed time and exactly one Update followed
                // by one Draw, whereas XNA's fixed-step loop may run several Updates before a Draw
                // when it falls behind.
                var gameTime = new GameTime(FrameTime);
                Update(gameTime);
                Draw(gameTime);

                GraphicsDevice device = GraphicsManager?.GraphicsDevice;
                if (device == null)
                    continue;
                if (!device.ScreenLog.SequenceEqual(lastPrinted))
                {
                    var output = Console.Out;
                    output.WriteLine("frame " + frame);
                    foreach (string entry in device.ScreenLog)
                        output.WriteLine(entry);
                    lastPrinted = new List<string>(device.ScreenLog);
                }
                device.ClearScreenLog();
            }
            GamePad.PlayerOne = default;
        }

        public void Exit() => exitRequested = true;

        /// <summary>
        /// Releases nothing here, while XNA's Game.Dispose releases the game's resources.
        /// </summary>
        public void Dispose() { }
    }
}
