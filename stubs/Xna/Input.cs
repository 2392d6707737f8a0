// Stand-in for XNA Framework 3.1: the gamepad, driven by one line of standard input per frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftStick = 64,
        RightStick = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        BigButton = 2048,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
        LeftThumbstickLeft = 2097152,
        RightTrigger = 4194304,
        LeftTrigger = 8388608,
        RightThumbstickUp = 16777216,
        RightThumbstickDown = 33554432,
        RightThumbstickRight = 67108864,
        RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456,
        LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824,
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; internal set; }
        public float Right { get; internal set; }
    }

    public struct GamePadState
    {
        private Buttons buttons;
        private GamePadThumbSticks thumbSticks;
        private GamePadTriggers triggers;

        public GamePadThumbSticks ThumbSticks => thumbSticks;
        public GamePadTriggers Triggers => triggers;

        public bool IsButtonDown(Buttons button) => (buttons & button) == button;

        // One input line: names of Buttons separated by spaces. Unknown names are reported on
        // standard error and skipped.
        internal static GamePadState Parse(string line)
        {
            GamePadState state = default;
            Vector2 left = Vector2.Zero, right = Vector2.Zero;
            foreach (string name in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!ButtonNames.TryGetValue(name, out Buttons button))
                {
                    Console.Error.WriteLine("unknown button: " + name);
                    continue;
                }
                state.buttons |= button;
                switch (button)
                {
                    case Buttons.LeftThumbstickLeft: left.X = -1f; break;
                    case Buttons.LeftThumbstickRight: left.X = 1f; break;
                    case Buttons.LeftThumbstickUp: left.Y = 1f; break;
                    case Buttons.LeftThumbstickDown: left.Y = -1f; break;
                    case Buttons.RightThumbstickLeft: right.X = -1f; break;
                    case Buttons.RightThumbstickRight: right.X = 1f; break;
                    case Buttons.RightThumbstickUp: right.Y = 1f; break;
                    case Buttons.RightThumbstickDown: right.Y = -1f; break;
                    case Buttons.LeftTrigger: state.triggers.Left = 1f; break;
                    case Buttons.RightTrigger: state.triggers.Right = 1f; break;
                }
            }
            state.thumbSticks.Left = left;
            state.thumbSticks.Right = right;
            return state;
        }

        private static readonly Dictionary<string, Buttons> ButtonNames = MakeButtonNames();

        private static Dictionary<string, Buttons> MakeButtonNames()
        {
            var names = new Dictionary<string, Buttons>(StringComparer.Ordinal);
            foreach (Buttons button in Enum.GetValues<Buttons>())
                names[button.ToString()] = button;
            return names;
        }
    }

    public static class GamePad
    {
        // The state of PlayerIndex.One for the current frame, set by Game.Run.
        internal static GamePadState PlayerOne;

        public static GamePadState GetState(PlayerIndex playerIndex) => playerIndex == PlayerIndex.One ? PlayerOne : default;
    }

    // The lines of standard input, one per frame. Redirected input (a pipe, a file, or a reader
    // given to Console.SetIn) is read one line per frame as fast as frames run. Input from a
    // terminal is read by a background thread, and frames run at 60 a second of real time.
    internal sealed class InputLines
    {
        private static readonly TimeSpan FramePeriod = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private readonly TextReader reader;
        private readonly ConcurrentQueue<string> queue;
        private volatile bool ended;
        private Stopwatch clock;
        private long frames;

        internal InputLines()
        {
            reader = Console.In;
            if (!IsTerminal(reader))
                return;
            queue = new ConcurrentQueue<string>();
            var thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    queue.Enqueue(line);
                ended = true;
            });
            thread.IsBackground = true;
            thread.Start();
            clock = Stopwatch.StartNew();
        }

        // The line for the next frame ("" when a terminal gave none in time), or null once the
        // input has ended and every line is used.
        internal string Next()
        {
            if (queue == null)
                return reader.ReadLine();
            frames++;
            TimeSpan wait = FramePeriod * frames - clock.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            if (queue.TryDequeue(out string line))
                return line;
            return ended && queue.IsEmpty ? null : "";
        }

        // Console.SetIn does not change Console.IsInputRedirected, so also look at whether
        // Console.In still wraps the terminal's own reader.
        private static bool IsTerminal(TextReader reader)
        {
            if (Console.IsInputRedirected)
                return false;
            object inner = reader.GetType().GetField("_in", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(reader);
            return (inner ?? reader).GetType().Name == "StdInReader";
        }
    }
}
