// Stand-in for XNA Framework 3.1: storage. A container is the folder $HOME/SavedGames/NAME.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice() { }

        public bool IsConnected => true;

        public StorageContainer OpenContainer(string titleName)
        {
            // $HOME, read at each call. On .NET 8+ for Linux SpecialFolder.Personal is $HOME/Documents,
            // and "" while that folder does not exist, so the home folder is asked for directly.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
            string path = System.IO.Path.Combine(home, "SavedGames", titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path) { Path = path; }

        public string Path { get; }

        public void Dispose() { }
    }
}
