// Stand-in for XNA Framework 3.1: content loading from Content/NAME.* beside the program, matched without regard to case.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        internal ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private static readonly char[] Separators = { '/', '\\' };

        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ContentManager() { }

        public string RootDirectory { get; set; } = "";

        public T Load<T>(string assetName)
        {
            if (loaded.TryGetValue(assetName, out object cached))
                return cached is T same ? same : throw new ContentLoadException("Asset " + assetName + " was loaded as " + cached.GetType().Name + ", not " + typeof(T).Name + ".");
            // XNA reads the compiled NAME.xnb, but here the first file in ordinal order whose name
            // starts with NAME and a dot is taken, whatever its extension.
            string path = Find(assetName);
            object asset;
            if (typeof(T) == typeof(Texture2D))
            {
                (int width, int height) = ReadPngSize(path, assetName);
                // Only the PNG header is read, for width and height, and no pixel data is loaded,
                // while XNA loads the whole texture.
                asset = new Texture2D(assetName, width, height);
            }
            else if (typeof(T) == typeof(TextureCube))
            {
                ReadPngSize(path, assetName);
                asset = new TextureCube();
            }
            else if (typeof(T) == typeof(Model))
                asset = new Model();
            else if (typeof(T) == typeof(Effect))
                asset = new Effect();
            else if (typeof(T) == typeof(SpriteFont))
                asset = new SpriteFont();
            else
                throw new ContentLoadException("Cannot load asset " + assetName + " as " + typeof(T).Name + ".");
            loaded[assetName] = asset;
            return (T)asset;
        }

        // RootDirectory/NAME.* under the program's folder, each folder and the file name matched
        // without regard to case.
        private string Find(string assetName)
        {
            string[] parts = (RootDirectory + "/" + assetName).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            string directory = AppContext.BaseDirectory;
            for (int i = 0; i < parts.Length - 1 && directory != null; i++)
            {
                directory = Directory.GetDirectories(directory)
                    .OrderBy(d => d, StringComparer.Ordinal)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
            }
            string file = directory == null || parts.Length == 0 ? null : Directory.GetFiles(directory)
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileName(f).StartsWith(parts[parts.Length - 1] + ".", StringComparison.OrdinalIgnoreCase));
            if (file == null)
                throw new ContentLoadException("Asset not found: " + assetName + " (no file " + RootDirectory + "/" + assetName + ".* in " + AppContext.BaseDirectory + ")");
            return file;
        }

        // Width and height: big-endian ints at bytes 16 and 20 of the PNG header.
        private static (int, int) ReadPngSize(string path, string assetName)
        {
            byte[] header = new byte[24];
            int count;
            using (FileStream stream = File.OpenRead(path))
                count = stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false);
            if (count < header.Length || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                throw new ContentLoadException("Asset " + assetName + " is not a PNG file: " + path);
            return (BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
        }
    }
}
