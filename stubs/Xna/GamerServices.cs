// Stand-in for XNA Framework 3.1: gamer services. One gamer is signed in on PlayerIndex.One; the storage selector completes at once.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        Level,
        TutorialMode,
    }

    public sealed class GamerPresence
    {
        internal GamerPresence() { }

        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public abstract class Gamer
    {
        private static SignedInGamer signedIn;

        internal Gamer() { }

        /// <summary>
        /// Set to the operating system's user name, where XNA gives the signed-in profile's
        /// gamertag.
        /// </summary>
        public string Gamertag { get; } = Environment.UserName;

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        internal static SignedInGamer PlayerOne => signedIn ??= new SignedInGamer();

        // A new Game gets a freshly signed-in gamer.
        internal static void ResetSignedInGamers() => signedIn = null;
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer() { }

        public GamerPresence Presence { get; } = new GamerPresence();
    }

    public sealed class SignedInGamerCollection
    {
        internal SignedInGamerCollection() { }

        public SignedInGamer this[PlayerIndex index] => index == PlayerIndex.One ? Gamer.PlayerOne : null;
    }

    public class GamerServicesComponent : IGameComponent
    {
        public GamerServicesComponent(Game game) { }

        public void Initialize() { }
    }

    public static class Guide
    {
        public static bool IsVisible => false;

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // Shows no selector: the callback runs at once, on the calling thread, before this
            // returns, whereas XNA opens the Guide and completes later.
            var result = new CompletedResult(state);
            callback?.Invoke(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) => new StorageDevice();

        private sealed class CompletedResult : IAsyncResult
        {
            private ManualResetEvent waitHandle;

            internal CompletedResult(object state) { AsyncState = state; }

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle => waitHandle ??= new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }
    }
}
