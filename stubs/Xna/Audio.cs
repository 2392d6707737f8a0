// Stand-in for XNA Framework 3.1: XACT audio. Files are opened (a missing one throws); nothing is played.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    internal static class AudioFile
    {
        // A path relative to the program's folder, with '/' or '\' between its parts.
        internal static void Check(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/'));
            if (!File.Exists(full))
                throw new FileNotFoundException("Audio file not found: " + path, full);
        }
    }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
            AudioFile.Check(settingsFile);
        }

        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioFile.Check(nonStreamingWaveBankFilename);
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioFile.Check(filename);
        }

        /// <summary>
        /// Plays nothing and ignores the name, unlike XNA, which starts the named cue.
        /// </summary>
        public void PlayCue(string name) { }

        public Cue GetCue(string name) => new Cue();
    }

    public sealed class Cue
    {
        internal Cue() { }

        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }

        public void Play()
        {
            // IsPlaying stays true from here on because nothing ends the cue, while in XNA it
            // turns false once the sound finishes.
            IsPlaying = true;
            IsPaused = false;
        }

        public void Pause()
        {
            if (IsPlaying)
                IsPaused = true;
        }

        public void Resume() => IsPaused = false;

        public void Apply3D(AudioListener listener, AudioEmitter emitter) { }
    }

    public class AudioEmitter
    {
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; } = Vector3.Forward;
        public Vector3 Up { get; set; } = Vector3.Up;
        public Vector3 Velocity { get; set; }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }
    }
}
