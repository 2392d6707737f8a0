// Stand-in for XNA Framework 3.1: graphics. Nothing is drawn; SpriteBatch feeds the screen log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend { One, SourceAlpha, InverseSourceAlpha }
    public enum BufferUsage { None, WriteOnly }
    public enum PrimitiveType { PointList, TriangleStrip }
    public enum CullMode { None, CullCounterClockwiseFace }
    public enum SpriteBlendMode { AlphaBlend, Additive }
    public enum SpriteSortMode { Immediate }
    public enum SaveStateMode { SaveState }
    public enum SpriteEffects { None }

    // The whole back buffer, depth 0 to 1.
    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float AspectRatio => (float)Width / Height;

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = world * view * projection;
            Vector3 v = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            v = v / w;
            v.X = (v.X + 1f) * 0.5f * Width;
            v.Y = (1f - v.Y) * 0.5f * Height;
            return v;
        }
    }

    public sealed class RenderState
    {
        internal RenderState() { }

        public bool PointSpriteEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool DepthBufferWriteEnable { get; set; } = true;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    }

    public sealed class VertexStream
    {
        internal VertexStream() { }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride) { }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream stream = new VertexStream();

        internal VertexStreamCollection() { }

        /// <summary>
        /// Gives the same stream for every index, where XNA keeps a separate stream for each index.
        /// </summary>
        public VertexStream this[int index] => stream;
    }

    public class GraphicsDevice
    {
        // The screen log of the current frame: each distinct sprite or text entry once, in draw order.
        internal readonly List<string> ScreenLog = new List<string>();
        private readonly HashSet<string> screenLogSet = new HashSet<string>();

        internal GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height };
        }

        public Viewport Viewport { get; }
        public RenderState RenderState { get; } = new RenderState();
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; } = new VertexStreamCollection();

        /// <summary>
        /// Ignores the color and touches nothing, not even the screen log, which only Game.Run
        /// clears after each frame.
        /// </summary>
        public void Clear(Color color) { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }

        internal void AddToScreenLog(string entry)
        {
            if (screenLogSet.Add(entry))
                ScreenLog.Add(entry);
        }

        internal void ClearScreenLog()
        {
            ScreenLog.Clear();
            screenLogSet.Clear();
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        /// <summary>
        /// Holds blank elements that describe no layout, unlike XNA's, which give each field's
        /// offset, format and usage.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[2];
        public const int SizeInBytes = 16;
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[3];
        public const int SizeInBytes = 24;
    }

    public class VertexBuffer
    {
        private readonly byte[] bytes;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            bytes = new byte[sizeInBytes];
        }

        public void SetData<T>(T[] data) where T : struct
            => MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(bytes);

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            for (int i = 0; i < elementCount; i++)
                data[startIndex + i] = MemoryMarshal.Read<T>(bytes.AsSpan(offsetInBytes + i * vertexStride));
        }
    }

    public abstract class Texture
    {
        internal Texture() { }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(string assetName, int width, int height)
        {
            AssetName = assetName;
            Width = width;
            Height = height;
        }

        // The name given to ContentManager.Load, printed by the screen log.
        internal string AssetName { get; }

        public int Width { get; }
        public int Height { get; }
    }

    public class TextureCube : Texture
    {
        internal TextureCube() { }
    }

    // Takes any value and keeps none: nothing reads it back.
    public sealed class EffectParameter
    {
        internal EffectParameter() { }

        public void SetValue(bool value) { }
        public void SetValue(int value) { }
        public void SetValue(float value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { }
    }

    public sealed class EffectParameterCollection
    {
        private readonly EffectParameter parameter = new EffectParameter();

        internal EffectParameterCollection() { }

        /// <summary>
        /// Any name, including one the effect does not have, gives the same shared parameter,
        /// whereas XNA gives null for a name the effect lacks.
        /// </summary>
        public EffectParameter this[string name] => parameter;
    }

    public sealed class EffectPass
    {
        internal EffectPass() { }

        public void Begin() { }
        public void End() { }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique() { }

        /// <summary>
        /// Every technique has exactly one pass here, whatever the effect file holds.
        /// </summary>
        public ReadOnlyCollection<EffectPass> Passes { get; } = new ReadOnlyCollection<EffectPass>(new[] { new EffectPass() });
    }

    public sealed class EffectPool
    {
        private EffectPool() { }
    }

    public class Effect
    {
        internal Effect() { }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechnique CurrentTechnique { get; } = new EffectTechnique();

        public Effect Clone(GraphicsDevice device) => new Effect();

        public void Begin() { }
        public void End() { }
    }

    public sealed class BasicDirectionalLight
    {
        internal BasicDirectionalLight() { }

        public Vector3 Direction { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public bool Enabled { get; set; }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) { }

        public bool LightingEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        /// <summary>
        /// Starts at 0 here, where XNA's BasicEffect starts fully opaque with Alpha 1.
        /// </summary>
        public float Alpha { get; set; }
        public float SpecularPower { get; set; }
        public Texture2D Texture { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; } = new BasicDirectionalLight();
    }

    public sealed class ModelBone
    {
        internal ModelBone() { }

        public int Index { get; }
    }

    public sealed class ModelMeshPart
    {
        internal ModelMeshPart() { }

        public Effect Effect { get; set; }
        public int NumVertices { get; }
        public int StreamOffset { get; }
        public int BaseVertex { get; }
        public int VertexStride { get; }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh() { }

        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; }
        public ReadOnlyCollection<Effect> Effects { get; }
        public ModelBone ParentBone { get; }
        public VertexBuffer VertexBuffer { get; }

        public void Draw() { }
    }

    // A loaded model is blank: no meshes, no bones.
    public class Model
    {
        internal Model() { }

        public ReadOnlyCollection<ModelMesh> Meshes { get; } = new ReadOnlyCollection<ModelMesh>(Array.Empty<ModelMesh>());
        public ReadOnlyCollection<ModelBone> Bones { get; } = new ReadOnlyCollection<ModelBone>(Array.Empty<ModelBone>());

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms) { }
    }

    // Every character is a fixed cell of 16 x 32 pixels.
    public class SpriteFont
    {
        internal SpriteFont() { }

        public Vector2 MeasureString(string text)
        {
            // Every character counts, '\r' included, and none is refused, while XNA skips '\r' and
            // throws for a character the font lacks; "ab\ncde" measures 3 x 16 = 48 wide and 2 x
            // 32 = 64 high.
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(16f * longest, 32f * lines.Length);
        }
    }

    // Draws nothing: each Draw puts "sprite ASSET" and each DrawString "text STRING" into the
    // device's screen log.
    public class SpriteBatch
    {
        private readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End keep no state, so Draw and DrawString still log outside a Begin/End pair,
        /// where XNA throws InvalidOperationException.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
            => device.AddToScreenLog("sprite " + texture.AssetName);

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
            => device.AddToScreenLog("text " + text);

        public void End() { }
    }
}
